/*
 * Tests PackedWebApp. It builds a real WebApp.zip beside the test binary, reads its entries back,
 * and checks that the content types follow the file extension.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using Xunit;

namespace AirlineManager.Desktop.Tests;

public sealed class PackedWebAppTests
{
    [Fact]
    public void PackNextToTheExecutableServesItsEntries()
    {
        string zipPath = Path.Combine(AppContext.BaseDirectory, "WebApp.zip");
        // TryLoad should give null before the zip exists; the finally below deletes the zip so
        // this holds on every run.
        Assert.Null(PackedWebApp.TryLoad());
        using (ZipArchive archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
        {
            using (var writer = new StreamWriter(archive.CreateEntry("index.html").Open()))
                writer.Write("<h1>Efesair</h1>");
            // A folder entry ends in a slash and should be skipped, leaving only the two files.
            archive.CreateEntry("js/");
            using (var writer = new StreamWriter(archive.CreateEntry("js/app.js").Open()))
                writer.Write("start();");
        }
        try
        {
            PackedWebApp pack = PackedWebApp.TryLoad()!;

            // StreamWriter writes UTF-8 without a byte order mark, so the bytes decode to exactly
            // the text written.
            Assert.Equal("<h1>Efesair</h1>", Encoding.UTF8.GetString(pack.Read("index.html")!));
            Assert.Equal("start();", Encoding.UTF8.GetString(pack.Read("js/app.js")!));
            Assert.Null(pack.Read("js/missing.js"));
        }
        finally
        {
            File.Delete(zipPath);
        }
    }

    /// <summary>
    /// LOGO.PNG shows that the extension is lower-cased before matching, and .bin falls through to
    /// application/octet-stream.
    /// </summary>
    [Theory]
    [InlineData("index.html", "text/html; charset=utf-8")]
    [InlineData("js/app.js", "text/javascript; charset=utf-8")]
    [InlineData("img/LOGO.PNG", "image/png")]
    [InlineData("photo.jpeg", "image/jpeg")]
    [InlineData("data.bin", "application/octet-stream")]
    public void ContentTypeFollowsTheExtension(string relative, string expected)
        => Assert.Equal(expected, PackedWebApp.ContentType(relative));
}
