/*
 * Keeps one Material per purchased items record, so every lookup shares the same object and its
 * collected parent list.
 */
using Galririx.SC.Extend.Common;
using System.Collections.Generic;

namespace Galririx.SC.Extend.Mars.Model
{
    public class MaterialControl
    {
        /// <summary>
        /// Keyed by record number; nothing here removes entries.
        /// </summary>
        public static Dictionary<int, Material> MaterialDict = new Dictionary<int, Material>();
        public static Material GetObj(int record)
        {
            Material result =null;
            if (MaterialDict.ContainsKey(record))
            {
                result = MaterialDict[record];
            }
            else
            {
                result = new Material(record);
                MaterialDict.Add(record, result);
            }
            return result;
        }
        /// <summary>
        /// Returns the material for the first record whose Part No. matches, or null when none
        /// does; InitBOM runs on every call, including cache hits, so the BOM below the part is
        /// reloaded each time.
        /// </summary>
        public static Material FindByPartNo(string partNo)
        {
            Material result = null;
            int record = DataSource.Source.FindMatchingRecord(GlobalPara.material, "Part No.", 0, partNo);
            if(record>0)
            {
                result = GetObj(record);
                result.InitBOM();
            }
            return result;
        }
    }
}
