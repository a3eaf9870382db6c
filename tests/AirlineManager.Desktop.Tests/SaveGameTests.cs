/*
 * Tests save slots in DatabaseService: round trip and listing, daily backups and their limit,
 * checksum refusal, JSON validation, and deletion. Each test uses its own slot id in the shared
 * database file under the temporary data folder.
 */
using System.IO;
using AirlineManager.Desktop.Data;
using Microsoft.Data.Sqlite;
using Xunit;
using static AirlineManager.Desktop.Tests.TestData;

namespace AirlineManager.Desktop.Tests;

public sealed class SaveGameTests : IAsyncLifetime
{
    private readonly DatabaseService _database = new();

    public Task InitializeAsync() => _database.InitializeAsync();

    public Task DisposeAsync() => Task.CompletedTask;

    [Fact]
    public async Task SavedGameLoadsAndIsListed()
    {
        string json = Game(3, "Skyway");
        await _database.SaveGameAsync("slot-round-trip", json, "Mein Test");

        Assert.Equal(json, await _database.LoadGameAsync("slot-round-trip"));
        // Assert.Single with a predicate requires exactly one listed slot with this id, whatever
        // other tests have saved.
        var slot = Assert.Single(await _database.ListSlotsAsync(), s => s.SlotId == "slot-round-trip");
        Assert.Equal(("Mein Test", 3, "Skyway"), (slot.DisplayName, slot.GameDay, slot.AirlineName));
    }

    [Fact]
    public async Task NewDayBacksUpThePreviousStateAndKeepsTen()
    {
        // Saving the same day twice should make no backup.
        await _database.SaveGameAsync("slot-backups", Game(1));
        await _database.SaveGameAsync("slot-backups", Game(1));
        Assert.Empty(await _database.ListBackupsAsync("slot-backups"));

        // The first save of a new day should back up the previous day's state under this reason.
        await _database.SaveGameAsync("slot-backups", Game(2));
        var backup = Assert.Single(await _database.ListBackupsAsync("slot-backups"));
        Assert.Equal(("Automatische Tagessicherung", 1), (backup.Reason, backup.GameDay));
        Assert.Equal(Game(1), await _database.LoadBackupAsync(backup.BackupId));

        // Days 2 to 14 make thirteen new-day saves, but only ten backups should remain.
        for (int day = 3; day <= 14; day++)
            await _database.SaveGameAsync("slot-backups", Game(day));
        Assert.Equal(10, (await _database.ListBackupsAsync("slot-backups")).Count);
    }

    [Fact]
    public async Task TamperedChecksumIsRefused()
    {
        await _database.SaveGameAsync("slot-tampered", Game(4));
        // Opens the database file at AppPaths.DatabasePath directly, to change the stored checksum
        // behind DatabaseService's back.
        await using (var connection = new SqliteConnection("Data Source=" + AppPaths.DatabasePath))
        {
            await connection.OpenAsync();
            await using var command = connection.CreateCommand();
            command.CommandText = "UPDATE save_slots SET checksum = $checksum WHERE slot_id = $slot;";
            command.Parameters.AddWithValue("$checksum", new string('0', 64));
            command.Parameters.AddWithValue("$slot", "slot-tampered");
            await command.ExecuteNonQueryAsync();
        }

        // The stored checksum no longer matches the saved text, so the load is expected to throw
        // InvalidDataException.
        await Assert.ThrowsAsync<InvalidDataException>(() => _database.LoadGameAsync("slot-tampered"));
    }

    [Theory]
    [InlineData("""{"game":{},"airlineProfile":{}}""")]
    [InlineData("""{"game":{"currentDay":1}}""")]
    public void ValidateGameJsonRefusesTextWithoutDayOrAirline(string json)
        => Assert.Throws<InvalidDataException>(() => DatabaseService.ValidateGameJson(json));

    [Fact]
    public async Task DeleteRemovesSlotAndBackupsButNotTheAutosave()
    {
        await _database.SaveGameAsync("slot-delete", Game(1));
        // A second day is saved so that a backup exists for the delete to remove.
        await _database.SaveGameAsync("slot-delete", Game(2));

        await _database.DeleteSlotAsync("slot-delete");

        Assert.Null(await _database.LoadGameAsync("slot-delete"));
        Assert.Empty(await _database.ListBackupsAsync("slot-delete"));
        // The slot id "autosave" is expected to be refused with InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() => _database.DeleteSlotAsync("autosave"));
    }
}
