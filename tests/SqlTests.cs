using System;
using System.Data;
using System.Linq;
using Galririx.SC.Extend.Common;
using Xunit;

public class SqlTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own plant folder and a
    /// fresh load of rules.sql.
    /// </summary>
    public SqlTests() { Plant.Load(); }

    [Fact]
    public void PlanningRulesComeBackInTheirOrderWithTheirSorting()
    {
        DataTable rules = DataSource.GetDataBySql(SqlOp.GetPlanningRules());
        Assert.Equal(new[] { "Due Date 0", "Numerical Attribute 1 1" }, rules.Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1]));
    }

    [Fact]
    public void SerialNumberComesBackForALineCodeWithAQuote()
    {
        // The doubled quote is SQL escaping for the line code L'1; the InsertMaxId call below
        // passes that code unescaped and must still match the row.
        DataSource.ExcuteSql("DELETE FROM dbo.taps_orderserialnumber; DELETE FROM userdata.department; INSERT INTO userdata.department VALUES ('F1', 'L''1')");
        Assert.Equal(1, DataSource.ExcuteSql(SqlOp.InsertMaxId("F1", "L'1", "2026-12-01", 7)));
        Assert.Equal<object>("7", DataSource.GetDataBySql(SqlOp.GetMaxOrderId("2026-12-01")).Rows[0]["SerialNumber"]);
    }

    [Fact]
    public void FieldTypeOfAnOrdersField()
    {
        DataSource.ExcuteSql("DELETE FROM systemdata.fielddefinition; DELETE FROM systemdata.tabledefinition; " +
            "INSERT INTO systemdata.tabledefinition VALUES (1, 'Orders'); INSERT INTO systemdata.fielddefinition VALUES (1, 'Due Date', 4)");
        Assert.Equal<object>("4", DataSource.GetDataBySql(SqlOp.GetExistFormatField("Orders", "Due Date")).Rows[0]["num"]);
    }

    [Fact]
    public void AFailingStatementThrowsWithTheStatement()
    {
        Assert.Contains("select * from nowhere", Assert.Throws<Exception>(() => DataSource.GetDataBySql("select * from nowhere")).Message);
        Assert.Contains("insert into nowhere", Assert.Throws<Exception>(() => DataSource.ExcuteSql("insert into nowhere values (1)")).Message);
    }
}
