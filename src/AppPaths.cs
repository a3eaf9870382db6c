using System.IO;

namespace AirlineManager.Desktop;

/// <summary>
/// Where the program keeps its data. Every value is read at each access, not cached, so the
/// folders always follow the current LocalApplicationData folder.
/// </summary>
public static class AppPaths
{
    /// <summary>
    /// True when the program was started with the switch <c>--testprofil</c>. The test profile
    /// keeps its own saves, licence and browser profile.
    /// </summary>
    public static bool IsTestProfile => Environment.GetCommandLineArgs().Contains("--testprofil");

    /// <summary>"Efesair" under LocalApplicationData, or "Efesair-Testprofil" beside it.</summary>
    public static string DataDirectory => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        IsTestProfile ? "Efesair-Testprofil" : "Efesair");

    public static string DatabasePath => Path.Combine(DataDirectory, "Efesair.db");

    public static string WebViewDataDirectory => Path.Combine(DataDirectory, "WebView2");
}
