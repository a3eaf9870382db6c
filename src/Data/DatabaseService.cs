/*
 * Stores game saves in a local SQLite database as gzip-compressed JSON, each with a SHA-256
 * checksum of the uncompressed text. There are three stores: one current row per slot in
 * save_slots, older slot rows copied into save_backups when the game day changes, and per-day
 * snapshots in day_history. Each public method opens its own connection. Methods that write
 * several rows run in one transaction so the steps take effect together. InitializeAsync must run
 * before the other methods, because it creates the directory, the tables and the indexes. Every
 * write goes through ReadStateInfo, Compress and ComputeChecksum, and every read goes back through
 * decompression and a checksum check.
 */
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using AirlineManager.Desktop.Models;
using Microsoft.Data.Sqlite;

namespace AirlineManager.Desktop.Data;

public sealed class DatabaseService
{
    /// <summary>
    /// The builder runs again on each access. ReadWriteCreate lets the first open create the
    /// database file. Shared cache lets connections in this process share one page cache.
    /// </summary>
    private string ConnectionString => new SqliteConnectionStringBuilder
    {
        DataSource = AppPaths.DatabasePath,
        Mode = SqliteOpenMode.ReadWriteCreate,
        Cache = SqliteCacheMode.Shared
    }.ToString();

    /// <summary>
    /// Safe to call more than once, because every statement uses IF NOT EXISTS or an upsert.
    /// </summary>
    public async Task InitializeAsync()
    {
        // SQLite creates a missing database file but not a missing directory, so the directory
        // must exist before the open.
        Directory.CreateDirectory(AppPaths.DataDirectory);

        await using var connection = new SqliteConnection(ConnectionString);
        await connection.OpenAsync();

        // WAL mode is stored in the database file, so it stays in force for later connections.
        // synchronous and foreign_keys are per-connection settings, so they apply only to this
        // connection.
        await Execute(connection, "PRAGMA journal_mode=WAL;");
        await Execute(connection, "PRAGMA synchronous=NORMAL;");
        await Execute(connection, "PRAGMA foreign_keys=ON;");
        // All statements run from one command text, in order. The final upsert records schema
        // version 2 whether or not the row already exists.
        await Execute(connection, """
            CREATE TABLE IF NOT EXISTS app_metadata (
                key TEXT PRIMARY KEY,
                value TEXT NOT NULL
            );

            CREATE TABLE IF NOT EXISTS save_slots (
                slot_id TEXT PRIMARY KEY,
                display_name TEXT NOT NULL,
                game_day INTEGER NOT NULL,
                airline_name TEXT NOT NULL,
                updated_utc TEXT NOT NULL,
                checksum TEXT NOT NULL,
                compressed_json BLOB NOT NULL
            );

            CREATE TABLE IF NOT EXISTS save_backups (
                backup_id INTEGER PRIMARY KEY AUTOINCREMENT,
                slot_id TEXT NOT NULL,
                reason TEXT NOT NULL,
                game_day INTEGER NOT NULL,
                created_utc TEXT NOT NULL,
                checksum TEXT NOT NULL,
                compressed_json BLOB NOT NULL
            );

            CREATE INDEX IF NOT EXISTS ix_save_backups_slot_created
                ON save_backups(slot_id, created_utc DESC);

            CREATE TABLE IF NOT EXISTS day_history (
                slot_id TEXT NOT NULL,
                game_day INTEGER NOT NULL,
                created_utc TEXT NOT NULL,
                checksum TEXT NOT NULL,
                compressed_json BLOB NOT NULL,
                PRIMARY KEY(slot_id, game_day)
            );

            CREATE INDEX IF NOT EXISTS ix_day_history_slot_day
                ON day_history(slot_id, game_day DESC);

            INSERT INTO app_metadata(key, value)
            VALUES ('schema_version', '2')
            ON CONFLICT(key) DO UPDATE SET value = excluded.value;
            """);
    }

