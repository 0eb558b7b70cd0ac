// The host's part: what Preactor does around the custom action, for one small plant. It lays out
// Preactor's {PATH} folder, loads the planning rules into the database, starts the SQL Server
// stand-in, calls Interface.Run as Preactor would, and prints the schedule.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Galririx.SC.Extend.Common;
using Galririx.SC.Extend.Mars.TankSch.Api;
using Npgsql;
using Preactor;
using SqlServerStandIn;

public static class Program
{
    /// <summary>Lays out {PATH} with the plant (changed by change, if given) and loads the planning rules.</summary>
    public static PreactorObject Prepare(string path, TdsServer sql, Action<JsonObject> change = null)
    {
        string here = AppContext.BaseDirectory;
        // Config.GetAppSetting reads {PATH} + @"\Config/App.config": on Linux the backslash is part of a name
        Directory.CreateDirectory(path + @"\Config");
        File.Copy(Path.Combine(here, "Config", "App.config"), path + @"\Config/App.config", true);

        JsonObject plant = JsonNode.Parse(File.ReadAllText(Path.Combine(here, "plant.json"))).AsObject();
        plant["Shell"]["{PATH}"] = path;
        plant["Shell"]["{RAW DB CONNECT STRING}"] = sql.ConnectionString;
        change?.Invoke(plant);
        Directory.CreateDirectory(path);
        File.WriteAllText(Path.Combine(path, "plant.json"), plant.ToJsonString());

        using (NpgsqlConnection pg = new NpgsqlConnection(TdsServer.Postgres))
        {
            pg.Open();
            new NpgsqlCommand(File.ReadAllText(Path.Combine(here, "rules.sql")), pg).ExecuteNonQuery();
        }
        return new PreactorObject(Path.Combine(path, "plant.json"));
    }

    public static int Main(string[] args)
    {
        string path = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "mars-tanksch");
        using (TdsServer sql = new TdsServer(0))
        {
            PreactorObject preactor = Prepare(path, sql);
            object pesp = null;
            new Interface().Run(ref preactor, ref pesp);

            JsonArray resources = preactor.Data["Tables"]["Resources"].AsArray();
            Console.WriteLine("Order     Part  Resource        Start             End               Tank draws");
            foreach (JsonNode o in preactor.Data["Tables"]["Orders"].AsArray())
            {
                string resource = resources.FirstOrDefault(r => (int)r["Number"] == ((int?)o["Resource"] ?? 0))?["Name"]?.ToString() ?? "-";
                JsonArray tanks = o["Secondary Constraints"] as JsonArray ?? new JsonArray();
                string draws = string.Join(", ", tanks.Select((t, i) => "constraint " + t + " usage " + o["Constraint Usage"][i] + " qty " + o["Constraint Quantity"][i]));
                Console.WriteLine("{0,-9} {1,-5} {2,-15} {3,-17} {4,-17} {5}", o["Order No."], o["Part No."], resource,
                    ((DateTime?)o["Start Time"])?.ToString("yyyy-MM-dd HH:mm") ?? "-", ((DateTime?)o["End Time"])?.ToString("yyyy-MM-dd HH:mm") ?? "-", draws);
            }
            Console.WriteLine("Log: " + GlobalPara.Path + "\\Log\\");
        }
        return 0;
    }
}
