/*
 * Wraps one operation record of the orders table for the tank scheduler. OrderControl.GetObj
 * creates it and runs Init, which reads the order fields and copies the pocket flags, slurry key,
 * line, rate and volume from its material. Links to the preceding and following operations go
 * through the Belongs to Order No. field. GetBestRes picks a resource by testing the operation on
 * each candidate in the planning board, and InitSchResult reads the placement back after
 * scheduling.
 */
using Galririx.SC.Extend.Common;
using Preactor;
using System;
using System.Collections.Generic;

namespace Galririx.SC.Extend.Mars.Model
{
    public class Order
    {
        private int record;
        private int key;
        private int belongOrderKey;
        private string orderNo;
        private string opNo;
        public string PartNo;
        public double Quantity;
        public double QtyVolume;
        private string stringAttribute3;
        private DateTime readyTime;
        public int ResourceKey;


        public int BelongLine;
        public int Priority;
        public bool IsPocket;
        public bool IsMatchPocket;
        public double MfgTime;
        public string Slurry;


        //计划完成以后有前后时间
        private DateTime startTime;
        private DateTime endTime;

        /// <summary>
        /// Filled by InitRuleData with one value per rule field name.
        /// </summary>
        public Dictionary<string, double> RuleFieldValue = new Dictionary<string, double>();
        public Order(int record)
        {
            this.record = record;
        }

        public void Init()
        {
            key = DataSource.Source.ReadFieldInt(GlobalPara.orders, "Number", record);
            orderNo = DataSource.Source.ReadFieldString(GlobalPara.orders, "Order No.", record);
            PartNo = DataSource.Source.ReadFieldString(GlobalPara.orders, "Part No.", record);
            // Op. No. is read as a number but held as text.
            opNo = DataSource.Source.ReadFieldInt(GlobalPara.orders, "Op. No.", record).ToString();
            belongOrderKey = DataSource.Source.ReadFieldInt(GlobalPara.orders, "Belongs to Order No.", record);
            Quantity = DataSource.Source.ReadFieldDouble(GlobalPara.orders, "Quantity", record);
            Priority = DataSource.Source.ReadFieldInt(GlobalPara.orders, "Priority", record);

            IsPocket = false;

            Material mat = MaterialControl.FindByPartNo(PartNo);
            if (mat != null)
            {
                IsPocket = mat.IsPocket;
                IsMatchPocket = mat.IsMatchPocket;
                Slurry = mat.SubParts;
                BelongLine = mat.BelongLine;
                MfgTime = mat.MfgTime;
                // Volume is quantity divided by density, so 500 at density 1.25 gives 400; a
                // density of 0 yields infinity or NaN, not an error. When no material matches,
                // these fields keep their defaults.
                QtyVolume = Quantity/mat.Density;
            }

        }

        /// <summary>
        /// Meaningful only after the operation has been placed; reads the stored times and the
        /// record of the resource chosen.
        /// </summary>
        public void InitSchResult()
        {
            startTime = DataSource.Source.ReadFieldDateTime(GlobalPara.orders, "Start Time", record);
            endTime = DataSource.Source.ReadFieldDateTime(GlobalPara.orders, "End Time", record);
            ResourceKey = DataSource.Source.ReadFieldInt(GlobalPara.orders, "Resource", record);



        }

        public void ClearTankOccupy()
        {
            // Setting the secondary constraints list size to 0 drops every tank entry attached to
            // this operation.
            DataSource.Source.SetAutoListSize(GlobalPara.orders, GlobalPara.sc, record, 0);
        }

        public int Record { get { return record; } }
        public int Key { get { return key; } }
        public DateTime StartTime { get { return startTime; } }
        public DateTime EndTime { get { return endTime; } }
        public DateTime ReadyTime { get { return readyTime; } set { readyTime = value; } }
        public string OrderNo { get { return orderNo; } }
        public string OpNo { get { return opNo; } }
        public bool IsTankWIP
        {
            get
            {
                // Read from the host on each access.
                return DataSource.Source.ReadFieldBool(GlobalPara.orders, "Toggle Attribute 1", record);
            }
        }
        /// <summary>
        /// An operation that belongs to another order key counts as a tank order.
        /// </summary>
        public bool IsTankOrder { get { return belongOrderKey > 0; } }
        public string SaveNotes
        {
            set
            {
                DataSource.Source.WriteField(GlobalPara.orders, "Notes", record, value);
            }
        }



