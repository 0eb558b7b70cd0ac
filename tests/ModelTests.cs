/*
 * Checks the plug-in's model over the example plant. It covers materials linked through the BOM in
 * both directions, orders found by expression and linked to the orders before and after them, and
 * notes written back to the plant file on commit. It also checks how Preactor usage types map to
 * tank increments and decrements.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Galririx.SC.Extend.Common;
using Galririx.SC.Extend.Mars.Model;
using Preactor;
using Xunit;

public class ModelTests
{
    [Fact]
    public void MaterialsCarryTheirBomSubPartsAndUpPackingParts()
    {
        Plant.Load();

        Material pack = MaterialControl.FindByPartNo("P-A");
        Assert.Equal("K-A", pack.listBOM.Single().SubPartNo);
        Assert.Equal("K-A", pack.SubParts);
        Assert.Equal(new[] { "P-A" }, MaterialControl.FindByPartNo("K-A").listUpPackingPart);
        Assert.Equal("K-B", ProductBomlControl.FindObjByExpression("({#Part No.} == \"P-B\")").Single().SubPartNo);
        Assert.Null(MaterialControl.FindByPartNo("X"));
    }

    [Fact]
    public void OrdersAreFoundLinkedAndTheirNotesCommittedToTheFile()
    {
        PreactorObject preactor = Plant.Load();
        // Plant.Load clears only the material cache, so orders cached by an earlier test are
        // dropped here before the lookup.
        OrderControl.Datas.Clear();

        Order tank = OrderControl.FindObjByExpression("({#Belongs to Order No.} == 5)").Single();
        Assert.Equal("KA-1/T", tank.OrderNo);
        Assert.True(tank.IsTankOrder);
        Assert.Equal("KA-1", tank.GetPreOrder().OrderNo);
        Assert.Same(tank, tank.GetPreOrder().GetPostOrder());

        tank.SaveNotes = "filled by KA-1";
        OrderControl.Commit();
        // This reads the plant file from disk rather than preactor.Data, so the note must have
        // gone through Commit. The [5] is the sixth record of the Orders array in file order.
        Assert.Equal("filled by KA-1", JsonNode.Parse(File.ReadAllText(preactor.FileName))["Tables"]["Orders"][5]["Notes"].ToString());
    }

    [Fact]
    public void UsageTypesLoadOrDrawATank()
    {
        Assert.Equal(ESecondaryUseType.Increment, GlobalPara.UseType(SecondaryResourceUsageType.Load));
        Assert.Equal(ESecondaryUseType.Decrement, GlobalPara.UseType(SecondaryResourceUsageType.ConsumeAfterEnd));
    }
}
