using System.Runtime.CompilerServices;

namespace AutoDimension.Tests;

internal static class TestSetup
{
    /// <summary>The add-in's data folder (ApplicationData) points at a temporary folder, never the real one.</summary>
    public static readonly string DataRoot = Path.Combine(Path.GetTempPath(), "autodim-tests-" + Environment.ProcessId);

    [ModuleInitializer]
    internal static void Init()
    {
        Directory.CreateDirectory(DataRoot);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", DataRoot);
        Environment.SetEnvironmentVariable("APPDATA", DataRoot);
    }

    public static string AppDataDir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Brabevo", "AutoDimension");
}
