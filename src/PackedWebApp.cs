using System.IO;
using System.IO.Compression;

namespace AirlineManager.Desktop;

/// <summary>
/// The web app packed as the zip archive WebApp.zip next to the executable. All entries are read
/// into memory once, so requests never touch the archive again.
/// </summary>
public sealed class PackedWebApp
{
    private readonly Dictionary<string, byte[]> _entries;

    private PackedWebApp(Dictionary<string, byte[]> entries)
    {
        _entries = entries;
    }

    /// <summary>Null when there is no WebApp.zip; the caller then maps the WebApp folder.</summary>
    public static PackedWebApp? TryLoad()
    {
        string path = Path.Combine(AppContext.BaseDirectory, "WebApp.zip");
        if (!File.Exists(path)) return null;
        // Entry names are compared like paths in the mapped folder on Windows, without case.
        var entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        using ZipArchive archive = ZipFile.OpenRead(path);
        foreach (ZipArchiveEntry entry in archive.Entries)
        {
            // Folder entries end in a slash and hold no file.
            if (entry.FullName.EndsWith('/')) continue;
            using Stream input = entry.Open();
            using var buffer = new MemoryStream();
            input.CopyTo(buffer);
            entries[entry.FullName.Replace('\\', '/')] = buffer.ToArray();
        }
        return new PackedWebApp(entries);
    }

    /// <summary>The bytes of an entry such as "js/app.js", or null when the pack has none.</summary>
    public byte[]? Read(string relative)
        => _entries.TryGetValue(relative, out byte[]? bytes) ? bytes : null;

    /// <summary>The Content-Type value by extension; text types carry charset=utf-8.</summary>
    public static string ContentType(string relative)
        => Path.GetExtension(relative).ToLowerInvariant() switch
        {
            ".html" => "text/html; charset=utf-8",
            ".js" => "text/javascript; charset=utf-8",
            ".css" => "text/css; charset=utf-8",
            ".json" => "application/json; charset=utf-8",
            ".svg" => "image/svg+xml; charset=utf-8",
            ".png" => "image/png",
            ".jpg" or ".jpeg" => "image/jpeg",
            ".webp" => "image/webp",
            ".ico" => "image/x-icon",
            ".woff2" => "font/woff2",
            ".pdf" => "application/pdf",
            _ => "application/octet-stream",
        };
}
