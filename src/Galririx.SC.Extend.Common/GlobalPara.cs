/*
 * Holds process-wide settings read once per run: the table names used in every host read, the
 * planning window, the install path and the logging switches. Init pulls them from the host's
 * sequencer configuration, department record and App.config, so DataSource.Source must be assigned
 * before it is called. Loger, Config and the window getters depend on Init having run. UseType
 * maps host secondary-resource usage kinds onto increment, decrement or no change.
 */
using Preactor;
using System;

namespace Galririx.SC.Extend.Common
{
    public class GlobalPara
    {
        #region 表
        /// <summary>
        /// Table names passed to the host's field read and search calls; they must match the host's
        /// table names exactly.
        /// </summary>
        public static string demand = "Demand";
        public static string product = "Products";
        public static string orders = "Orders";
        public static string sc = "Secondary Constraints";
        public static string material = "Purchased Items";
        public static string pbom = "Product Bill of Materials";
        public static string resource = "Resources";
        #endregion

        private static DateTime estStartTime;
        private static DateTime currentTime;
        private static DateTime lstEndTime;
        private static DateTime juliaBaseTime;
        private static string path;

        public static bool EnableLog;
        public static int LogLevel;
        public static bool EnableBatchSearch;


        public static int DoneOpCount;

        public static string LineCode;

        public static void Init()
        {

            DoneOpCount=0;
            path = DataSource.Source.ParseShellString("{PATH}");
            string date = DataSource.Source.ParseShellString("{JDATE}");
            juliaBaseTime = DateTime.Parse("1899-12-30 00:00:00");

            // Record 1 of each configuration table is read, so only the first row counts.
            DateTime ct = DataSource.Source.ReadFieldDateTime("Sequencer Configuration", "Sequence Time", 1);
            int historyCount = DataSource.Source.ReadFieldInt("Sequencer Configuration", "Historical Planning Horizon (Days)", 1);
            int futureCount = DataSource.Source.ReadFieldInt("Sequencer Configuration", "Future Planning Horizon (Days)", 1);

            LineCode = DataSource.Source.ReadFieldString("Department", "Dept Line Code", 1);

            // With a history of 7 days and a future of 30, EstStartTime is 7 days before the
            // sequence time and LstEndTime is 30 days after it.
            estStartTime = ct.AddDays(-historyCount);
            lstEndTime = ct.AddDays(futureCount);
            currentTime = ct;

            // Defaults are set before the file is read. A missing or bad entry leaves itself and
            // every later setting at these values, while earlier entries keep what was read.
            EnableLog = false;
            LogLevel = (int)ELogLevel.Error;
            EnableBatchSearch = true;
            try
            {

                // Only the exact lower-case text "true" enables a switch; "True" or "1" leave it
                // off.
                EnableLog = Config.GetAppSetting("LogEnable") == "true";
                LogLevel = Convert.ToInt32(Config.GetAppSetting("LogLevel"));
                EnableBatchSearch= Config.GetAppSetting("EnableBatchSearch") == "true";
            }
            catch(Exception ex)
            {
                // This entry is written only if LogEnable had already been read as true and the
                // level permits errors; with the defaults the failure leaves no trace.
                Loger.Error("配置文件格式有误：缺少必要项："+ex.Message);
            }
        }

        public static DateTime EstStartTime { get { return estStartTime; } }
        public static DateTime LstEndTime { get { return lstEndTime; } }
        public static DateTime CurrentTime { get { return currentTime; } }
        public static DateTime JuliaBaseTime { get { return juliaBaseTime; } }

        public static string Path { get { return path; } }

        /// <summary>
        /// Unload and the transition load kinds fall under Increment together with the load kinds;
        /// any kind not listed returns NoChange.
        /// </summary>
        public static ESecondaryUseType UseType(SecondaryResourceUsageType type)
        {
            ESecondaryUseType result = ESecondaryUseType.NoChange;
            switch (type)
            {
                case SecondaryResourceUsageType.Load:
                case SecondaryResourceUsageType.Unload:
                case SecondaryResourceUsageType.LoadAllOnStart:
                case SecondaryResourceUsageType.LoadAllRequiredAtOnce:
                case SecondaryResourceUsageType.TransitionLoad:
                case SecondaryResourceUsageType.TransitionLoadAllRequired:
                case SecondaryResourceUsageType.TransitionLoadAllOnStart:
           
                    result = ESecondaryUseType.Increment;
                    break;
                case SecondaryResourceUsageType.ReserveTillEnd:
                case SecondaryResourceUsageType.ConsumeAfterEnd:
                case SecondaryResourceUsageType.UnloadTillEnd:
                case SecondaryResourceUsageType.UnloadAfterEnd:
                case SecondaryResourceUsageType.TransitionUnloadTillEnd:
                case SecondaryResourceUsageType.TransitionUnloadAfterEnd:
                case SecondaryResourceUsageType.TransitionReserveTillEnd:

                    result = ESecondaryUseType.Decrement;
                    break;

            }
            return result;
        }


    }
}
