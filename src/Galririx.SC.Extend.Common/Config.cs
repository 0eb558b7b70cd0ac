/*
 * Reads one appSettings value from a fixed App.config under GlobalPara.Path, so GlobalPara.Init
 * must have set that path before any call.
 */
using System;
using System.Configuration;

namespace Galririx.SC.Extend.Common
{
    public class Config
    {
        public static string GetAppSetting(string settingKey)
        {
            string val = "";
            try
            {
                ExeConfigurationFileMap map = new ExeConfigurationFileMap();
                map.ExeConfigFilename = GlobalPara.Path + @"\Config/App.config";
                Configuration config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
                // A key absent from appSettings makes the indexer yield null, so .Value throws
                // here; the catch rethrows, and GlobalPara.Init turns that into a log entry.
                val = config.AppSettings.Settings[settingKey].Value;
            }
            catch (Exception e)
            {
                throw e;
            }
            return val;
        }
    }
}
