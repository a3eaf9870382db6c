namespace AirlineManager.Desktop.Licensing;

/// <summary>The publisher's hard-wired Ed25519 public keys (32 bytes each). This build holds no
/// key: both stay empty, so no licence verifies and activation answers "no-server-key".</summary>
public static class LicenseKeys
{
    private static readonly byte[] ServerKey = [];
    private static readonly byte[] LicenseKey = [];

    /// <summary>The activation server's key; null where none is configured.</summary>
    public static byte[]? ServerPublicKey => ServerKey.Length == 32 ? ServerKey : null;

    public static bool HasServerKey => ServerPublicKey is not null;

    /// <summary>The key that signs licence files; null where none is configured.</summary>
    public static byte[]? LicensePublicKey => LicenseKey.Length == 32 ? LicenseKey : null;
}
