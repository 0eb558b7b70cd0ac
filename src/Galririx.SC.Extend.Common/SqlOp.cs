/*
 * Builds SQL statement text for callers to run through DataSource; nothing here touches the
 * database. String arguments go through Escape before they are placed inside quoted literals. The
 * format-based builders add a leading space and a trailing line break, so several statements can
 * be concatenated into one batch.
 */
using System;
using System.Linq;

namespace Galririx.SC.Extend.Common
{
    public class SqlOp
    {
        /// <summary>
        /// Doubling single quotes keeps a value inside its quoted literal, so A'B becomes A''B;
        /// null stays null and is then written as nothing, giving an empty literal.
        /// </summary>
        private static string Escape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Rows come back in the configured order of priority settings, each giving an order field
        /// name and its sorting value, the pair MyRule holds.
        /// </summary>
        public static string GetPlanningRules()
        {
            string sql = @"select opf.RelatedFieldName,opf.Sorting 
                            from UserData.PlanningConfigOrderPriSetting as nop
                            inner join UserData.OrderPriFactor as opf
                            on nop.OrderPriSetting = opf.OrderPriFactorId
                            order by nop.__seq__PlanningConfigOrderPriSetting;";
            return sql;
        }

        /// <summary>
        /// Serial numbers are matched to the department's factory and line and sorted descending,
        /// so the first row is the highest number for that date and no row means none has been
        /// issued.
        /// </summary>
        public static string GetMaxOrderId(string curdate)
        {
            string sql = @"select SerialNumber from
                            UserData.Department as d
                            inner join
                            Interface.dbo.TAPS_OrderSerialNumber as osn
                            on d.BelongsFactory = osn.PlantNo
                            and d.DeptLineCode = osn.LineCode
                            where GenerateDate = '" + Escape(curdate)+@"' order by SerialNumber desc";
            return sql;
        }

        /// <summary>
        /// Returns the type code of the named field in the named table; no row means the field does
        /// not exist.
        /// </summary>
        public static string GetExistFormatField(string table, string field)
        {
            string sql = " ";
            sql += @"select f.FieldType as num from
                              SystemData.FieldDefinition as f
                              inner join
                              SystemData.TableDefinition as t
                              on f.TableDefinitionId = t.TableDefinitionId
                              where t.NativeName = N'{0}'
                              and f.NativeName = N'{1}';";
            sql = string.Format(sql, Escape(table) , Escape(field));
            sql += "\r\n";
            return sql;

        }

        public static string InsertMaxId(string plantNo,string lineCode, string genDate, int maxId)
        {
            string sql = " ";
            sql += @"INSERT INTO Interface.dbo.TAPS_OrderSerialNumber(PlantNo,LineCode,GenerateDate,SerialNumber)
                                  VALUES(N'{0}',N'{1}',N'{2}',{3});";
            sql = string.Format(sql, Escape(plantNo),Escape(lineCode),Escape(genDate),maxId);
            sql += "\r\n";
            return sql;
        }
    }
}
