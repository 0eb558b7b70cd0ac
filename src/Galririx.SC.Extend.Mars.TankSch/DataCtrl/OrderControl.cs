using Galririx.SC.Extend.Common;
using Preactor;
using System.Collections.Generic;

namespace Galririx.SC.Extend.Mars.Model
{
    public class OrderControl
    {
        public static Dictionary<int, Order> Datas = new Dictionary<int, Order>();

        public static Order GetObj(int record)
        {
            Order mat = null;
            if (Datas.ContainsKey(record))
            {
                mat = Datas[record];
            }
            else
            {
                mat = new Order(record);
                mat.Init();
                Datas.Add(record, mat);
            }
            return mat;
        }

        public static bool IsScheduled(int record)
        {
            bool result = DataSource.PlanningBoard.IsOperationScheduled(record);
            return result;
        }

        public static int GetRecord(int key)
        {
            int result = -1;
            result=DataSource.Source.GetRecordNumber(GlobalPara.orders, new PrimaryKey(key));
            return result;
        }

        public static PreactorFieldType GetType(string field)
        {
            PreactorFieldType result = DataSource.Source.GetFieldType(GlobalPara.orders, field);
            return result;
        }
        public static List<Order> FindObjByExpression(string expression)
        {
            List<Order> result = new List<Order>();
            int record = DataSource.Source.FindMatchingRecord(GlobalPara.orders, 0,expression);
            while (record > 0) { result.Add(GetObj(record));
                record = DataSource.Source.FindMatchingRecord(GlobalPara.orders, record, expression);
            }
            return result;
        }

        public static void Commit()
        {
            var file = DataSource.Source.CurrentFileName(GlobalPara.orders);

            DataSource.Source.Commit(GlobalPara.orders, file);
        }
    }
}
