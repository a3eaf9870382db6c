using System.Buffers.Text;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;

namespace AirlineManager.Desktop.Licensing;

/// <summary>The licence file: a signed payload in the shape of the activation token,
/// {"payload": base64url of JSON, "signature": base64url}, signed with the licence key.</summary>
public static class LicenseService
{
    public static string LicensePath =>
        Path.Combine(AppPaths.DataDirectory, "license", "license.json");

    /// <summary>Base64url with optional padding; malformed text throws FormatException.</summary>
    public static byte[] FromBase64Url(string text) => Base64Url.DecodeFromChars(text);

    /// <summary>Ed25519 check; false for a key or signature of the wrong length.</summary>
    public static bool VerifySignature(byte[] publicKey, byte[] payload, byte[] signature)
    {
        if (publicKey.Length != Ed25519PublicKeyParameters.KeySize
            || signature.Length != Ed25519PrivateKeyParameters.SignatureSize) return false;
        var verifier = new Ed25519Signer();
        verifier.Init(false, new Ed25519PublicKeyParameters(publicKey, 0));
        verifier.BlockUpdate(payload, 0, payload.Length);
        return verifier.VerifySignature(signature);
    }

    /// <summary>Checks a licence text. State licensed | expired | invalid.</summary>
    public static LicenseInfo Verify(string? licenseText)
    {
        byte[]? licenseKey = LicenseKeys.LicensePublicKey;
        if (licenseKey is null) return Invalid("Diese Version kann keine Lizenz prüfen.");
        try
        {
            using JsonDocument doc = JsonDocument.Parse(licenseText ?? "");
            JsonElement root = doc.RootElement;
            string? payloadText = ActivationService.Str(root, "payload");
            string? signatureText = ActivationService.Str(root, "signature");
            if (payloadText is null || signatureText is null) return Invalid("Die Lizenzdatei ist ungültig.");
            byte[] payload = FromBase64Url(payloadText);
            if (!VerifySignature(licenseKey, payload, FromBase64Url(signatureText)))
                return Invalid("Die Signatur der Lizenz ist ungültig.");
            using JsonDocument license = JsonDocument.Parse(payload);
            JsonElement l = license.RootElement;
            string? licenseId = ActivationService.Str(l, "licenseId");
            if (ActivationService.Str(l, "product") != "Zalrifen" || ActivationService.Str(l, "type") != "license"
                || string.IsNullOrEmpty(licenseId))
                return Invalid("Die Lizenz gilt nicht für Zalrifen.");
            string? expires = ActivationService.Str(l, "expires");
            bool expired = false;
            if (expires is not null)
            {
                if (!DateOnly.TryParseExact(expires, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateOnly until))
                    return Invalid("Die Lizenzdatei ist ungültig.");
                expired = DateOnly.FromDateTime(DateTime.Today) > until;
            }
            return new LicenseInfo(expired ? "expired" : "licensed",
                ActivationService.Str(l, "name"), ActivationService.Str(l, "email"), ActivationService.Str(l, "edition"),
                expires, licenseId, expired ? $"Die Lizenz ist am {expires} abgelaufen." : null);
        }
        catch (JsonException) { return Invalid("Die Lizenzdatei ist ungültig."); }
        catch (FormatException) { return Invalid("Die Lizenzdatei ist ungültig."); }
    }

    /// <summary>unlicensed without a licence file; else Verify of its text, and revoked where the
    /// cached revocation report names its licence.</summary>
    public static LicenseInfo GetStatus()
    {
        string? licenseText = ActivationService.ReadLicense();
        if (licenseText is null) return new LicenseInfo("unlicensed");
        LicenseInfo info = Verify(licenseText);
        return ActivationService.IsRevoked(info.LicenseId)
            ? info with { State = "revoked", Message = "Die Lizenz wurde gesperrt." }
            : info;
    }

    /// <summary>Only a licensed result is written; otherwise the failed result is returned and an
    /// installed licence stays as it was.</summary>
    public static LicenseInfo Install(string? content)
    {
        LicenseInfo info = Verify(content);
        if (info.State != "licensed") return info;
        Directory.CreateDirectory(Path.GetDirectoryName(LicensePath)!);
        File.WriteAllText(LicensePath, content, new UTF8Encoding(false));
        return GetStatus();
    }

    private static LicenseInfo Invalid(string message) => new("invalid", Message: message);
}
