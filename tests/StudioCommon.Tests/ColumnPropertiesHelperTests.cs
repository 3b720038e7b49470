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

        Assert.Equal(["a_b1", "a_b2", "_1st", "Item1"], columns.Select(c => names[c]));
    }
}
