/*
 * Reads one bill of materials line: a part, the sub part it requires, the quantity and the
 * material type code.
 */
using Galririx.SC.Extend.Common;

namespace Galririx.SC.Extend.Mars.Model
{
    public class ProductBom
    {
        private int record;
        public string SubPartNo;
        public string PartNo;
        public double ReqQty;
        ///0	袋料
        ///1	副产品
        ///2	借带半成品
        ///4	电力
        ///8	脉冲压辊
        ///16	电池片
        ///32	产能
        ///64	反光吸光
        ///128	极性搭配

        public int SubPartType;
        public ProductBom(int record)
        {
            this.record = record;
            PartNo = DataSource.Source.ReadFieldString(GlobalPara.pbom, "Part No.", record);
            SubPartNo = DataSource.Source.ReadFieldString(GlobalPara.pbom, "Required Part No.", record);
            ReqQty = DataSource.Source.ReadFieldDouble(GlobalPara.pbom, "Required Quantity", record);
            // Material.SubParts keeps only lines whose type equals 2.
            SubPartType = DataSource.Source.ReadFieldInt(GlobalPara.pbom, "Req Material Type", record);

        }

    }
}
