using AutoDimension.Core;
using Xunit;

namespace AutoDimension.Tests;

/// <summary>The installation check: another copy of another version for the same Revit year.</summary>
[Collection("AppData")]
public class InstallCheckTests
{
    [Fact]
    public void AnotherVersionInTheAddinsFolderIsReported()
    {
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Autodesk", "Revit", "Addins", "2025", "antiga");
        Assert.Null(DiagnosticoDeInstalacao.Verificar());
        Directory.CreateDirectory(folder);
        // Any assembly whose file version is not this one's stands for the old copy.
        File.Copy(typeof(Assert).Assembly.Location, Path.Combine(folder, "AutoDimension.dll"), true);
        try
        {
            var warning = DiagnosticoDeInstalacao.Verificar();
            Assert.Contains(typeof(Assert).Assembly.GetName().Version!.ToString(2), warning);
            Assert.Contains(folder, warning);
        }
        finally { Directory.Delete(Path.Combine(folder, ".."), true); }
    }
}
