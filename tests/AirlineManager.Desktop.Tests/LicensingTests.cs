/*
 * Tests licence checking and activation against the empty keys in LicenseKeys. Test key pairs are
 * made with BouncyCastle's Ed25519, and the tests write into the temporary data folder set up by
 * TestData.
 */
using System.Buffers.Text;
using System.IO;
using System.Text;
using AirlineManager.Desktop.Licensing;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;
using Xunit;

namespace AirlineManager.Desktop.Tests;

public sealed class LicensingTests
{
    /// <summary>
    /// Signs with a test private key, so that VerifySignature can be checked on a pair whose public
    /// key is known.
    /// </summary>
    private static byte[] Sign(Ed25519PrivateKeyParameters key, byte[] payload)
    {
        var signer = new Ed25519Signer();
        signer.Init(true, key);
        signer.BlockUpdate(payload, 0, payload.Length);
        return signer.GenerateSignature();
    }

    /// <summary>
    /// The data folder starts empty and no test leaves a licence file behind, so GetStatus finds no
    /// file.
    /// </summary>
    [Fact]
    public void WithoutLicenceFileTheStatusIsUnlicensed()
        => Assert.Equal("unlicensed", LicenseService.GetStatus().State);

    [Fact]
    public void ForgedOrMalformedLicenceIsInvalidAndNotWritten()
    {
        var forgerKey = new Ed25519PrivateKeyParameters(new SecureRandom());
        byte[] payload = Encoding.UTF8.GetBytes(
            """{"product":"Zalrifen","type":"license","licenseId":"L-1","name":"A","expires":"2099-01-01"}""");
        string forged = $$"""{"payload":"{{Base64Url.EncodeToString(payload)}}","signature":"{{Base64Url.EncodeToString(Sign(forgerKey, payload))}}"}""";

        // Each content should fail: Verify answers invalid when no licence key is configured, on a
        // JSON or FormatException, or on a failed signature check. Install writes only a licensed
        // result.
        foreach (string? content in new[] { forged, "kein JSON", null })
            Assert.Equal("invalid", LicenseService.Install(content).State);
        Assert.False(File.Exists(LicenseService.LicensePath));
        Assert.Equal("unlicensed", LicenseService.GetStatus().State);
    }

    [Fact]
    public void SignatureChecksWithATestKeyPair()
    {
        var key = new Ed25519PrivateKeyParameters(new SecureRandom());
        byte[] publicKey = key.GeneratePublicKey().GetEncoded();
        byte[] payload = Encoding.UTF8.GetBytes("""{"licenseId":"L-1"}""");
        byte[] signature = Sign(key, payload);

        Assert.True(LicenseService.VerifySignature(publicKey, payload, signature));
        // Flipping one bit of the payload leaves the signature unmatched.
        payload[2] ^= 1;
        Assert.False(LicenseService.VerifySignature(publicKey, payload, signature));
        // A 63-byte signature is refused by the length check before any Ed25519 work.
        Assert.False(LicenseService.VerifySignature(publicKey, payload, signature[..63]));
    }

    [Fact]
    public void Base64UrlTakesOptionalPaddingAndRefusesMalformedText()
    {
        // "-_8" are the values 62, 63 and 60, which make the bits 111110 111111 111100; the first
        // 16 bits are 0xFB and 0xFF, and the trailing bits are dropped.
        Assert.Equal(new byte[] { 0xFB, 0xFF }, LicenseService.FromBase64Url("-_8"));
        Assert.Equal(new byte[] { 0xFB, 0xFF }, LicenseService.FromBase64Url("-_8="));
        // One character carries only six bits, which is too few for a byte.
        Assert.Throws<FormatException>(() => LicenseService.FromBase64Url("a"));
    }

    [Fact]
    public async Task ActivationWithoutServerKeyOrLicenceNeverCallsTheServer()
    {
        // These expected answers hold only while no server key is built in and no licence is
        // installed.
        Assert.False(LicenseKeys.HasServerKey);
        Assert.Equal("no-server-key", await ActivationService.ActivateAsync("1.0.0"));
        Assert.Equal("skipped", await ActivationService.CheckStatusAsync("1.0.0"));
        Assert.Equal("skipped", (await ActivationService.GetReferralAsync()).Result);
        Assert.Equal("no-license", await ActivationService.DeactivateAsync());
    }

    [Fact]
    public void IsRevokedReadsTheCachedReport()
    {
        string path = Path.Combine(AppPaths.DataDirectory, "license", "revoked.json");
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, """{"licenseId":"L-7","checkedUtc":"2026-01-01T00:00:00Z"}""");
        try
        {
            Assert.True(ActivationService.IsRevoked("L-7"));
            Assert.False(ActivationService.IsRevoked("L-8"));
        }
        finally
        {
            // The report is removed in finally, so later tests and the last assert see no
            // revocation.
            File.Delete(path);
        }
        Assert.False(ActivationService.IsRevoked("L-7"));
    }
}
