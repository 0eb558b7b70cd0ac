/*
 * Caches one row of the purchased items table and its bill of materials. The constructor reads the
 * row's attributes. InitBOM walks the BOM lines for this part and, through
 * MaterialControl.FindByPartNo, loads each sub part and runs its InitBOM too, so one call builds
 * the whole tree below the part. On the way, each sub part whose BelongLine is 2 records which
 * parents use it, and SubParts turns the type 2 lines into a sorted key text.
 */
using Galririx.SC.Extend.Common;
using System;
using System.Linq;

namespace Galririx.SC.Extend.Mars.Model
{
    public class Material
    {
        private int record;
        public double MOQ;
        public double Density;
        public string PartNo;
        public bool IsPocket;
        public bool IsMatchPocket;
        public double MfgTime;

        public int BelongLine;

        public Material(int record)
        {
            this.record = record;
            PartNo = DataSource.Source.ReadFieldString(GlobalPara.material, "Part No.", record);
            MOQ = DataSource.Source.ReadFieldDouble(GlobalPara.material, "Minimum Reorder Quantity", record);
            Density = DataSource.Source.ReadFieldDouble(GlobalPara.material, "Density", record);
            IsPocket = DataSource.Source.ReadFieldBool(GlobalPara.material, "IS Pocket", record);
            IsMatchPocket = DataSource.Source.ReadFieldBool(GlobalPara.material, "IsMatchPocket", record);
            BelongLine = DataSource.Source.ReadFieldInt(GlobalPara.material, "LineBelonging", record);
            // MfgTime is read from the products table at this same record number.
            MfgTime = DataSource.Source.ReadFieldDouble(GlobalPara.product, "Quantity per Hour", record);
        }
        /// <summary>
        /// Null until InitBOM runs, and SubParts needs it set.
        /// </summary>
        public System.Collections.Generic.List<ProductBom> listBOM;
        /// <summary>
        /// Part numbers of the parents whose BOM lists this part. Parents fill it during their
        /// InitBOM calls; it holds no duplicates and, since materials are cached, it is kept across
        /// calls.
        /// </summary>
        public System.Collections.Generic.List<string> listUpPackingPart = new System.Collections.Generic.List<string>(); //上包过程
        public void InitBOM()
        {
            // Rebuilt on each call, so repeated FindByPartNo lookups do not duplicate BOM lines.
            listBOM = new System.Collections.Generic.List<ProductBom>();
            int bomRecord = DataSource.Source.FindMatchingRecord(GlobalPara.pbom, "Part No.", 0, PartNo);
            while (bomRecord > 0)
            {
                ProductBom bom = new ProductBom(bomRecord);
                listBOM.Add(bom);

                // The next search starts after the current record, and a non-positive result ends
                // the loop.
                bomRecord = DataSource.Source.FindMatchingRecord(GlobalPara.pbom, "Part No.", bomRecord, PartNo);

                // FindByPartNo runs InitBOM on the sub part, so this recursion descends through
                // every BOM level.
                Material subMaterial = MaterialControl.FindByPartNo(bom.SubPartNo);
                if (subMaterial != null && subMaterial.BelongLine == 2)
                {
                    if (!subMaterial.listUpPackingPart.Contains(PartNo))
                    {
                        subMaterial.listUpPackingPart.Add(PartNo);
                    }
                }
            }
        }



        /// <summary>
        /// Type 2 lines for parts C and A give "A|C", and no such lines give an empty string; the
        /// same set of sub parts yields the same text whatever its BOM order.
        /// </summary>
        public string SubParts
        {
            get
            {
                string result = "";
                var subs = listBOM.Where(s => s.SubPartType == 2).Select(s => s.SubPartNo).ToList();
                if (subs.Count > 0)
                {
                    subs.Sort();
                    result = string.Join("|", subs);
                }
                return result;
            }
        }



    }
}
