using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The tests share one database file and one licence folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AirlineManager.Desktop.Tests;

internal static class TestData
{
    /// <summary>Points LocalApplicationData (XDG_DATA_HOME on Linux) at a fresh temp folder before
    /// anything reads AppPaths, so no test writes into a real user's data folder.</summary>
    [ModuleInitializer]
    internal static void UseTempDataFolder()
    {
        string root = Directory.CreateTempSubdirectory("efesair-tests-").FullName;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", root);
        AppDomain.CurrentDomain.ProcessExit += (_, _) =>
        {
            try { Directory.Delete(root, recursive: true); } catch (IOException) { }
        };
    }

    internal static string Game(int day, string airline = "Testair") =>
        $$$"""{"game":{"currentDay":{{{day}}},"clockRunning":true},"airlineProfile":{"name":"{{{airline}}}"},"integrity":{"checksum":"x"}}""";
}
