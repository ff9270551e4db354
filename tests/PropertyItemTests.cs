/*
 * Checks that a PropertyItem takes an enum only from its exact name, keeps its value on a
 * wrong-case or null name, and calls its callback only when set from an object.
 */
using Xunit;

public class PropertyItemTests
{
    [Fact]
    public void EnumPropertyAcceptsOnlyExactNamesWithoutNotifying()
    {
        int calls = 0;
        var item = new PropertyItem<OverrideMask>(() => calls++);
        item.TryInitEnumFromProperty("FileFormat");
        Assert.Equal(OverrideMask.FileFormat, item.value);
        item.TryInitEnumFromProperty("fileformat");
        item.TryInitEnumFromProperty(null);
        Assert.Equal(OverrideMask.FileFormat, item.value);
        Assert.Equal(0, calls);
        item.SetFromObject(OverrideMask.NameSuffix);
        Assert.Equal(1, calls);
    }
}
