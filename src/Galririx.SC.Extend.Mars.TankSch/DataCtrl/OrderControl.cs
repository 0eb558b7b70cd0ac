/*
 * Caches Order objects per orders table record and wraps host calls on that table. GetObj creates
 * and initialises an order on first use and returns the same object afterwards, so the pre and
 * post links share instances. Search, key-to-record conversion, field type and commit delegate to
 * the host.
 */
using Galririx.SC.Extend.Common;
using Preactor;
using System.Collections.Generic;

namespace Galririx.SC.Extend.Mars.Model
{
    public class OrderControl
    {
        /// <summary>
        /// Keyed by record number; nothing here removes entries.
        /// </summary>
        public static Dictionary<int, Order> Datas = new Dictionary<int, Order>();

        public static Order GetObj(int record)
        {
            Order order = null;
            if (Datas.ContainsKey(record))
            {
                order = Datas[record];
            }
            else
            {
                order = new Order(record);
                order.Init();
                Datas.Add(record, order);
            }
            return order;
        }

        public static bool IsScheduled(int record)
        {
            return DataSource.PlanningBoard.IsOperationScheduled(record);
        }

        public static int GetRecord(int key)
        {
            return DataSource.Source.GetRecordNumber(GlobalPara.orders, new PrimaryKey(key));
        }

        public static PreactorFieldType GetType(string field)
        {
            return DataSource.Source.GetFieldType(GlobalPara.orders, field);
        }
        /// <summary>
        /// Each search resumes after the last match and stops on a non-positive record; matches
        /// come back as the cached orders.
        /// </summary>
        public static List<Order> FindObjByExpression(string expression)
        {
            List<Order> result = new List<Order>();
            int record = DataSource.Source.FindMatchingRecord(GlobalPara.orders, 0,expression);
            while (record > 0) { result.Add(GetObj(record));
                record = DataSource.Source.FindMatchingRecord(GlobalPara.orders, record, expression);
            }
            return result;
        }

        /// <summary>
        /// Writes the orders table back to the file it currently uses.
        /// </summary>
        public static void Commit()
        {
            var file = DataSource.Source.CurrentFileName(GlobalPara.orders);

            DataSource.Source.Commit(GlobalPara.orders, file);
        }
    }
}