    /// <summary>
    /// The history has one row per slot and game day, so saving the same day again overwrites that
    /// day's snapshot. The JSON is parsed, compressed and hashed before the connection opens, so
    /// invalid input throws before any database work.
    /// </summary>
    public async Task SaveDayHistoryAsync(string slotId, string json, int keep = 30)
    {
        var info = ReadStateInfo(json);
        var compressed = Compress(json);
        var checksum = ComputeChecksum(json);

        await using var connection = new SqliteConnection(ConnectionString);
        await connection.OpenAsync();
        await using var transaction = connection.BeginTransaction();

        await using (var insert = connection.CreateCommand())
        {
            insert.Transaction = transaction;
            insert.CommandText = """
                INSERT INTO day_history(slot_id, game_day, created_utc, checksum, compressed_json)
                VALUES ($slot, $day, $created, $checksum, $data)
                ON CONFLICT(slot_id, game_day) DO UPDATE SET
                    created_utc = excluded.created_utc,
                    checksum = excluded.checksum,
                    compressed_json = excluded.compressed_json;
                """;
            insert.Parameters.AddWithValue("$slot", slotId);
            insert.Parameters.AddWithValue("$day", info.GameDay);
            insert.Parameters.AddWithValue("$created", DateTimeOffset.UtcNow.ToString("O"));
            insert.Parameters.AddWithValue("$checksum", checksum);
            // The blob type is set explicitly so the byte array is stored as a BLOB.
            insert.Parameters.Add("$data", SqliteType.Blob).Value = compressed;
            await insert.ExecuteNonQueryAsync();
        }

        // Pruning keeps the rows with the highest game days, not the most recent writes. With keep
        // 30 and days 1 to 31 stored, only day 1 is deleted. Math.Max keeps the limit at least 1,
        // so a keep of 0 still leaves the highest day.
        await using (var prune = connection.CreateCommand())
        {
            prune.Transaction = transaction;
            prune.CommandText = """
                DELETE FROM day_history
                WHERE slot_id = $slot
                  AND game_day NOT IN (
                    SELECT game_day FROM day_history
                    WHERE slot_id = $slot
                    ORDER BY game_day DESC
                    LIMIT $keep
                  );
                """;
            prune.Parameters.AddWithValue("$slot", slotId);
            prune.Parameters.AddWithValue("$keep", Math.Max(1, keep));
            await prune.ExecuteNonQueryAsync();
        }

        await transaction.CommitAsync();
    }

