using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using AirlineManager.Desktop.Data;
using Microsoft.Win32;

namespace AirlineManager.Desktop.Licensing;

/// <summary>Online activation of the license: the desktop app activates the
/// license key against the activation server and caches the server-signed
/// activation token in the license folder.</summary>
public static class ActivationService
{
    /// <summary>Base URL of the activation service.</summary>
    public const string ServerBase = "https://license-server.example/lizenz/";
    private static string ActivationPath =>
        Path.Combine(AppPaths.DataDirectory, "license", "activation.json");
    /// <summary>Revocation cache (server-reported), its own small file next to
    /// the activation token.</summary>
    private static string RevokedPath =>
        Path.Combine(AppPaths.DataDirectory, "license", "revoked.json");
    /// <summary>
    /// One shared client for all calls. Its timeout surfaces as OperationCanceledException, which
    /// PostAsync maps to status 0.
    /// </summary>
    private static readonly HttpClient Client = new() { Timeout = TimeSpan.FromSeconds(20) };
    /// <summary>
    /// Computed once per process, so activation and later checks always use the same value.
    /// </summary>
    private static readonly Lazy<string> Machine = new(ComputeMachineId);

    /// <summary>Stable, pseudonymous machine fingerprint (letters/digits
    /// only, so it survives a URL round-trip unencoded): SHA-256 over a salt
    /// and domain string plus the Windows machine GUID (name fallback, so the
    /// result never varies between activation and check).</summary>
    public static string MachineId => Machine.Value;

