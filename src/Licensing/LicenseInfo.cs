namespace AirlineManager.Desktop.Licensing;

/// <summary>State of the installed licence: unlicensed | licensed | expired | invalid | revoked.
/// Expires is the date as written in the licence (yyyy-MM-dd); Message is a short German text
/// where the state needs one.</summary>
public sealed record LicenseInfo(
    string State,
    string? Name = null,
    string? Email = null,
    string? Edition = null,
    string? Expires = null,
    string? LicenseId = null,
    string? Message = null);
