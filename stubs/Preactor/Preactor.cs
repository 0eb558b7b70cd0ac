// Stand-in for Preactor (Siemens Opcenter APS), the host program that loads this plug-in and can't be
// had here. Only the types and members that the plug-in calls, working on one JSON file:
// {"Shell": {"{PATH}": ...}, "Tables": {"Orders": [{"Number": 1, ...}, ...], ...}}.
// Records are numbered from 1 in file order; a list field is a JSON array, its index from 1.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Preactor
{
    public class PrimaryKey
    {
        public PrimaryKey(int value) { Value = value; }
        public int Value { get; }
    }

    public enum PreactorFieldType { Integer, Real, String, Toggle, Time, List }

    /// <summary>What Preactor hands a custom action: here, the data of one JSON file.</summary>
    public class PreactorObject
    {
        public PreactorObject(string fileName)
        {
            FileName = fileName;
            Data = JsonNode.Parse(File.ReadAllText(fileName)).AsObject();
        }

        public string FileName { get; }
        public JsonObject Data { get; }
    }

    public static class PreactorFactory
    {
        public static IPreactor CreatePreactorObject(object preactorComObject)
        {
            return new JsonPreactor((PreactorObject)preactorComObject);
        }
    }

    public interface IPreactor
    {
        IPlanningBoard PlanningBoard { get; }
        string ParseShellString(string text);
        int RecordCount(string table);
        int ReadFieldInt(string table, string field, int record);
        int ReadFieldInt(string table, string field, int record, int index);
        double ReadFieldDouble(string table, string field, int record);
        string ReadFieldString(string table, string field, int record);
        bool ReadFieldBool(string table, string field, int record);
        DateTime ReadFieldDateTime(string table, string field, int record);
        PreactorFieldType GetFieldType(string table, string field);
        int GetRecordNumber(string table, PrimaryKey key);
        int FindMatchingRecord(string table, string field, int after, object value);
        int FindMatchingRecord(string table, int after, string expression);
        void WriteField(string table, string field, int record, object value);
        void WriteListField(string table, string field, int record, object value, int index);
        void SetAutoListSize(string table, string field, int record, int size);
        string CurrentFileName(string table);
        void Commit(string table, string file);
    }

    internal class JsonPreactor : IPreactor
    {
        private readonly PreactorObject host;

        public JsonPreactor(PreactorObject host)
        {
            this.host = host;
            PlanningBoard = new JsonPlanningBoard(this);
        }

        public IPlanningBoard PlanningBoard { get; }

        private JsonArray Table(string table)
        {
            return host.Data["Tables"]?[table]?.AsArray() ?? new JsonArray();
        }

        private JsonObject Record(string table, int record)
        {
            return Table(table)[record - 1].AsObject();
        }

        internal JsonNode Node(string table, string field, int record, int index = 0)
        {
            JsonNode node = Record(table, record)[field];
            if (index > 0)
            {
                JsonArray list = node as JsonArray;
                node = list != null && index <= list.Count ? list[index - 1] : null;
            }
            return node;
        }

        internal int ListSize(string table, string field, int record)
        {
            return (Node(table, field, record) as JsonArray)?.Count ?? 0;
        }

        internal static double ToDouble(JsonNode node)
        {
            switch (node?.GetValueKind())
            {
                case JsonValueKind.Number: return node.GetValue<double>();
                case JsonValueKind.True: return 1;
                case JsonValueKind.String: return ToDateTime(node).ToOADate();
                default: return 0;
            }
        }

        internal static DateTime ToDateTime(JsonNode node)
        {
            return node == null ? DateTime.MinValue : DateTime.Parse(node.GetValue<string>(), CultureInfo.InvariantCulture);
        }

        public string ParseShellString(string text)
        {
            return Regex.Replace(text, @"\{[^{}]+\}", m => host.Data["Shell"]?[m.Value]?.ToString() ?? m.Value);
        }

        public int RecordCount(string table) { return Table(table).Count; }

        public int ReadFieldInt(string table, string field, int record) { return ReadFieldInt(table, field, record, 0); }

        public int ReadFieldInt(string table, string field, int record, int index)
        {
            return Convert.ToInt32(ToDouble(Node(table, field, record, index)));
        }

        public double ReadFieldDouble(string table, string field, int record) { return ToDouble(Node(table, field, record)); }

        public string ReadFieldString(string table, string field, int record)
        {
            return Node(table, field, record)?.ToString() ?? "";
        }

        public bool ReadFieldBool(string table, string field, int record) { return ToDouble(Node(table, field, record)) != 0; }

        public DateTime ReadFieldDateTime(string table, string field, int record) { return ToDateTime(Node(table, field, record)); }

        public PreactorFieldType GetFieldType(string table, string field)
        {
            JsonNode node = Table(table).Select(r => r[field]).FirstOrDefault(n => n != null);
            switch (node?.GetValueKind())
            {
                case JsonValueKind.Number: return node.GetValue<double>() % 1 == 0 ? PreactorFieldType.Integer : PreactorFieldType.Real;
                case JsonValueKind.True:
                case JsonValueKind.False: return PreactorFieldType.Toggle;
                case JsonValueKind.Array: return PreactorFieldType.List;
                case JsonValueKind.String: return DateTime.TryParse(node.ToString(), CultureInfo.InvariantCulture, out _) ? PreactorFieldType.Time : PreactorFieldType.String;
                default: return PreactorFieldType.String;
            }
        }

        public int GetRecordNumber(string table, PrimaryKey key) { return FindMatchingRecord(table, "Number", 0, key.Value); }

        public int FindMatchingRecord(string table, string field, int after, object value)
        {
            for (int record = after + 1; record <= RecordCount(table); record++)
            {
                bool same = value is string text ? ReadFieldString(table, field, record) == text
                    : ReadFieldDouble(table, field, record) == Convert.ToDouble(value, CultureInfo.InvariantCulture);
                if (same)
                {
                    return record;
                }
            }
            return -1;
        }

        /// <summary>Expressions of the form ({#Field} == value); a quoted value is a string.</summary>
        public int FindMatchingRecord(string table, int after, string expression)
        {
            Match m = Regex.Match(expression.Trim(), @"^\(\{#(.+)\}\s*==\s*(.*)\)$");
            string value = m.Groups[2].Value.Trim();
            if (value.StartsWith("\"") && value.EndsWith("\"") && value.Length > 1)
            {
                return FindMatchingRecord(table, m.Groups[1].Value, after, value.Substring(1, value.Length - 2));
            }
            return FindMatchingRecord(table, m.Groups[1].Value, after, double.Parse(value, CultureInfo.InvariantCulture));
        }

        public void WriteField(string table, string field, int record, object value)
        {
            Record(table, record)[field] = JsonSerializer.SerializeToNode(value);
        }

        public void WriteListField(string table, string field, int record, object value, int index)
        {
            if (ListSize(table, field, record) < index)
            {
                SetAutoListSize(table, field, record, index);
            }
            Record(table, record)[field][index - 1] = JsonSerializer.SerializeToNode(value);
        }

        public void SetAutoListSize(string table, string field, int record, int size)
        {
            JsonArray list = Node(table, field, record) as JsonArray ?? new JsonArray();
            while (list.Count > size)
            {
                list.RemoveAt(list.Count - 1);
            }
            while (list.Count < size)
            {
                list.Add(JsonSerializer.SerializeToNode(0));
            }
            Record(table, record)[field] = list;
        }

        public string CurrentFileName(string table) { return host.FileName; }

        public void Commit(string table, string file)
        {
            File.WriteAllText(file, host.Data.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
