/*
 * Checks that BrabevoPreferencias.Salvar writes its three static flags to preferences.txt and that
 * Carregar reads them back, giving (true, false, false) when the file is missing.
 */
using AutoDimension.Core;
using Xunit;

namespace AutoDimension.Tests;

/// <summary>The preferences of the facade and line buttons, saved beside language.txt.</summary>
public class PreferencesTests
{
    private static readonly string File_ = Path.Combine(TestSetup.AppDataDir, "preferences.txt");

    [Fact]
    public void SavedFlagsAreReadBackByAFreshLoadAndNoFileGivesTheDefaults()
    {
        if (File.Exists(File_)) File.Delete(File_);
        BrabevoPreferencias.Carregar();
        Assert.Equal((true, false, false), (BrabevoPreferencias.Intersecoes, BrabevoPreferencias.Aberturas, BrabevoPreferencias.Eixos));

        (BrabevoPreferencias.Intersecoes, BrabevoPreferencias.Aberturas, BrabevoPreferencias.Eixos) = (false, true, true);
        BrabevoPreferencias.Salvar();
        (BrabevoPreferencias.Intersecoes, BrabevoPreferencias.Aberturas, BrabevoPreferencias.Eixos) = (true, false, false);
        BrabevoPreferencias.Carregar();

        Assert.Equal((false, true, true), (BrabevoPreferencias.Intersecoes, BrabevoPreferencias.Aberturas, BrabevoPreferencias.Eixos));
        File.Delete(File_);
    }
}
