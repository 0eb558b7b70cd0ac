using System.Linq;
using System.Text.Json.Nodes;
using Galririx.SC.Extend.Common;
using Galririx.SC.Extend.Mars.Model;
using Xunit;

public class SchedulerTests
{
    [Fact]
    public void RunPlacesWipKibbleTankAndPackingOrdersWithTheirDraws()
    {
        JsonArray orders = Plant.Run(Plant.Load());

        Assert.Equal(4, (int)orders.Order("WIP-A")["Resource"]); // Tank 1
        Assert.Equal(5, (int)orders.Order("WIP-B")["Resource"]); // Tank 2
        Assert.Equal(1, (int)orders.Order("KB-1")["Resource"]);  // Kibble Line
        Assert.Equal("2026-12-01T06:00:00", orders.Order("KB-1")["Start Time"].ToString()); // planning rules: KB-1 first
        Assert.Equal(5, (int)orders.Order("KB-1/T")["Resource"]); // the tank that holds K-B
        Assert.Equal(orders.Order("KB-1")["End Time"].ToString(), orders.Order("KB-1/T")["Start Time"].ToString());
        Assert.Equal(1, (int)orders.Order("KA-1")["Resource"]);
        Assert.Equal(4, (int)orders.Order("KA-1/T")["Resource"]);
        foreach (var (orderNo, tank, quantity) in new[] { ("PA-1", 1, 20), ("PA-2", 1, 10), ("PB-1", 2, 20), ("PB-2", 2, 30) })
        {
            JsonNode o = orders.Order(orderNo);
            Assert.Contains((int)o["Resource"], new[] { 2, 3 });
            // Each packing order carries one-element lists: the tank constraint, usage 3 and its
            // own quantity. Usage 3 is ConsumeAfterEnd by the order of SecondaryResourceUsageType,
            // and the stub board counts it as a decrement.
            Assert.Equal($"[{tank}] [3] [{quantity}]", $"{o["Secondary Constraints"].ToJsonString()} {o["Constraint Usage"].ToJsonString()} {o["Constraint Quantity"].ToJsonString()}");
        }
    }

    [Fact]
    public void PlanningRulesDecideWhichKibbleOrderGoesFirst()
    {
        // Due Date ASC ties them; Numerical Attribute 1 DESC puts KB-1 (5) before KA-1 (0), ASC turns it round
        var preactor = Plant.Load();
        DataSource.ExcuteSql("UPDATE userdata.orderprifactor SET sorting = 0 WHERE relatedfieldname = 'Numerical Attribute 1'");
        // With the attribute now ascending, KA-1 (0) takes the 06:00 first slot that KB-1 held in
        // the unchanged run.
        Assert.Equal("2026-12-01T06:00:00", Plant.Run(preactor).Order("KA-1")["Start Time"].ToString());
    }

    [Fact]
    public void TanksShortOfTheMoqForcePackingLineAOntoTheKibble()
    {
        JsonArray orders = Plant.Run(Plant.Load(plant =>
        {
            plant.Record("Purchased Items", "Part No.", "K-B")["Minimum Reorder Quantity"] = 80; // tank 2 takes 40
            plant.Record("Products", "Part No.", "P-B")["Quantity per Hour"] = 10;
            plant.Record("Orders", "Order No.", "WIP-A")["Quantity"] = 30; // unforced, line A would take P-A first
        }));

        ForceChangePart change = ResourceContol.Datas[2].listChangePart.Single();
        Assert.Equal("P-B", change.PartNo);
        Assert.Equal(GlobalPara.CurrentTime, change.Time);
        Assert.Equal(1, (int)orders.Order("KB-1")["Resource"]);
        Assert.Equal(2, (int)orders.Order("PB-1")["Resource"]);
        Assert.Equal(3, (int)orders.Order("PA-1")["Resource"]);
    }
}
