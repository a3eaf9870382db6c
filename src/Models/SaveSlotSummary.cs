namespace AirlineManager.Desktop.Models;

/// <summary>Metadata summary of a save slot.</summary>
public sealed record SaveSlotSummary(
    string SlotId,
    string DisplayName,
    int GameDay,
    string AirlineName,
    DateTimeOffset UpdatedUtc,
    string Checksum,
    int CompressedBytes);

/// <summary>One backup snapshot of a save slot.</summary>
public sealed record SaveBackupSummary(
    long BackupId,
    string SlotId,
    string Reason,
    int GameDay,
    DateTimeOffset CreatedUtc,
    string Checksum,
    int CompressedBytes);
