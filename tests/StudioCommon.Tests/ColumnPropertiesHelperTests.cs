/*
 * Tests how column names become unique property names, and how DataColumnDto turns a DataColumn
 * into a record and back.
 */
using System.Data;
using UiPath.StudioCommon.CustomEntities;

namespace StudioCommon.Tests;

public class ColumnPropertiesHelperTests
{
    [Fact]
    public void GetCuratedPropertyNames_CleansNumbersAndAvoidsDataRowMembers()
    {
        DataColumn[] columns = [new("a b"), new("a-b"), new("1st"), new("Item")];

        var names = ColumnPropertiesHelper.GetCuratedPropertyNames(columns);

        // "a b" and "a-b" both clean to a_b and are numbered 1 and 2. "1st" gets a leading
        // underscore, and "Item" clashes with a DataRow member, so it becomes Item1.
        Assert.Equal(["a_b1", "a_b2", "_1st", "Item1"], columns.Select(c => names[c]));
    }

    [Fact]
    public void GetCuratedPropertyNames_NumbersEmptyUnderscoreAndExcludedNames()
    {
        DataColumn[] columns = [new("tmp") { ColumnName = "" }, new("_"), new("Name"), new("Table"), new("x"), new("x")];

        var names = ColumnPropertiesHelper.GetCuratedPropertyNames(columns, new HashSet<string> { "Name", "x1" });

        // An empty name becomes NoName and a lone underscore becomes _1. Excluded names and
        // DataRow member names get a 1. The two "x" columns get x3 and x2, skipping the excluded
        // x1.
        Assert.Equal(["NoName", "_1", "Name1", "Table1", "x3", "x2"], columns.Select(c => names[c]));
    }

    [Fact]
    public void DataColumnDto_RoundTripsAColumnAndReadsAnUnknownTypeAsString()
    {
        var column = new DataColumn("Total", typeof(decimal));
        column.ExtendedProperties["Name"] = "Sum";
        column.ExtendedProperties["DescriptionKey"] = "SumKey";

        var dto = DataColumnDto.FromDataColumn(column);
        var back = dto.ToDataColumn();

        // DataType is kept as the type's full name plus its assembly name, with no version.
        Assert.Equal(new DataColumnDto { ColumnName = "Total", DataType = "System.Decimal, System.Private.CoreLib", Name = "Sum", DescriptionKey = "SumKey" }, dto);
        Assert.Equal(("Total", typeof(decimal), "Sum", "SumKey"), (back.ColumnName, back.DataType, back.ExtendedProperties["Name"], back.ExtendedProperties["DescriptionKey"]));
        Assert.False(back.ExtendedProperties.ContainsKey("Category"));
        // A type name that does not resolve falls back to string instead of failing.
        Assert.Equal(typeof(string), (dto with { DataType = "No.Such.Type" }).ToDataColumn().DataType);
    }
}
