/*
 * Caches ProductBom lines per bill of materials record and finds lines with a host search
 * expression.
 */
using Galririx.SC.Extend.Common;
using System.Collections.Generic;

namespace Galririx.SC.Extend.Mars.Model
{
    public class ProductBomlControl
    {
        /// <summary>
        /// Keyed by record number; a line is read from the host only on its first request.
        /// </summary>
        public static Dictionary<int, ProductBom> DataDict = new Dictionary<int, ProductBom>();

        public static ProductBom GetObj(int record)
        {
            ProductBom result = null;
            if (DataDict.ContainsKey(record))
            {
                result = DataDict[record];
            }
            else
            {
                result = new ProductBom(record);
                DataDict.Add(record, result);
            }
            return result;
        }
        /// <summary>
        /// Starts from record 0 and resumes each search after the last match, ending on a
        /// non-positive result; repeated calls reuse cached lines.
        /// </summary>
        public static List<ProductBom> FindObjByExpression(string expression)
        {
            List<ProductBom> result = new List<ProductBom>();
            int record = DataSource.Source.FindMatchingRecord(GlobalPara.pbom, 0, expression);
            while (record > 0)
            {
                result.Add(GetObj(record));
                record = DataSource.Source.FindMatchingRecord(GlobalPara.pbom, record, expression);
            }
            return result;
        }
    }
}
