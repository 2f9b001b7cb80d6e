/*
 * Exercises how Strings chooses a language and looks up text, resetting its static state around
 * each test. Reset clears the private _initialized flag by reflection and deletes language.txt, so
 * each test starts as if no language had been chosen. The class sits in the AppData collection
 * because it touches the same data folder as other tests.
 */
using System.Reflection;
using AutoDimension.Core;
using Autodesk.Revit.ApplicationServices;
using Xunit;

namespace AutoDimension.Tests;

/// <summary>The language choice: saved choice, Revit's language, the system's, and SetCurrent.</summary>
[Collection("AppData")]
public class StringsTests
{
    private static void Reset()
    {
        typeof(Strings).GetField("_initialized", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, false);
        var file = Path.Combine(TestSetup.AppDataDir, "language.txt");
        if (File.Exists(file)) File.Delete(file);
    }

    [Fact]
    public void SavedChoiceWinsOverRevitLanguage()
    {
        Reset();
        Strings.SetCurrent(AppLanguage.English);
        Assert.Equal("en", File.ReadAllText(Path.Combine(TestSetup.AppDataDir, "language.txt")));
        // Clearing only the flag keeps language.txt, so the next initialization has to find the
        // saved choice.
        typeof(Strings).GetField("_initialized", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, false);

        Strings.InitializeDefaultIfUnset(LanguageType.Brazilian_Portuguese);

        Assert.Equal(AppLanguage.English, Strings.Current);
        Reset();
    }

    [Fact]
    public void KnownRevitLanguageFixesChoiceUnknownDecidesAgainLater()
    {
        Reset();
        // Unknown leaves the choice open, so the next call still decides it.
        Strings.InitializeDefaultIfUnset(LanguageType.Unknown);
        Strings.InitializeDefaultIfUnset(LanguageType.Brazilian_Portuguese);
        Assert.Equal(AppLanguage.Portuguese, Strings.Current);

        // Once a known language has fixed the choice, later calls change nothing.
        Strings.InitializeDefaultIfUnset(LanguageType.German);
        Assert.Equal(AppLanguage.Portuguese, Strings.Current);
        Reset();
    }

    [Fact]
    public void SetCurrentRaisesIdiomaMudouWithNewLanguageAndGetTranslates()
    {
        Reset();
        AppLanguage seen = AppLanguage.Portuguese;
        // The handler reads Current at the moment it is raised, so seeing English shows the event
        // fires after the switch.
        Action handler = () => seen = Strings.Current;
        Strings.IdiomaMudou += handler;
        try
        {
            Strings.SetCurrent(AppLanguage.English);
            Assert.Equal(AppLanguage.English, seen);
            string en = Strings.Get("error.notADimension");
            Strings.SetCurrent(AppLanguage.Portuguese);
            Assert.NotEqual(en, Strings.Get("error.notADimension"));
            // A missing key comes back unchanged.
            Assert.Equal("no.such.key", Strings.Get("no.such.key"));
        }
        finally { Strings.IdiomaMudou -= handler; Reset(); }
    }
}
