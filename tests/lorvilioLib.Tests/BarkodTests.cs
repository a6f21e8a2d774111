/*
 * Pins the barcode helpers: EAN check digits, the split of a 16-digit document barcode, and the
 * choice of a quantity divisor by barcode prefix.
 */
using Xunit;

// Barcode rules
public class BarkodTests
{
    [Fact]
    public void CheckSum_EanKontrolHanesiniBulur()
    {
        lorvilioLib lib = new lorvilioLib();
        // For 400638133393 the EAN weights 1 and 3 from the left give a sum of 89, so the check
        // digit is 10 − 9 = 1. The full 4006381333931 gives the same 1.
        Assert.Equal(1, lib.CheckSum("400638133393"));
        Assert.Equal(1, lib.CheckSum("4006381333931"));
        Assert.Equal(4, lib.CheckSum("9638507"));
        Assert.Equal(0, lib.CheckSum("0000000"));
        Assert.Equal(-1, lib.CheckSum("12345"));
        Assert.Equal(-1, lib.CheckSum("40063813339A"));
    }

    [Fact]
    public void Get16HaneBarkodIcerik_EvrakBilgisiniAyirir()
    {
        lorvilioLib lib = new lorvilioLib();
        int root = 0, rootId = 0, itemNo = 0;
        Assert.True(lib.Get16HaneBarkodIcerik("0101000123000004", ref root, ref rootId, ref itemNo));
        Assert.Equal("101|123|4", root + "|" + rootId + "|" + itemNo);
        Assert.False(lib.Get16HaneBarkodIcerik("0101", ref root, ref rootId, ref itemNo));
    }

    [Fact]
    public void GetBarkodBoleni_OnEkineGoreBoleniSecer()
    {
        lorvilioLib lib = new lorvilioLib();
        lib.MikBarBas = "27,28";
        Assert.Equal(100, lib.GetBarkodBoleni("28", "1000,100"));
        Assert.Equal(1000, lib.GetBarkodBoleni("27", "1000,100"));
        Assert.Equal(1000, lib.GetBarkodBoleni("28", "1000"));
    }
}
