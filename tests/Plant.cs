using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Galririx.SC.Extend.Common;
using Galririx.SC.Extend.Mars.Model;
using Galririx.SC.Extend.Mars.TankSch.Api;
using Preactor;
using SqlServerStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The example's plant in a {PATH} folder of its own, as the example host lays it out.</summary>
public static class Plant
{
    /// <summary>
    /// Tests share this one server and the plug-in's static state, so they must not run in
    /// parallel, as the assembly attribute above sets.
    /// </summary>
    public static readonly TdsServer Sql = new TdsServer(0);

    public static PreactorObject Load(Action<JsonObject> change = null)
    {
        // A new folder on each call keeps one test's written file and logs apart from another's.
        string path = Path.Combine(Path.GetTempPath(), "tanksch-tests", Guid.NewGuid().ToString("N"));
        PreactorObject preactor = Program.Prepare(path, Sql, change);
        DataSource.Source = PreactorFactory.CreatePreactorObject(preactor);
        MaterialControl.MaterialDict.Clear(); // the plug-in keeps materials by record across runs
        return preactor;
    }

    /// <summary>Interface.Run as Preactor calls it; gives the orders after the run.</summary>
    public static JsonArray Run(PreactorObject preactor)
    {
        object pesp = null;
        // Run reports success with 0. Both arguments are passed by ref, so the orders are read
        // from whatever preactor refers to after the call.
        Assert.Equal(0, new Interface().Run(ref preactor, ref pesp));
        return preactor.Data["Tables"]["Orders"].AsArray();
    }

    public static JsonNode Order(this JsonArray orders, string orderNo)
    {
        return orders.Single(o => o["Order No."].ToString() == orderNo);
    }

    public static JsonObject Record(this JsonObject plant, string table, string key, string value)
    {
        return plant["Tables"][table].AsArray().Single(r => r[key].ToString() == value).AsObject();
    }
}