    /// <summary>
    /// Returns the nearest stored day below currentDay, or null when there is none. For example,
    /// with days 3, 5 and 7 stored and currentDay 7, it returns 5.
    /// </summary>
    public async Task<int?> GetPreviousHistoryDayAsync(string slotId, int currentDay)
    {
        await using var connection = new SqliteConnection(ConnectionString);
        await connection.OpenAsync();
        await using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT MAX(game_day)
            FROM day_history
            WHERE slot_id = $slot AND game_day < $day;
            """;
        command.Parameters.AddWithValue("$slot", slotId);
        command.Parameters.AddWithValue("$day", currentDay);
        var value = await command.ExecuteScalarAsync();
        // MAX over no rows still yields one row holding NULL, which arrives as DBNull.
        return value is null or DBNull ? null : Convert.ToInt32(value);
    }

    /// <summary>
    /// PreviousDay is the next earlier history day still available after a restore. Callers can use
    /// it to step back again.
    /// </summary>
    public sealed record DayHistoryRestore(int GameDay, int? PreviousDay, string Json);

    private sealed record SaveStateInfo(int GameDay, string AirlineName);

    /// <summary>
    /// Steps one day back. It loads the newest history day below currentDay, verifies it and pauses
    /// its clock. It then backs up the current slot row, writes the restored state into the slot,
    /// and drops any history newer than the restored day. For example, with days 3, 5 and 7 stored
    /// and currentDay 7, day 5 is restored, day 7 is deleted and PreviousDay is 3. Everything
    /// happens in one transaction; if an exception occurs before the commit, the transaction is
    /// disposed without committing.
    /// </summary>
    public async Task<DayHistoryRestore?> RestorePreviousDayAsync(string slotId, int currentDay)
    {
        await using var connection = new SqliteConnection(ConnectionString);
        await connection.OpenAsync();
        await using var transaction = connection.BeginTransaction();

        DayHistoryRestore? restored = null;
        await using (var read = connection.CreateCommand())
        {
            read.Transaction = transaction;
            read.CommandText = """
                SELECT game_day, checksum, compressed_json
                FROM day_history
                WHERE slot_id = $slot AND game_day < $day
                ORDER BY game_day DESC
                LIMIT 1;
                """;
            read.Parameters.AddWithValue("$slot", slotId);
            read.Parameters.AddWithValue("$day", currentDay);
            await using var reader = await read.ExecuteReaderAsync();
            if (await reader.ReadAsync())
            {
                int gameDay = reader.GetInt32(0);
                string checksum = reader.GetString(1);
                byte[] compressed = (byte[])reader[2];
                // Throws InvalidDataException if the stored checksum does not match, so a damaged
                // snapshot is never written into the slot.
                string json = ReadAndVerify(checksum, compressed);
                restored = new DayHistoryRestore(gameDay, null, json);
            }
        }

        // Nothing was written yet, so leaving without a commit changes nothing.
        if (restored is null) return null;
        var paused = PauseRestoredDay(restored.Json);
        var data = Compress(paused);
        // The hash is recomputed because the paused JSON is new text. The slot checksum must match
        // what LoadGameAsync will decompress.
        var checkedSum = ComputeChecksum(paused);
        var info = ReadStateInfo(paused);

        // This must run before the upsert so it copies the old slot row. It only copies when the
        // old row's day differs from the restored day.
        await BackupPreviousDayAsync(connection, transaction, slotId, info.GameDay);
        await UpsertSaveSlotAsync(connection, transaction, slotId, info, checkedSum, data);

        await using (var delete = connection.CreateCommand())
        {
            delete.Transaction = transaction;
            delete.CommandText = """
                DELETE FROM day_history
                WHERE slot_id = $slot AND game_day > $day;
                """;
            delete.Parameters.AddWithValue("$slot", slotId);
            // Only days after the restored one are removed. The restored day's own history row
            // stays.
            delete.Parameters.AddWithValue("$day", restored.GameDay);
            await delete.ExecuteNonQueryAsync();
        }

        int? previousDay;
        await using (var previous = connection.CreateCommand())
        {
            previous.Transaction = transaction;
            previous.CommandText = """
                SELECT MAX(game_day) FROM day_history WHERE slot_id = $slot AND game_day < $day;
                """;
            previous.Parameters.AddWithValue("$slot", slotId);
            previous.Parameters.AddWithValue("$day", restored.GameDay);
            var value = await previous.ExecuteScalarAsync();
            previousDay = value is null or DBNull ? null : Convert.ToInt32(value);
        }

        await transaction.CommitAsync();
        // The caller receives the paused JSON, the same text now stored in the slot.
        return restored with { PreviousDay = previousDay, Json = paused };
    }

    /// <summary>
    /// Throws InvalidDataException when the root or its "game" member is not a JSON object. An
    /// "integrity" member that is not an object is left as it is. The result is re-serialized text,
    /// so it differs from the stored snapshot even before the edits.
    /// </summary>
    private static string PauseRestoredDay(string json)
    {
        // Der Zeitmesser wird im geladenen Stand pausiert.
        var root = System.Text.Json.Nodes.JsonNode.Parse(json) as System.Text.Json.Nodes.JsonObject
                   ?? throw new InvalidDataException("Ungültiger Tagesstand.");
        var game = root["game"] as System.Text.Json.Nodes.JsonObject
                   ?? throw new InvalidDataException("Spielzeit fehlt im Tagesstand.");
        game["clockRunning"] = false;

        // Nach einer direkten JSON-Manipulation wäre der ursprüngliche Integritätswert
        // im geladenen Spielstand nicht mehr gültig. Er wird daher aus dem kontrolliert
        // erzeugten Wiederherstellungsstand entfernt.
        if (root["integrity"] is System.Text.Json.Nodes.JsonObject integrity)
            integrity.Remove("checksum");

        return root.ToJsonString();
    }

    /// <summary>
    /// If day_history holds a day newer than the slot's saved day, that newest snapshot replaces
    /// the slot. It returns the recovered day, or null when no newer day exists. For example, a
    /// slot at day 12 with history days 10 to 14 is replaced by day 14. The snapshot is stored
    /// unchanged, with its original blob and checksum, after ReadAndVerify has confirmed they
    /// match.
    /// </summary>
    public async Task<int?> RecoverAutosaveFromNewerDayHistoryAsync(string slotId)
    {
        await using var connection = new SqliteConnection(ConnectionString);
        await connection.OpenAsync();
        await using var transaction = connection.BeginTransaction();

        int autosaveDay = 0;
        await using (var current = connection.CreateCommand())
        {
            current.Transaction = transaction;
            // When the slot row does not exist, the scalar is null and autosaveDay stays 0. Then
            // any positive history day counts as newer.
            current.CommandText = "SELECT COALESCE(game_day, 0) FROM save_slots WHERE slot_id = $slot;";
            current.Parameters.AddWithValue("$slot", slotId);
            var value = await current.ExecuteScalarAsync();
            if (value is not null and not DBNull)
                autosaveDay = Convert.ToInt32(value);
        }

        int? dayFromTable = null;
        string? checksum = null;
        byte[]? compressed = null;
        string? json = null;

        await using (var read = connection.CreateCommand())
        {
            read.Transaction = transaction;
            read.CommandText = """
                SELECT game_day, checksum, compressed_json
                FROM day_history
                WHERE slot_id = $slot AND game_day > $autosaveDay
                ORDER BY game_day DESC
                LIMIT 1;
                """;
            read.Parameters.AddWithValue("$slot", slotId);
            read.Parameters.AddWithValue("$autosaveDay", autosaveDay);
            await using var reader = await read.ExecuteReaderAsync();
            if (await reader.ReadAsync())
            {
                dayFromTable = reader.GetInt32(0);
                checksum = reader.GetString(1);
                compressed = (byte[])reader[2];
                json = ReadAndVerify(checksum, compressed);
            }
        }

        if (!dayFromTable.HasValue)
        {
            // Committing an empty transaction just ends it. Nothing was changed.
            await transaction.CommitAsync();
            return null;
        }

        // Game day and airline name come from the verified JSON, so the slot's summary columns
        // match its content.
        var info = ReadStateInfo(json!);

        await BackupPreviousDayAsync(connection, transaction, slotId, info.GameDay);
        await UpsertSaveSlotAsync(connection, transaction, slotId, info, checksum!, compressed!);
        // Recovery keeps the same limit of 10 backups per slot that SaveGameAsync keeps.
        await PruneBackupsAsync(connection, transaction, slotId, keep: 10);

        await transaction.CommitAsync();
        return dayFromTable;
    }

    /// <summary>
    /// Removes all day snapshots for the slot. The slot row and its backups are not touched.
    /// </summary>
    public async Task ClearDayHistoryAsync(string slotId)
    {
        await using var connection = new SqliteConnection(ConnectionString);
        await connection.OpenAsync();
        await using var command = connection.CreateCommand();
        command.CommandText = "DELETE FROM day_history WHERE slot_id = $slot;";
        command.Parameters.AddWithValue("$slot", slotId);
        await command.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Writes the slot in one transaction: back up the old row if the day changed, upsert the new
    /// row, then trim backups to 10. Saving several times on day 4 only overwrites the slot. The
    /// first save on day 5 copies the day-4 row into save_backups first.
    /// </summary>
    public async Task SaveGameAsync(string slotId, string json, string? displayName = null)
    {
        var info = ReadStateInfo(json);
        var compressed = Compress(json);
        var checksum = ComputeChecksum(json);

        await using var connection = new SqliteConnection(ConnectionString);
        await connection.OpenAsync();
        await using var transaction = connection.BeginTransaction();

        await BackupPreviousDayAsync(connection, transaction, slotId, info.GameDay);

        await using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = """
            INSERT INTO save_slots(
                slot_id, display_name, game_day, airline_name,
                updated_utc, checksum, compressed_json)
            VALUES ($slot, $name, $day, $airline, $updated, $checksum, $data)
            ON CONFLICT(slot_id) DO UPDATE SET
                display_name = excluded.display_name,
                game_day = excluded.game_day,
                airline_name = excluded.airline_name,
                updated_utc = excluded.updated_utc,
                checksum = excluded.checksum,
                compressed_json = excluded.compressed_json;
            """;
        command.Parameters.AddWithValue("$slot", slotId);
        // A displayName from the caller wins. Otherwise the autosave slot gets its fixed German
        // label and other slots use their id. The upsert replaces display_name too, so an earlier
        // name does not survive a call without one.
        command.Parameters.AddWithValue("$name", displayName ?? (slotId == "autosave" ? "Automatischer Spielstand" : slotId));
        command.Parameters.AddWithValue("$day", info.GameDay);
        command.Parameters.AddWithValue("$airline", info.AirlineName);
        command.Parameters.AddWithValue("$updated", DateTimeOffset.UtcNow.ToString("O"));
        command.Parameters.AddWithValue("$checksum", checksum);
        command.Parameters.Add("$data", SqliteType.Blob).Value = compressed;
        await command.ExecuteNonQueryAsync();

        await PruneBackupsAsync(connection, transaction, slotId, keep: 10);
        await transaction.CommitAsync();
    }

    /// <summary>
    /// Returns null for an unknown slot and throws InvalidDataException when the decompressed text
    /// does not hash to the stored checksum. The check is the same one ReadAndVerify performs.
    /// </summary>
    public async Task<string?> LoadGameAsync(string slotId)
    {
        await using var connection = new SqliteConnection(ConnectionString);
        await connection.OpenAsync();
        await using var command = connection.CreateCommand();
        command.CommandText = "SELECT checksum, compressed_json FROM save_slots WHERE slot_id = $slot;";
        command.Parameters.AddWithValue("$slot", slotId);

        await using var reader = await command.ExecuteReaderAsync();
        if (!await reader.ReadAsync()) return null;

        var expectedChecksum = reader.GetString(0);
        var json = Decompress((byte[])reader[1]);
        var actualChecksum = ComputeChecksum(json);
        // FixedTimeEquals returns false for inputs of different lengths. Because ComputeChecksum
        // always yields lowercase hex, a stored checksum must also be lowercase to match.
        if (!CryptographicOperations.FixedTimeEquals(
            Encoding.UTF8.GetBytes(expectedChecksum),
            Encoding.UTF8.GetBytes(actualChecksum)))
        {
            throw new InvalidDataException("Die Prüfsumme des Spielstands ist ungültig.");
        }

        return json;
    }

    /// <summary>
    /// length() on the blob gives the compressed size in bytes. updated_utc is always written as a
    /// UTC round-trip string of fixed shape, so sorting the text puts the newest slot first.
    /// </summary>
    public async Task<IReadOnlyList<SaveSlotSummary>> ListSlotsAsync()
    {
        var result = new List<SaveSlotSummary>();
        await using var connection = new SqliteConnection(ConnectionString);
        await connection.OpenAsync();
        await using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT slot_id, display_name, game_day, airline_name,
                   updated_utc, checksum, length(compressed_json)
            FROM save_slots
            ORDER BY updated_utc DESC;
            """;

        await using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            // The fields are read by column position, so this order must follow the SELECT list.
            result.Add(new SaveSlotSummary(
                reader.GetString(0),
                reader.GetString(1),
                reader.GetInt32(2),
                reader.GetString(3),
                DateTimeOffset.Parse(reader.GetString(4)),
                reader.GetString(5),
                reader.GetInt32(6)));
        }
        return result;
    }

    /// <summary>
    /// Lists the slot's backups newest first, with sizes in compressed bytes. The summaries carry
    /// no JSON; LoadBackupAsync fetches the content.
    /// </summary>
    public async Task<IReadOnlyList<SaveBackupSummary>> ListBackupsAsync(string slotId)
    {
        var result = new List<SaveBackupSummary>();
        await using var connection = new SqliteConnection(ConnectionString);
        await connection.OpenAsync();
        await using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT backup_id, slot_id, reason, game_day, created_utc,
                   checksum, length(compressed_json)
            FROM save_backups
            WHERE slot_id = $slot
            ORDER BY created_utc DESC;
            """;
        command.Parameters.AddWithValue("$slot", slotId);

        await using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            result.Add(new SaveBackupSummary(
                reader.GetInt64(0),
                reader.GetString(1),
                reader.GetString(2),
                reader.GetInt32(3),
                DateTimeOffset.Parse(reader.GetString(4)),
                reader.GetString(5),
                reader.GetInt32(6)));
        }
        return result;
    }

    /// <summary>
    /// Returns null for an unknown id and throws InvalidDataException on a checksum mismatch.
    /// </summary>
    public async Task<string?> LoadBackupAsync(long backupId)
    {
        await using var connection = new SqliteConnection(ConnectionString);
        await connection.OpenAsync();
        await using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT checksum, compressed_json
            FROM save_backups
            WHERE backup_id = $id;
            """;
        command.Parameters.AddWithValue("$id", backupId);

        await using var reader = await command.ExecuteReaderAsync();
        if (!await reader.ReadAsync()) return null;

        return ReadAndVerify(reader.GetString(0), (byte[])reader[1]);
    }

    /// <summary>
    /// The autosave slot cannot be deleted. Otherwise the slot's backups and then its row are
    /// removed in one transaction. Its day_history rows stay; ClearDayHistoryAsync removes those.
    /// </summary>
    public async Task DeleteSlotAsync(string slotId)
    {
        if (slotId == "autosave")
            throw new InvalidOperationException("Der automatische Spielstand kann nicht gelöscht werden.");

        await using var connection = new SqliteConnection(ConnectionString);
        await connection.OpenAsync();
        await using var transaction = connection.BeginTransaction();

        await using (var backups = connection.CreateCommand())
        {
            backups.Transaction = transaction;
            backups.CommandText = "DELETE FROM save_backups WHERE slot_id = $slot;";
            backups.Parameters.AddWithValue("$slot", slotId);
            await backups.ExecuteNonQueryAsync();
        }

        await using (var slot = connection.CreateCommand())
        {
            slot.Transaction = transaction;
            slot.CommandText = "DELETE FROM save_slots WHERE slot_id = $slot;";
            slot.Parameters.AddWithValue("$slot", slotId);
            await slot.ExecuteNonQueryAsync();
        }

        await transaction.CommitAsync();
    }

    /// <summary>
    /// Performs the same parse as a save without touching the database. It throws for input that
    /// save methods would reject, and the returned info is discarded.
    /// </summary>
    public static void ValidateGameJson(string json)
    {
        ReadStateInfo(json);
    }

    /// <summary>
    /// Copies the slot's current row, blob and checksum unchanged, into save_backups. It inserts
    /// nothing when the slot has no row yet or is already at newGameDay. Callers run it before
    /// overwriting the slot. Run afterwards, it would see the new day and copy nothing, and the old
    /// state would be lost.
    /// </summary>
    private static async Task BackupPreviousDayAsync(SqliteConnection connection,
        SqliteTransaction transaction, string slotId, int newGameDay)
    {
        await using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = """
            INSERT INTO save_backups(
                slot_id, reason, game_day, created_utc, checksum, compressed_json)
            SELECT slot_id, 'Automatische Tagessicherung', game_day,
                   $created, checksum, compressed_json
            FROM save_slots
            WHERE slot_id = $slot AND game_day <> $day;
            """;
        command.Parameters.AddWithValue("$created", DateTimeOffset.UtcNow.ToString("O"));
        command.Parameters.AddWithValue("$slot", slotId);
        command.Parameters.AddWithValue("$day", newGameDay);
        await command.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Keeps the newest `keep` backups of the slot by created_utc and deletes the rest. Both
    /// callers here pass 10. Other slots are not affected.
    /// </summary>
    private static async Task PruneBackupsAsync(SqliteConnection connection,
        SqliteTransaction transaction, string slotId, int keep)
    {
        await using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = """
            DELETE FROM save_backups
            WHERE slot_id = $slot
              AND backup_id NOT IN (
                SELECT backup_id FROM save_backups
                WHERE slot_id = $slot
                ORDER BY created_utc DESC
                LIMIT $keep
              );
            """;
        command.Parameters.AddWithValue("$slot", slotId);
        command.Parameters.AddWithValue("$keep", keep);
        await command.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Uses the same upsert as SaveGameAsync, except that the display name is always derived from
    /// the slot id. Any custom name is replaced.
    /// </summary>
    private static async Task UpsertSaveSlotAsync(SqliteConnection connection,
        SqliteTransaction transaction, string slotId, SaveStateInfo info,
        string checksum, byte[] compressed)
    {
        await using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = """
            INSERT INTO save_slots(
                slot_id, display_name, game_day, airline_name,
                updated_utc, checksum, compressed_json)
            VALUES ($slot, $name, $day, $airline, $updated, $checksum, $data)
            ON CONFLICT(slot_id) DO UPDATE SET
                display_name = excluded.display_name,
                game_day = excluded.game_day,
                airline_name = excluded.airline_name,
                updated_utc = excluded.updated_utc,
                checksum = excluded.checksum,
                compressed_json = excluded.compressed_json;
            """;
        command.Parameters.AddWithValue("$slot", slotId);
        command.Parameters.AddWithValue("$name", slotId == "autosave" ? "Automatischer Spielstand" : slotId);
        command.Parameters.AddWithValue("$day", info.GameDay);
        command.Parameters.AddWithValue("$airline", info.AirlineName);
        command.Parameters.AddWithValue("$updated", DateTimeOffset.UtcNow.ToString("O"));
        command.Parameters.AddWithValue("$checksum", checksum);
        command.Parameters.Add("$data", SqliteType.Blob).Value = compressed;
        await command.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Requires the members game.currentDay and airlineProfile. A missing or null airline name
    /// falls back to a default. Malformed JSON throws from the parser. A currentDay that is not a
    /// number within Int32 range throws from GetInt32. Both values are copied out before the
    /// document is disposed.
    /// </summary>
    private static SaveStateInfo ReadStateInfo(string json)
    {
        using var document = System.Text.Json.JsonDocument.Parse(json);
        var root = document.RootElement;
        if (!root.TryGetProperty("game", out var game) ||
            !game.TryGetProperty("currentDay", out var day) ||
            !root.TryGetProperty("airlineProfile", out var airline))
        {
            throw new InvalidDataException("Die Datei ist kein gültiger Zalrifen-Spielstand.");
        }

        var gameDay = day.GetInt32();
        var name = airline.TryGetProperty("name", out var airlineName)
            ? airlineName.GetString() ?? "Unbenannte Airline"
            : "Unbenannte Airline";
        return new SaveStateInfo(gameDay, name);
    }

    /// <summary>
    /// The checksum covers the decompressed JSON text, not the compressed bytes. Changing the
    /// compression settings therefore leaves existing checksums valid.
    /// </summary>
    private static string ReadAndVerify(string expectedChecksum, byte[] compressed)
    {
        var json = Decompress(compressed);
        var actualChecksum = ComputeChecksum(json);
        if (!CryptographicOperations.FixedTimeEquals(
            Encoding.UTF8.GetBytes(expectedChecksum),
            Encoding.UTF8.GetBytes(actualChecksum)))
        {
            throw new InvalidDataException("Die Prüfsumme des Spielstands ist ungültig.");
        }
        return json;
    }

    /// <summary>
    /// The writer and the gzip stream are disposed inside the inner block so the gzip trailer is
    /// written before ToArray. leaveOpen keeps the MemoryStream readable after that. The UTF-8
    /// encoding writes no byte-order mark, so the compressed bytes hold exactly the text's UTF-8
    /// form.
    /// </summary>
    private static byte[] Compress(string value)
    {
        using var stream = new MemoryStream();
        using (var gzip = new GZipStream(stream, CompressionLevel.Fastest, leaveOpen: true))
        using (var writer = new StreamWriter(gzip, new UTF8Encoding(false)))
        {
            writer.Write(value);
        }
        return stream.ToArray();
    }

    /// <summary>
    /// Reads the whole gzip stream back into one string. Invalid gzip data makes the read throw.
    /// </summary>
    private static string Decompress(byte[] value)
    {
        using var input = new MemoryStream(value);
        using var gzip = new GZipStream(input, CompressionMode.Decompress);
        using var reader = new StreamReader(gzip, Encoding.UTF8);
        return reader.ReadToEnd();
    }

    /// <summary>
    /// Produces 64 lowercase hex characters from the SHA-256 of the UTF-8 bytes. Stored and
    /// recomputed values are compared as text, so the casing must stay fixed.
    /// </summary>
    private static string ComputeChecksum(string value)
        => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(value))).ToLowerInvariant();

    private static async Task Execute(SqliteConnection connection, string sql)
    {
        await using var command = connection.CreateCommand();
        command.CommandText = sql;
        await command.ExecuteNonQueryAsync();
    }
}
