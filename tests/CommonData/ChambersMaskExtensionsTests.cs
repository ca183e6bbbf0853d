/*
 * Checks chamber masks against RubyChamber names. 0x0005 sets bits 0 and 2, giving A1 and B1.
 * 0x18000 sets bits 15 and 16 but lists only H2. Zero lists nothing. Each lowercased enum name
 * converts to a mask and back to itself, and an unknown name throws.
 */
using CommonData.Extensions;
using CommonDataEnumTypes;
using CommonException;
using Xunit;

namespace Tests.CommonData;

public class ChambersMaskExtensionsTests
{
    [Fact]
    public void Mask_ListsItsChambers_IgnoringBitsAbove15()
    {
        Assert.Equal(new[] { "A1", "B1" }, 0x0005.ConvertToRubyChambersList());
        Assert.Equal(new[] { "H2" }, 0x18000.ConvertToRubyChambersList());
        Assert.Empty(0.ConvertToRubyChambersList());
    }

    [Fact]
    public void EveryChamberName_RoundTripsThroughItsMask()
    {
        foreach (string name in Enum.GetNames<RubyChamber>())
            Assert.Equal(new[] { name }, name.ToLowerInvariant().ConvertRubyChamberToBinaryMask().ConvertToRubyChambersList());
    }

    [Fact]
    public void UnknownChamber_Throws()
    {
        Assert.Throws<ManagedException>(() => "Z9".ConvertRubyChamberToBinaryMask());
    }
}
