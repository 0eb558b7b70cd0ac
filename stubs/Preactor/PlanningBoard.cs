// Stand-in for Preactor's planning board: places operations on resources and keeps secondary
// constraint levels, over the JSON data of the Preactor stand-in (see README).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Preactor
{
    public enum SecondaryResourceUsageType
    {
        Load, Unload, LoadAllOnStart, ConsumeAfterEnd, LoadAllRequiredAtOnce, ReserveTillEnd, UnloadTillEnd,
        UnloadAfterEnd, TransitionLoad, TransitionLoadAllRequired, TransitionLoadAllOnStart,
        TransitionUnloadTillEnd, TransitionUnloadAfterEnd, TransitionReserveTillEnd
    }

    public struct OperationTimes
    {
        public DateTime ChangeStart { get; set; }
        public DateTime ProcessStart { get; set; }
        public DateTime ProcessEnd { get; set; }
    }

    public struct ConstraintValue
    {
        public double CurrentValue { get; set; }
        public double HighValue { get; set; }
    }

    public class SecondaryResourceUsage
    {
        public int ResourceRecord { get; set; }
        public double Quantity { get; set; }
        public SecondaryResourceUsageType UsageType { get; set; }
    }

    public interface IPlanningBoard
    {
        int[] FindResources(int orderRecord);
        OperationTimes? TestOperationOnResource(int orderRecord, int resourceRecord, DateTime time);
        bool PutOperationOnResource(int orderRecord, int resourceRecord, DateTime time);
        bool IsOperationScheduled(int orderRecord);
        TimeSpan GetSetupTime(int orderRecord, int resourceRecord, DateTime time);
        List<SecondaryResourceUsage> GetSecondaryResourceUsage(int orderRecord, int resourceRecord);
        ConstraintValue GetSecondaryResourceCurrentState(int constraintRecord, DateTime time);
    }

    internal class JsonPlanningBoard : IPlanningBoard
    {
        private const string Orders = "Orders", Resources = "Resources", Products = "Products", Constraints = "Secondary Constraints";

        private static readonly SecondaryResourceUsageType[] Decrements =
        {
            SecondaryResourceUsageType.ReserveTillEnd, SecondaryResourceUsageType.ConsumeAfterEnd,
            SecondaryResourceUsageType.UnloadTillEnd, SecondaryResourceUsageType.UnloadAfterEnd,
            SecondaryResourceUsageType.TransitionUnloadTillEnd, SecondaryResourceUsageType.TransitionUnloadAfterEnd,
            SecondaryResourceUsageType.TransitionReserveTillEnd
        };

        private class Operation
        {
            public int Order, Resource;
            public OperationTimes Times;
        }

        private readonly JsonPreactor data;
        private readonly List<Operation> operations = new List<Operation>();

        public JsonPlanningBoard(JsonPreactor data) { this.data = data; }

        private int Product(int orderRecord)
        {
            return data.FindMatchingRecord(Products, "Part No.", 0, data.ReadFieldString(Orders, "Part No.", orderRecord));
        }

        /// <summary>The records in lookUpTable of the Numbers in a list field.</summary>
        private IEnumerable<int> ListRecords(string table, string field, int record, string lookUpTable)
        {
            for (int i = 1; i <= data.ListSize(table, field, record); i++)
            {
                yield return data.GetRecordNumber(lookUpTable, new PrimaryKey(data.ReadFieldInt(table, field, record, i)));
            }
        }

        public int[] FindResources(int orderRecord)
        {
            return ListRecords(Orders, "Resource Group", orderRecord, Resources).Where(r => r > 0).ToArray();
        }

        public OperationTimes? TestOperationOnResource(int orderRecord, int resourceRecord, DateTime time)
        {
            DateTime start = new[] { time, data.ReadFieldDateTime("Sequencer Configuration", "Sequence Time", 1) }.Max();
            if (data.ReadFieldBool(Resources, "Finite Toggle", resourceRecord))
            {
                start = operations.Where(o => o.Resource == resourceRecord).Select(o => o.Times.ProcessEnd).Append(start).Max();
            }
            int product = Product(orderRecord);
            double rate = product > 0 ? data.ReadFieldDouble(Products, "Quantity per Hour", product) : 0;
            DateTime processStart = start + GetSetupTime(orderRecord, resourceRecord, start);
            double hours = rate > 0 ? data.ReadFieldDouble(Orders, "Quantity", orderRecord) / rate : 0;
            return new OperationTimes { ChangeStart = start, ProcessStart = processStart, ProcessEnd = processStart.AddHours(hours) };
        }

        public bool PutOperationOnResource(int orderRecord, int resourceRecord, DateTime time)
        {
            OperationTimes times = TestOperationOnResource(orderRecord, resourceRecord, time).Value;
            operations.Add(new Operation { Order = orderRecord, Resource = resourceRecord, Times = times });
            data.WriteField(Orders, "Resource", orderRecord, data.ReadFieldInt(Resources, "Number", resourceRecord));
            data.WriteField(Orders, "Start Time", orderRecord, times.ProcessStart);
            data.WriteField(Orders, "End Time", orderRecord, times.ProcessEnd);
            return true;
        }

        public bool IsOperationScheduled(int orderRecord)
        {
            return operations.Any(o => o.Order == orderRecord);
        }

        /// <summary>The product's setup when the last operation on the resource by that time made another part.</summary>
        public TimeSpan GetSetupTime(int orderRecord, int resourceRecord, DateTime time)
        {
            Operation last = operations.Where(o => o.Resource == resourceRecord && o.Times.ChangeStart <= time)
                .OrderBy(o => o.Times.ProcessEnd).LastOrDefault();
            int product = Product(orderRecord);
            if (last == null || product <= 0 || data.ReadFieldString(Orders, "Part No.", last.Order) == data.ReadFieldString(Orders, "Part No.", orderRecord))
            {
                return TimeSpan.Zero;
            }
            return TimeSpan.FromHours(data.ReadFieldDouble(Products, "Setup Time", product));
        }

        /// <summary>The resource's constraints, loaded by the order's quantity, then the order's own lists.</summary>
        public List<SecondaryResourceUsage> GetSecondaryResourceUsage(int orderRecord, int resourceRecord)
        {
            double quantity = data.ReadFieldDouble(Orders, "Quantity", orderRecord);
            List<SecondaryResourceUsage> usages = ListRecords(Resources, Constraints, resourceRecord, Constraints)
                .Select(c => new SecondaryResourceUsage { ResourceRecord = c, Quantity = quantity }).ToList();
            for (int i = 1; i <= data.ListSize(Orders, Constraints, orderRecord); i++)
            {
                usages.Add(new SecondaryResourceUsage
                {
                    ResourceRecord = data.GetRecordNumber(Constraints, new PrimaryKey(data.ReadFieldInt(Orders, Constraints, orderRecord, i))),
                    UsageType = (SecondaryResourceUsageType)data.ReadFieldInt(Orders, "Constraint Usage", orderRecord, i),
                    Quantity = JsonPreactor.ToDouble(data.Node(Orders, "Constraint Quantity", orderRecord, i))
                });
            }
            return usages;
        }

        /// <summary>The usages of the operations started by that time; decrement types subtract.</summary>
        public ConstraintValue GetSecondaryResourceCurrentState(int constraintRecord, DateTime time)
        {
            double value = operations.Where(o => o.Times.ProcessStart <= time)
                .SelectMany(o => GetSecondaryResourceUsage(o.Order, o.Resource))
                .Where(u => u.ResourceRecord == constraintRecord)
                .Sum(u => Decrements.Contains(u.UsageType) ? -u.Quantity : u.Quantity);
            return new ConstraintValue { CurrentValue = value, HighValue = data.ReadFieldDouble(Constraints, "Max Value", constraintRecord) };
        }
    }
}
