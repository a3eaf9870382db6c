/*
 * Checks that TryReadEiaPrice picks the first usable row of one series from a JSON answer, and
 * reports no price for an empty data list.
 */
using AirlineManager.Desktop.Services;
using Xunit;

namespace AirlineManager.Desktop.Tests;

public sealed class EiaPriceTests
{
    [Fact]
    public void TakesTheFirstGoodRowOfTheSeries()
    {
        const string json = """
            {"response":{"data":[
              {"series":"OTHER_SERIES","value":2.50,"period":"2026-12-11"},
              {"series":"EER_EPJK_PF4_RGC_DPG","value":42.0,"period":"2026-12-10"},
              {"series":"EER_EPJK_PF4_RGC_DPG","value":"2.31","period":"10.12.2026"},
              {"series":"eer_epjk_pf4_rgc_dpg","value":"2.15","period":"2026-12-08"},
              {"series":"EER_EPJK_PF4_RGC_DPG","value":2.05,"period":"2026-12-07"}
            ]}}
            """;

        // The test expects four rows to be passed over: another series, the value 42.0, and a
        // day-first period. Then the lower-case series row is taken with its string value, before
        // the later 2.05 row.
        Assert.True(DesktopBridgeService.TryReadEiaPrice(json, out double price, out string period));
        Assert.Equal((2.15, "2026-12-08"), (price, period));
    }

    [Fact]
    public void AnswerWithoutDataHasNoPrice()
        => Assert.False(DesktopBridgeService.TryReadEiaPrice("""{"response":{"data":[]}}""", out _, out _));
}
