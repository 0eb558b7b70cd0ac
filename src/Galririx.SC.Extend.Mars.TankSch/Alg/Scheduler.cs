using Galririx.SC.Extend.Common;
using Galririx.SC.Extend.Mars.Model;
using Preactor;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galririx.SC.Extend.Mars.Alg
{
    public class Scheduler
    {
        /// <summary>
        /// Orders still to schedule, sorted by Priority. Each order is removed as soon as it is
        /// picked, whether or not placing it succeeds.
        /// </summary>
        private List<Order> schOrders;
        private List<Resource> schResources;
        /// <summary>
        /// Resources with IsFinite false. Their occupancy and rest capacity drive both the kibble
        /// and the packing checks.
        /// </summary>
        private List<Resource> schTanks;
        /// <summary>
        /// Kept in the order the rule query returns its rows, so earlier rules decide ties first.
        /// </summary>
        List<MyRule> ruleList;
        public void DoCalculate()
        {
            Init();

            //先T
            ScheduleTankWIP();

            // Kibble is tried again at the start of every pass, so it takes its turn whenever its
            // gate allows. The loop ends only when both steps return false.
            while (true)
            {
                if (ScheduleKibble())
                {
                }
                else if (SchedulePacking())
                {
                }
                else
                {
                    break;
                }
            }

        }

        private void InitRules()
        {
            ruleList = new List<MyRule>();
            // Each row holds the rule name in column 0 and a sorting flag in column 1: 1 means
            // descending, any other value means ascending.
            var dt = DataSource.GetDataBySql(SqlOp.GetPlanningRules());
            foreach (System.Data.DataRow dr in dt.Rows)
            {
                string name = dr[0].ToString();
                int sorting = Convert.ToInt32(dr[1]);
                string sort = "ASC";
                if (sorting == 1)
                {
                    sort = "DESC";
                }
                ruleList.Add(new MyRule(name, sort));
            }
        }
        private void Init()
        {
            // Clears the object caches so every run reads fresh order and resource objects.
            OrderControl.Datas.Clear();
            ResourceContol.Datas.Clear();
            schOrders = new List<Order>();
            schResources = new List<Resource>();
            schTanks = new List<Resource>();

            InitRules();

            string expression = "({#Belongs to Order No.} == -1)";
            schOrders = OrderControl.FindObjByExpression(expression);
            foreach (var o in schOrders)
            {
                // InitRuleData has to run before OrderPriCalc, because the ranking reads
                // RuleFieldValue.
                o.InitRuleData(ruleList);
                o.ClearTankOccupy();
            }

            OrderPriCalc(schOrders);

            // After this sort, the order with Priority 1 comes first.
            schOrders = schOrders.OrderBy(o => o.Priority).ToList();

            //init resources
            int nCount = DataSource.Source.RecordCount(GlobalPara.resource);
            // Resource records are numbered from 1, so the loop runs from 1 to RecordCount
            // inclusive.
            for (int i = 1; i <= nCount; i++)
            {
                Resource res1 = ResourceContol.GetObj(i);
                if (res1.IsFinite)
                {
                    schResources.Add(res1);

                }
                else
                {
                    schTanks.Add(res1);
                }
            }
        }
        /// <summary>
        /// Picks the best remaining order again and again and gives out consecutive priorities. For
        /// example, three orders ranked B, C, A get 1, 2 and 3.
        /// </summary>
        private void OrderPriCalc(List<Order> orders)
        {
            int p = 1;

            List<Order> os = new List<Order>();
            os.AddRange(orders);
            while (true)
            {
                if (os.Count == 0)
                {
                    break;
                }
                int record = GetFirstOrderByMyRule(ruleList, os);
                var o = OrderControl.GetObj(record);
                o.Priority = p;
                p++;
                os.Remove(o);
            }
        }
        /// <summary>
        /// Narrows the candidates one rule at a time, keeping only those that tie on the minimum
        /// value (ASC) or maximum value (DESC). It stops once one order is left, and a tie after
        /// all rules goes to the first order in list order. Example: ASC values A=3, B=1, C=1 keep
        /// B and C; a DESC rule then gives B=5, C=7 and picks C.
        /// </summary>
        private int GetFirstOrderByMyRule(List<MyRule> ruleList, List<Order> orderList)
        {
            int order = -1;
            List<Order> os = new List<Order>();
            os.AddRange(orderList);
            if (os.Count == 0)
            {
                return order;
            }
            foreach (MyRule rule in ruleList)
            {
                if (os.Count == 0)
                {
                    break;
                }

                double dFirst;
                if (rule.Sort == "ASC")
                {
                    dFirst = os.Min(o => o.RuleFieldValue[rule.Name]);
                }
                else
                {
                    dFirst = os.Max(o => o.RuleFieldValue[rule.Name]);
                }
                os = os.Where(o => o.RuleFieldValue[rule.Name] == dFirst).ToList();

                if (os.Count == 1)
                {
                    break;
                }
            }

            if (os.Count > 0)
            {
                order = os.FirstOrDefault().Record;
            }
            return order;
        }
        //---------------------------------------->
        private void ScheduleTankWIP()
        {
            // Works on a copy, so removing items from schOrders inside the loop is allowed.
            var os = schOrders.Where(o => o.IsTankWIP).ToList();
            foreach (var item in os)
            {
                // These orders are placed without the line gating, and they are removed even if
                // placement fails.
                ScheduleOneOperation(item);
                schOrders.Remove(item);
            }
        }
        private bool ScheduleKibble()
        {
            bool isScheded = false;
            // The earliest TankStatusChangeTime among all finite resources.
            var tStatusChgTime = schResources.Select(s => s.TankStatusChangeTime).Min();

            // The kibble resource is the first finite resource with BelongLine 2.
            var r = schResources.Where(s => s.BelongLine == 2).FirstOrDefault();
            if (r == null)
            {
                return isScheded;
            }

            //kibble condition
            if (r.TankStatusChangeTime > tStatusChgTime)
            {
                // Kibble waits while another finite resource has an earlier TankStatusChangeTime,
                // so packing runs first.
                return isScheded;
            }

            var o = PickKibbleOrder(r);

            if (o == null)
            {
                return isScheded;
            }
            // Removing the order before placing it means a failed placement is not picked again.
            schOrders.Remove(o);
            isScheded = true;


            Loger.Debug("最优对象：" + o.OrderNo + "_" + o.OpNo + " ScheduleNormal");
            if (ScheduleOneOperation(o))
            {
                //对应的T 产能需要延后到后续工序结束
                ScheduleOneOperation(o.GetPostOrder());
            }
            return isScheded;

        }
        /// <summary>
        /// Picks in three tiers: first the part currently scheduled on r, then other parts whose
        /// Slurry equals the current material's SubParts, then any order by priority, skipping
        /// parts in unableParts. A candidate is returned only if CheckTankIsEnough passes.
        /// </summary>
        public Order PickKibbleOrder(Resource r)
        {
            Order oPick = null;
            var os = schOrders.Where(o => o.BelongLine == 2).ToList();

            if (os.Count == 0)
            {
                return oPick;
            }
            List<string> unableParts = new List<string>(); //无法排入的物料线
            //matching tank

            var os1 = os.Where(o => o.PartNo == r.CurSchedPartNo).ToList();
            // Lowest Priority value first, so the most urgent order of this part is the one
            // checked.
            os1 = os1.OrderBy(o => o.Priority).ToList();
            var o1 = os1.FirstOrDefault();

            if (o1 != null)
            {
                if (CheckTankIsEnough(o1, r))
                {
                    oPick = o1;
                    return oPick;
                }
                // Keeps the third tier from checking this part again.
                unableParts.Add(r.CurSchedPartNo);
            }
            //material clash
            List<Order> os2;
            var m = MaterialControl.FindByPartNo(r.CurSchedPartNo);
            if (m != null)
            {
                os2 = os.Where(o => o.Slurry == m.SubParts && o.PartNo != r.CurSchedPartNo).ToList();
                os2 = os2.OrderBy(o => o.Priority).ToList();
                // This list can repeat a part; each repeat checks the same first order again.
                List<string> parts = os2.Select(s => s.PartNo).ToList();
                foreach (var part in parts)
                {
                    var os3 = os2.Where(o => o.PartNo == part).ToList();
                    o1 = os3.FirstOrDefault();
                    if (o1 != null)
                    {
                        if (CheckTankIsEnough(o1, r))
                        {
                            oPick = o1;
                            break;
                        }
                        else
                        {
                            unableParts.Add(r.CurSchedPartNo);
                        }
                    }
                }
            }
            if (oPick != null)
            {
                return oPick;
            }

            //order priority
            os2 = os.Where(o => !unableParts.Contains(o.PartNo)).OrderBy(o => o.Priority).ToList();
            // Parts are listed in priority order, so the first passing part's top order wins.
            var part2 = os2.Select(s => s.PartNo).ToList();
            foreach (var part1 in part2)
            {
                var os3 = os2.Where(o => o.PartNo == part1).ToList();
                o1 = os3.FirstOrDefault();
                if (o1 != null)
                {
                    if (CheckTankIsEnough(o1, r))
                    {
                        oPick = o1;
                        break;
                    }
                }

            }
            return oPick;
        }
        /// <summary>
        /// Adds up the tank room usable at r's TankStatusChangeTime. Only tanks that are empty or
        /// already hold this part count, and each counts in whole multiples of QtyVolume. Example:
        /// rest capacity 250 with QtyVolume 100 gives 2 units, which is 200.
        /// </summary>
        private bool CheckTankIsEnough(Order order, Resource r)
        {
            bool flag = false;
            double totQty = 0;

            var t = r.TankStatusChangeTime;
            foreach (Resource t1 in schTanks)
            {
                if (!t1.IsEmpty(t) && t1.CurSchedPartNo != order.PartNo)
                {
                    continue;
                }

                int n1 = Convert.ToInt32(Math.Floor(t1.GetRestCapacity(t) / order.QtyVolume));
                totQty += n1 * order.QtyVolume;

            }
            // There is not room for even one order volume.
            if (totQty < order.QtyVolume)
            {
                return flag;
            }
            // Keeps running the current part while r has not yet met its MOQ.
            if (!r.NoSchedProduct && !r.IsMetMOQ() && r.CurSchedPartNo == order.PartNo)
            {
                flag = true;
                return flag;
            }
            var m = MaterialControl.FindByPartNo(order.PartNo);
            // Volume times Density gives a mass, which is compared with MOQ.
            if (totQty * m.Density >= m.MOQ)
            {
                flag = true;
                return flag;
            }

            //考虑强制切换
            var rate1 = m.MfgTime;
            var time_MOQ = m.MOQ / rate1;  //小时
            var time_kibble = totQty * m.Density / rate1;//得到下料时间 ，ton- 小时


            var parts = m.listUpPackingPart;
            foreach (var packPart in parts)
            {
                var m1 = MaterialControl.FindByPartNo(packPart);
                if (m1 == null)
                {
                    continue;
                }

                var rate2 = m1.MfgTime;

                // The mass still missing to reach MOQ.
                var qty1 = m.MOQ - totQty * m.Density;

                var time_departs = qty1 / rate2;

                // Worked example: MOQ 10 and rate1 2 give time_MOQ 5; a mass of 6 gives
                // time_kibble 3; qty1 4 with rate2 1 gives time_departs 4, so time1 is 1, time2 is
                // 1 and time3 is 4. The packing demand must then be at least 4.
                double time1 = (time_MOQ - time_departs);

                var time2 = Math.Min(time_kibble, time1);
                double time3 = time_MOQ - time2;
                var t3 = schOrders.Where(o => o.PartNo == packPart).Sum(o => o.Quantity);

                if (time3 * rate2 > t3) //剩余量不够
                {
                    continue;
                }

                var t4 = schOrders.Where(o => o.PartNo == packPart).FirstOrDefault();
                int res = t4.GetResList().FirstOrDefault();
                // The change is accepted only if time2 covers the setup time on the first listed
                // resource of this packing order.
                double time4 = DataSource.PlanningBoard.GetSetupTime(t4.Record, res, t).TotalHours;

                if (time2 < time4)//无法切换
                {
                    continue;
                }

                // The forced change becomes due time2 hours after t.
                var tnew = t.AddHours(time2);

                var r1 = ResourceContol.GetObj(res);
                if (r1 != null)
                {
                    // PickPackOrder only reads the first entry of this list.
                    r1.listChangePart.Add(new ForceChangePart(packPart, tnew));
                }

                flag = true;

                break;
            }
            return flag;
        }

        //--------------------------------------->
        private bool SchedulePacking()
        {
            bool isScheded = false;
            // Packing resources are the finite resources with BelongLine 3.
            var rs = schResources.Where(r => r.BelongLine == 3).ToList();

            var r1 = schResources.Where(r => r.BelongLine == 2).FirstOrDefault();
            // A packing resource runs only while its CapacityTime is before the kibble resource's
            // TankStatusChangeTime.
            var t = r1.TankStatusChangeTime;
            foreach (Resource r in rs)
            {
                if (r.CapacityTime >= t)
                {
                    continue;
                }
                var o = PickPackOrder(r);
                if (o == null)
                {
                    // Raising this resource's TankStatusChangeTime to t lets ScheduleKibble's
                    // minimum check pass. The break ends this round.
                    r.TankStatusChangeTime = t;
                    break;
                }
                schOrders.Remove(o);
                isScheded = true;

                Loger.Debug("最优对象：" + o.OrderNo + "_" + o.OpNo + " ScheduleNormal");
                ScheduleOneOperation(o);
            }
            return isScheded;
        }

        /// <summary>
        /// Picks in this order: a forced change that is due, then the resource's current part, then
        /// packing parts fed by occupied tanks, starting from the least occupied tank. A candidate
        /// must pass CheckOrderBomIsEnough, which also writes its tank constraints.
        /// </summary>
        public Order PickPackOrder(Resource r)
        {
            Order oPick = null;
            var os = schOrders.Where(o => o.BelongLine == 3).ToList();
            if (os.Count == 0)
            {
                return oPick;

            }
            var t = r.CapacityTime;
            //强制切换优先
            if (r.listChangePart.Count > 0)
            {
                // Only the first queued change is looked at, and it is not removed here.
                var changeTime = r.listChangePart.FirstOrDefault().Time;
                var partNo = r.listChangePart.FirstOrDefault().PartNo;
                if (t >= changeTime)
                {
                    var o = os.Where(o1 => o1.PartNo == partNo).OrderBy(o1 => o1.Priority).FirstOrDefault();

                    if (o != null)
                    {
                        if (CheckOrderBomIsEnough(o, t))
                        {
                            oPick = o;
                            return oPick;
                        }
                    }
                    else
                    {
                        //ALARM
                        Loger.Error("Scheduler.PickPackOrder: 强制切换未成功，堵仓风险," + "产品：" + partNo + "时间：" + changeTime.ToString());
                    }
                }
            }

            //当前目标材料匹配
            var o0 = os.Where(o => o.PartNo == r.CurSchedPartNo).OrderBy(o => o.Priority).FirstOrDefault();
            if (o0 != null)
            {
                if (CheckOrderBomIsEnough(o0, t))
                {
                    oPick = o0;
                    return oPick;
                }
            }
            //bom 主料匹配
            var rs = schTanks.Where(s => s.GetCurOccupied(t) > 0).OrderBy(s => s.GetCurOccupied(t)).ToList();
            foreach (var r1 in rs)
            {
                string part = r1.CurSchedPartNo;
                var m = MaterialControl.FindByPartNo(part);
                if (m == null)
                {
                    continue;
                }
                List<Material> mlst = new List<Material>();
                foreach (string p in m.listUpPackingPart)
                {
                    mlst.Add(MaterialControl.FindByPartNo(p));
                }

                // Among the packing parts fed by this tank, lower MfgTime comes first.
                var parts = mlst.Where(o => o != null).OrderBy(o => o.MfgTime).Select(o => o.PartNo).ToList();
                foreach (var packPart in parts)
                {
                    o0 = os.Where(o => o.PartNo == packPart).OrderBy(o => o.Priority).FirstOrDefault();
                    if (o0 != null && CheckOrderBomIsEnough(o0, t))
                    {
                        oPick = o0;
                        break;
                    }
                }
                if (oPick != null)
                {
                    break;
                }

            }

            return oPick;
        }
        /// <summary>
        /// Every BOM line with SubPartType 2 needs a tank holding that sub-part with occupancy
        /// strictly above the required amount; the least occupied such tank is chosen. If all lines
        /// match, the order's Secondary Constraints list is rewritten with those tanks.
        /// </summary>
        private bool CheckOrderBomIsEnough(Order order, DateTime t)
        {
            bool flag = false;
            List<Resource> listTorUsed = new List<Resource>();
            var m = MaterialControl.FindByPartNo(order.PartNo);
            if (m == null)
            {
                Loger.Error(order.OrderNo + "的料号：" + order.PartNo + "  Scheduler.CheckOrderBomIsEnough：物料主数据为null");
                return flag;
            }
            var boms = m.listBOM.Where(bom => bom.SubPartType == 2).ToList();
            Dictionary<int, double> dict = new Dictionary<int, double>();
            foreach (var bom in boms)
            {
                string part1 = bom.SubPartNo;
                // The required amount is the order volume times ReqQty.
                double qty1 = order.QtyVolume * bom.ReqQty;

                var r1 = schTanks.Where(s => s.CurSchedPartNo == part1 && s.GetCurOccupied(t) > qty1).OrderBy(s => s.GetCurOccupied(t)).FirstOrDefault();
                if (r1 == null)
                {
                    flag = false;
                    break;
                }
                flag = true;

                var left = r1.GetCurOccupied(t);
                left -= qty1;
                // When the remainder would be too small for another order, it is folded into this
                // claim. Example: occupancy 150 and qty1 100 leave 50, so the claim becomes 150.
                if (left < qty1)
                {
                    qty1 += left;
                }
                dict.Add(r1.TankKey, qty1);

            }
            if (!flag)
            {
                return flag;
            }

            int q = 0;

            // Clears the old constraints before writing the new list entries, numbered from 1.
            order.ClearTankOccupy();

            foreach (var occupy in dict)
            {
                q++;
                // The list is grown to size q before slot q is written.
                DataSource.Source.SetAutoListSize(GlobalPara.orders, "Secondary Constraints", order.Record, q);
                DataSource.Source.WriteListField(GlobalPara.orders, "Secondary Constraints", order.Record, occupy.Key, q);
                DataSource.Source.WriteListField(GlobalPara.orders, "Constraint Usage", order.Record, 3, q);//硬参数

                DataSource.Source.WriteListField(GlobalPara.orders, "Constraint Quantity", order.Record, occupy.Value, q);
            }

            return flag;
        }
        /// <summary>
        /// Returns false on null, when the order has no resources, or when GetBestRes gives no
        /// resource above 0. Otherwise it places the order on that resource.
        /// </summary>
        private bool ScheduleOneOperation(Order order)
        {
            bool flag = false;
            if (order == null)
            {
                return flag;
            }
            int nBestRes = -1;
            List<int> resList = order.GetResList();
            if (resList.Count == 0)
            {
                Loger.Error(order.OrderNo + "_" + order.OpNo + " Scheduler.ScheduleOneOperation：无可选资源");
                return flag;
            }
            nBestRes = order.GetBestRes();
            if (nBestRes <= 0)
            {
                Loger.Error(order.OrderNo + "_" + order.OpNo + " Scheduler.ScheduleOneOperation:所有资源排产失败");
                return flag;
            }

            flag = this.PutOneOperationOnRes(order.Record, nBestRes);

            return flag;
        }
        /// <summary>
        /// An operation already on the board returns true without changes. On success it updates
        /// the resource state that gates the scheduling loop.
        /// </summary>
        private bool PutOneOperationOnRes(int orderRec, int resourceRec)
        {
            Order o = OrderControl.GetObj(orderRec);

            bool isScheded = DataSource.PlanningBoard.IsOperationScheduled(orderRec);
            if (isScheded)
            {
                Loger.Error("已经排产对象：" + o.OrderNo + "_" + o.OpNo + "不允许再次排产");
                return true;
            }

            // Placement starts at ReadyTime; kibble operations set this on their post order.
            var readyTime = o.ReadyTime;

            //占用产能
            bool success = DataSource.PlanningBoard.PutOperationOnResource(orderRec, resourceRec, readyTime);
            if (success)
            {
                o.InitSchResult();
                var r1 = ResourceContol.GetObj(resourceRec);
                r1.AddSchedProduct(o.PartNo, o.Quantity);
                // The resource's next free time moves to the end of this operation.
                r1.CapacityTime = o.EndTime;

                if (o.BelongLine == 2)
                {
                    if (o.IsTankOrder)
                    {
                        // For a tank order, the resource of the preceding order gets its
                        // TankStatusChangeTime set to this order's start.
                        PrimaryKey pk = new PrimaryKey(o.GetPreOrder().ResourceKey);
                        int nres = DataSource.Source.GetRecordNumber(GlobalPara.resource, pk);
                        if (nres > 0)
                        {
                            var r = ResourceContol.GetObj(nres);
                            r.TankStatusChangeTime = o.StartTime;
                        }
                    }
                    else
                    {
                        // The post (tank) order becomes ready when this operation ends, so it is
                        // placed after it in ScheduleKibble.
                        o.GetPostOrder().ReadyTime = o.EndTime;
                    }
                }
                else if (o.BelongLine == 3)
                {
                    // A packing placement moves its resource's gate to this operation's start.
                    r1.TankStatusChangeTime = o.StartTime;
                }

                return success;
            }

            Loger.Warnning(o.OrderNo + "-" + o.OpNo + " Scheduler.PutOneOperationOnRes: 占用产能失败");
            return success;
        }
    }
}