        /// <summary>
        /// Values that cannot be read become 0; Add throws on a repeated rule name or when called
        /// twice for the same order.
        /// </summary>
        public void InitRuleData(List<MyRule> rules)
        {
            double val = 0;
            foreach (MyRule rule in rules)
            {
                try
                {
                    val = DataSource.Source.ReadFieldDouble(GlobalPara.orders, rule.Name, record);
                }
                catch (Exception)
                {
                    val = 0;
                }
                RuleFieldValue.Add(rule.Name, val);
            }

        }

        /// <summary>
        /// Returns the first order whose Belongs to Order No. equals this key, or null.
        /// </summary>
        public Order GetPostOrder()
        {
            Order result = null;
            int res = DataSource.Source.FindMatchingRecord(GlobalPara.orders, "Belongs to Order No.",0,key);
            if (res > 0)
            {
                result=OrderControl.GetObj(res);
            }
            return result;
        }

        /// <summary>
        /// Looks up the order whose Number equals belongOrderKey, or returns null.
        /// </summary>
        public Order GetPreOrder()
        {
            Order result = null;
            int res = DataSource.Source.FindMatchingRecord(GlobalPara.orders, "Number",0, belongOrderKey);
            if (res > 0)
            {
                result = OrderControl.GetObj(res);
            }
            return result;
        }

        public List<int> GetResList()
        {
            List<int> resList = new List<int>();

            // A fixed required resource narrows the candidates to that one record; otherwise the
            // planning board's list for this operation is used.
            int resKey = DataSource.Source.ReadFieldInt(GlobalPara.orders, "Required Resource", record);
            if (resKey > 0)
            {
                // Converts the stored key into a record number, the form the planning board calls
                // take.
                resKey = DataSource.Source.GetRecordNumber(GlobalPara.resource, new PrimaryKey(resKey));
                resList.Add(resKey);
            }
            else
            {
                var resources = DataSource.PlanningBoard.FindResources(record);
                foreach (var res in resources) resList.Add(res);
            }

            return resList;
        }

        /// <summary>
        /// Returns -1 with no candidates; otherwise a resource record, or 0 when no candidate ends
        /// inside the planning window. ReadyTime is overwritten with the change start of the
        /// earliest-ending candidate, and for tank orders that updated time is used in the tank
        /// check.
        /// </summary>
        public int GetBestRes()
        {
            int result = -1;
            List<int> resList = GetResList();
            if (resList.Count == 0) return result;
            result = 0;
            //根据候选机台最早完成安排
            DateTime minEndTime = GlobalPara.LstEndTime;
            DateTime readyMinEndTime = ReadyTime;
            foreach (int resKey in resList)
            {
                var time = DataSource.PlanningBoard.TestOperationOnResource(record, resKey, ReadyTime);
                // Only ends strictly before LstEndTime count, and on a tie the first resource
                // reaching that minimum wins.
                if (time != null && time.Value.ProcessEnd < minEndTime)
                {
                    minEndTime = time.Value.ProcessEnd;
                    result = resKey;
                    readyMinEndTime = time.Value.ChangeStart;
                }
            }
            ReadyTime = readyMinEndTime;

            if (!IsTankOrder)
            {
                return result;
            }
            else
            {
                // For tank orders the earliest-end choice is discarded in favour of a resource
                // already running this part.
                result = 0;

                //先找到预约时间最早的料，然后找组份最多的机台
                double maxLeft = 0;
                foreach (int resKey in resList)
                {
                    Resource resObj = ResourceContol.GetObj(resKey);
                    if (resObj.CurSchedPartNo != this.PartNo)
                    {
                        continue;
                    }
                    var usages = DataSource.PlanningBoard.GetSecondaryResourceUsage(this.Record, resKey);
                    // Only the first secondary usage of each resource is checked, because of the
                    // break after it.
                    foreach (var u in usages)
                    {

                        var state = DataSource.PlanningBoard.GetSecondaryResourceCurrentState(u.ResourceRecord, ReadyTime);

                        // Tank A holds 200 of 1000 and B holds 600 of 1000, with a usage of 300:
                        // both fit, and B wins as the fuller tank. A tank at 0 never wins, since
                        // maxLeft starts at 0 and the test is strict.
                        if (u.Quantity + state.CurrentValue <= state.HighValue)
                        {
                            if (state.CurrentValue>maxLeft)
                            {
                                result= resKey;
                                maxLeft = state.CurrentValue;
                            }
                        }
                        break;
                    }
                }
            }
          
            return result;
        }
    }
}
