/*
 * Checks the per-slot day history in DatabaseService: how many days it keeps, restoring a day,
 * recovering a newer day into the save, and clearing. Every test uses its own slot id because all
 * tests share one database file, and InitializeAsync runs before each test.
 */
using System.Text.Json.Nodes;
using AirlineManager.Desktop.Data;
using Xunit;
using static AirlineManager.Desktop.Tests.TestData;

namespace AirlineManager.Desktop.Tests;

public sealed class DayHistoryTests : IAsyncLifetime
{
    private readonly DatabaseService _database = new();

    public Task InitializeAsync() => _database.InitializeAsync();

    public Task DisposeAsync() => Task.CompletedTask;

    [Fact]
    public async Task HistoryKeepsTheThirtyHighestDays()
    {
        // Thirty-one saves, so day 1 should be dropped: nothing lies below 2, the day below 3 is
        // 2, and below 40 is 31.
        for (int day = 1; day <= 31; day++)
            await _database.SaveDayHistoryAsync("history-keep", Game(day));

        Assert.Null(await _database.GetPreviousHistoryDayAsync("history-keep", 2));
        Assert.Equal(2, await _database.GetPreviousHistoryDayAsync("history-keep", 3));
        Assert.Equal(31, await _database.GetPreviousHistoryDayAsync("history-keep", 40));
    }

    [Fact]
    public async Task RestoreBringsBackTheDayBelowPausedAndDropsNewerDays()
    {
        foreach (int day in new[] { 8, 9, 10 })
            await _database.SaveDayHistoryAsync("history-restore", Game(day));

        var restored = await _database.RestorePreviousDayAsync("history-restore", 10);

        Assert.NotNull(restored);
        // Restoring below paused day 10 should give day 9, with 8 as the next day below it.
        Assert.Equal((9, (int?)8), (restored.GameDay, restored.PreviousDay));
        var state = JsonNode.Parse(restored.Json)!;
        // Game writes clockRunning true and checksum "x", so this shows the restore stops the
        // clock and clears the checksum.
        Assert.False(state["game"]!["clockRunning"]!.GetValue<bool>());
        Assert.Null(state["integrity"]!["checksum"]);
        Assert.Equal(restored.Json, await _database.LoadGameAsync("history-restore"));
        // Day 10 was dropped, so the newest day below 100 is 9, and no day lies below 8.
        Assert.Equal(9, await _database.GetPreviousHistoryDayAsync("history-restore", 100));
        Assert.Null(await _database.RestorePreviousDayAsync("history-restore", 8));
    }

    [Fact]
    public async Task RecoveryTakesTheNewestDayAboveTheAutosave()
    {
        await _database.SaveGameAsync("history-recover", Game(12));
        foreach (int day in new[] { 10, 13, 15 })
            await _database.SaveDayHistoryAsync("history-recover", Game(day));

        // Only 13 and 15 lie above the autosave's day 12; 15 should replace it, and a second call
        // then finds nothing newer.
        Assert.Equal(15, await _database.RecoverAutosaveFromNewerDayHistoryAsync("history-recover"));
        Assert.Equal(Game(15), await _database.LoadGameAsync("history-recover"));
        Assert.Null(await _database.RecoverAutosaveFromNewerDayHistoryAsync("history-recover"));
    }

    [Fact]
    public async Task ClearRemovesTheHistory()
    {
        await _database.SaveDayHistoryAsync("history-clear", Game(1));
        await _database.ClearDayHistoryAsync("history-clear");

        Assert.Null(await _database.GetPreviousHistoryDayAsync("history-clear", 10));
    }
}