    private static string ComputeMachineId()
    {
        string? source = null;
        try
        {
            using RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            using RegistryKey? key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
            source = key?.GetValue("MachineGuid") as string;
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or System.Security.SecurityException or IOException) { }
        // When no GUID can be read, the ID comes from the hostname, so renaming the machine
        // changes the ID and invalidates the cached activation.
        if (string.IsNullOrWhiteSpace(source))
            source = "name:" + Environment.MachineName;  // fallback: hostname (weaker, but stable)
        // The fixed prefix ties the hash to this use. Trim and ToLowerInvariant make case or
        // padding differences in the source produce the same ID. The output is 64 uppercase hex
        // characters.
        return Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(
            Encoding.UTF8.GetBytes("Zalrifen-Machine-v1|" + source.Trim().ToLowerInvariant())));
    }

    /// <summary>True when an activation covering
    /// <paramref name="licenseId"/> is cached locally. No network access.</summary>
    public static bool IsActivated(string? licenseId)
    {
        // Without a server key no token can be verified, so nothing counts as activated.
        if (string.IsNullOrEmpty(licenseId) || LicenseKeys.ServerPublicKey is null) return false;
        try
        {
            return File.Exists(ActivationPath)
                && CheckToken(File.ReadAllText(ActivationPath), LicenseKeys.ServerPublicKey, licenseId);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return false; }
    }

    /// <summary>Verifies an activation token: own Ed25519 signature against the
    /// hard-wired server key, correct product and type, the expected
    /// license and this machine.</summary>
    private static bool CheckToken(string text, byte[] serverKey, string licenseId)
    {
        try
        {
            using JsonDocument doc = JsonDocument.Parse(text);
            JsonElement root = doc.RootElement;
            if (root.ValueKind != JsonValueKind.Object
                || !root.TryGetProperty("payload", out JsonElement payloadEl) || payloadEl.ValueKind != JsonValueKind.String
                || !root.TryGetProperty("signature", out JsonElement signatureEl) || signatureEl.ValueKind != JsonValueKind.String)
                return false;
            // Malformed base64url throws FormatException, which is caught below as an invalid
            // token.
            byte[] payload = LicenseService.FromBase64Url(payloadEl.GetString()!);
            byte[] signature = LicenseService.FromBase64Url(signatureEl.GetString()!);
            // The signature is checked before the payload is parsed, so unsigned or altered
            // content is never read as token fields.
            if (!LicenseService.VerifySignature(serverKey, payload, signature)) return false;
            using JsonDocument token = JsonDocument.Parse(payload);
            JsonElement t = token.RootElement;
            // The machine check binds the token to this fingerprint, so an activation.json copied
            // to another machine fails here. Str returns null for missing or non-string fields,
            // and null never equals the expected values.
            return Str(t, "product") == "Zalrifen" && Str(t, "type") == "activation"
                && Str(t, "licenseId") == licenseId && Str(t, "machine") == MachineId;
        }
        catch (JsonException) { return false; }
        catch (FormatException) { return false; }
    }

    /// <summary>Activates the license on the server and caches the signed
    /// activation token. Result code: ok | no-server-key | no-license |
    /// expired | invalid | limit | revoked | busy | not-found | offline |
    /// server | save.</summary>
    public static async Task<string> ActivateAsync(string appVersion)
    {
        byte[]? serverKey = LicenseKeys.ServerPublicKey;
        if (serverKey is null) return "no-server-key";
        string? licenseText = ReadLicense();
        if (licenseText is null) return "no-license";
        var info = LicenseService.Verify(licenseText);
        // "expired" is reported separately so the dialog can tell it apart from a bad key.
        if (info.State == "expired") return "expired";
        if (info.State != "licensed" || info.LicenseId is null) return "invalid";
        // An existing valid activation returns without any network call.
        if (IsActivated(info.LicenseId)) return "ok";

        var request = new { key = licenseText, machine = MachineId, appVersion };
        (int statusCode, JsonDocument? doc) = await PostAsync("activate.php", request);
        // Status 0 means the request never completed. Any real status with a non-JSON body counts
        // as a server fault.
        if (doc is null) return statusCode == 0 ? "offline" : "server";
        using (doc)
        {
            JsonElement root = doc.RootElement;
            if (root.TryGetProperty("ok", out JsonElement ok) && ok.ValueKind == JsonValueKind.True
                && root.TryGetProperty("activation", out JsonElement act) && act.ValueKind == JsonValueKind.Object)
            {
                // The raw token text is stored unchanged, so the cached payload and signature stay
                // exactly as signed.
                string tokenJson = act.GetRawText();
                // The token is verified before saving, so a reply that fails the check never
                // reaches the cache and reports "server".
                if (!CheckToken(tokenJson, serverKey, info.LicenseId)) return "server";
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(ActivationPath)!);
                    // Written as UTF-8 without a BOM.
                    File.WriteAllText(ActivationPath, tokenJson, new UTF8Encoding(false));
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return "save"; }
                return "ok";
            }
            return ErrorCode(root);
        }
    }

    /// <summary>True when the cached revocation
    /// report says this license was revoked. The offline answer: a once
    /// revoked license stays blocked even fully offline. No file → false.</summary>
    public static bool IsRevoked(string? licenseId)
    {
        if (string.IsNullOrEmpty(licenseId)) return false;
        try
        {
            if (!File.Exists(RevokedPath)) return false;
            using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(RevokedPath));
            // Only the license whose ID is cached is blocked; a different license on the same
            // machine is not.
            return doc.RootElement.TryGetProperty("licenseId", out JsonElement id)
                   && id.ValueKind == JsonValueKind.String && id.GetString() == licenseId;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException) { return false; }
    }

    /// <summary>Revocation check against the server
    /// (<c>status.php</c>: licenseId + machine fingerprint). Result code:
    /// ok | revoked | unknown | skipped (no server key, no activation or no
    /// license) | offline | server. A "revoked" answer is cached, "ok" and
    /// "unknown" clear the cache; a transport error changes nothing.</summary>
    public static async Task<string> CheckStatusAsync(string appVersion)
    {
        if (LicenseKeys.ServerPublicKey is null) return "skipped";
        string? licenseText = ReadLicense();
        if (licenseText is null) return "skipped";
        var info = LicenseService.Verify(licenseText);
        // The server is only asked once a valid local activation exists.
        if (info.State != "licensed" || info.LicenseId is null || !IsActivated(info.LicenseId))
            return "skipped";

        (int statusCode, JsonDocument? doc) = await PostAsync("status.php",
            new { licenseId = info.LicenseId, machine = MachineId, appVersion });
        if (doc is null) return statusCode == 0 ? "offline" : "server";
        using (doc)
        {
            JsonElement root = doc.RootElement;
            string? status = root.TryGetProperty("status", out JsonElement s) && s.ValueKind == JsonValueKind.String
                ? s.GetString() : null;
            // Any other reply is treated as a server fault and leaves the revocation cache
            // untouched.
            if (status != "ok" && status != "revoked" && status != "unknown") return "server";
            try
            {
                if (status == "revoked")
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(RevokedPath)!);
                    // checkedUtc uses the round-trip "o" format.
                    File.WriteAllText(RevokedPath,
                        JsonSerializer.Serialize(new { licenseId = info.LicenseId, checkedUtc = DateTime.UtcNow.ToString("o") }),
                        new UTF8Encoding(false));
                }
                else if (File.Exists(RevokedPath)) File.Delete(RevokedPath);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { /* the cache is best-effort */ }
            return status;
        }
    }

    /// <summary>Releases this machine's activation on the server and deletes
    /// the local activation file. Result code: ok | busy | limit | revoked |
    /// expired | invalid | no-license | offline | server | save.</summary>
    public static async Task<string> DeactivateAsync()
    {
        string? licenseText = ReadLicense();
        if (licenseText is null) return "no-license";
        (int statusCode, JsonDocument? doc) = await PostAsync("deactivate.php",
            new { key = licenseText, machine = MachineId });
        if (doc is null) return statusCode == 0 ? "offline" : "server";
        using (doc)
        {
            JsonElement root = doc.RootElement;
            string code = root.TryGetProperty("ok", out JsonElement ok) && ok.ValueKind == JsonValueKind.True
                ? "ok" : ErrorCode(root);
            // "not-found" means the server holds no activation for this machine, so the local file
            // is removed as on success.
            if (code == "ok" || code == "not-found")
            {
                try { if (File.Exists(ActivationPath)) File.Delete(ActivationPath); }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return "save"; }
                return "ok";
            }
            return code;
        }
    }

    /// <summary>Referral dashboard (server <c>referral.php</c>, mode "mine"):
    /// own invitation code plus the current referral counts. Result code:
    /// ok (+ code and counts) | skipped | not-activated | revoked | edition |
    /// busy | offline | server.</summary>
    public static async Task<(string Result, string? Code, int Credited, int Pending, int Renewals, int Bars, string? LicenseId)> GetReferralAsync()
    {
        if (LicenseKeys.ServerPublicKey is null) return ("skipped", null, 0, 0, 0, 0, null);
        string? licenseText = ReadLicense();
        if (licenseText is null) return ("skipped", null, 0, 0, 0, 0, null);
        var info = LicenseService.Verify(licenseText);
        if (info.State != "licensed" || info.LicenseId is null || !IsActivated(info.LicenseId))
            return ("skipped", null, 0, 0, 0, 0, null);

        (int statusCode, JsonDocument? doc) = await PostAsync("referral.php",
            new { mode = "mine", key = licenseText, machine = MachineId });
        // The license ID is returned even on failure, so callers can still show it.
        if (doc is null) return (statusCode == 0 ? "offline" : "server", null, 0, 0, 0, 0, info.LicenseId);
        using (doc)
        {
            JsonElement root = doc.RootElement;
            if (root.TryGetProperty("ok", out JsonElement ok) && ok.ValueKind == JsonValueKind.True
                && root.TryGetProperty("code", out JsonElement codeEl) && codeEl.ValueKind == JsonValueKind.String)
            {
                string code = codeEl.GetString() ?? "";
                // The code's shape is checked before display; anything else is reported as a
                // server fault.
                if (!System.Text.RegularExpressions.Regex.IsMatch(code, @"^EFES-[A-Z2-9]{4}-[A-Z2-9]{4}$"))
                    return ("server", null, 0, 0, 0, 0, info.LicenseId);
                // Renewals is capped at 100 on top of the 0..100000 clamp in Int.
                return ("ok", code, Int(root, "confirmed"), Int(root, "pending"),
                    Math.Min(100, Int(root, "nextRenewal")), Int(root, "percent"), info.LicenseId);
            }
            string? err = root.TryGetProperty("error", out JsonElement e) && e.ValueKind == JsonValueKind.String
                ? e.GetString() : null;
            // Only these known errors pass through; any other error string becomes "server".
            bool soft = err == "not-activated" || err == "revoked" || err == "edition" || err == "busy";
            return (soft ? err! : "server", null, 0, 0, 0, 0, info.LicenseId);
        }
    }

    /// <summary>Maps a server error response onto error codes the activation
    /// dialog knows.</summary>
    private static string ErrorCode(JsonElement root)
    {
        string? error = root.TryGetProperty("error", out JsonElement e) && e.ValueKind == JsonValueKind.String
            ? e.GetString() : null;
        return error switch
        {
            "limit" or "revoked" or "expired" or "invalid" or "busy" or "not-found" => error,
            "product" => "invalid",
            _ => "server",
        };
    }

    internal static string? ReadLicense()
    {
        try
        {
            // A missing or unreadable license file yields null, which callers report as
            // "no-license" or "skipped".
            return File.Exists(LicenseService.LicensePath) ? File.ReadAllText(LicenseService.LicensePath) : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return null; }
    }

    /// <summary>POST one request to the activation server. Returns the HTTP
    /// status plus the response document; status 0 with a null document means
    /// no network connection or timeout.</summary>
    private static async Task<(int Status, JsonDocument? Document)> PostAsync(string file, object body)
    {
        try
        {
            using var content = new StringContent(
                JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
            using HttpResponseMessage response = await Client.PostAsync(ServerBase + file, content);
            // The body is read whatever the status code, so JSON error replies still reach
            // ErrorCode.
            string text = await response.Content.ReadAsStringAsync();
            // An unparsable body keeps its HTTP status, which is never 0, so callers report
            // "server" rather than "offline".
            try { return ((int)response.StatusCode, JsonDocument.Parse(text)); }
            catch (JsonException) { return ((int)response.StatusCode, null); }
        }
        catch (Exception ex) when (ex is HttpRequestException or OperationCanceledException)
        {
            return (0, null);   // no connection / timeout
        }
    }

    internal static string? Str(JsonElement element, string name) =>
        element.ValueKind == JsonValueKind.Object
        && element.TryGetProperty(name, out JsonElement value) && value.ValueKind == JsonValueKind.String
            ? value.GetString() : null;

    /// <summary>Clamped integer field of the referral dashboard JSON (server
    /// <c>referral.php</c>: confirmed/pending, nextRenewal, percent);
    /// anything else or missing yields 0.</summary>
    private static int Int(JsonElement element, string name) =>
        element.ValueKind == JsonValueKind.Object
        && element.TryGetProperty(name, out JsonElement value) && value.ValueKind == JsonValueKind.Number
        && value.TryGetInt32(out int n) ? Math.Clamp(n, 0, 100_000) : 0;
}
