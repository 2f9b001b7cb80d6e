/*
 * Calls the facade routine directly on chosen sample walls, without running the command. It checks
 * the chains it adds, the one dialog it shows and the wall set it remembers. The three preferences
 * are static, and each call sets them first, so a test's outcome rests on the flags it passes
 * rather than on earlier tests.
 */
using AutoDimension.App;
using AutoDimension.Core;
using Autodesk.Revit.DB;
using Xunit;

namespace AutoDimension.Tests;

/// <summary>Dimension facade: the work after the pick, behind the gate, with the saved preferences.</summary>
public class FacadeTests
{
    private static (BatchDimensionResult result, List<Dimension> dims, List<string> dialogs, RevitStandIn.ModelFile m) Facade(
        bool intersections, bool openings, params string[] keys)
    {
        (BrabevoPreferencias.Intersecoes, BrabevoPreferencias.Aberturas, BrabevoPreferencias.Eixos) = (intersections, openings, false);
        var m = Host.Sample();
        // Shown is static and keeps every dialog of the run, so only entries after this count
        // belong to this call.
        int shown = Autodesk.Revit.UI.TaskDialog.Shown.Count;
        var r = FacadeWallsCommand.CotarFachada(m.Document, m.Document.ActiveView, PlanTests.Walls(m, keys));
        return (r, PlanTests.NewDimensions(m), Autodesk.Revit.UI.TaskDialog.Shown.Skip(shown).ToList(), m);
    }

    [Fact]
    public void ExteriorWallsBecomeOneChainPerFacadeMarkingTheInteriorCrossing()
    {
        var (r, dims, dialogs, m) = Facade(true, false, "W1", "W2", "W3", "W4", "W5");

        Assert.Equal(4, r.Runs);
        Assert.Empty(r.Failures);
        var chains = dims.Where(d => d.NumberOfSegments > 0).ToList();
        Assert.Equal(4, chains.Count);
        // The bottom facade marks the interior wall's two faces (120 mm apart) between its corners.
        Assert.Contains(chains, d => PlanTests.Mm(d).SequenceEqual(new[] { 100.0, 100, 5840, 120, 3840, 100, 100 })
                                     && d.References.Cast<Reference>().Any(x => x.ElementId == m["W5"].Id));
        // No dimension is placed on the interior wall itself.
        Assert.DoesNotContain(dims, d => Math.Abs(((Line)d.Curve).Direction.X) < 1e-9 && ((Line)d.Curve).Origin.X > 0 && ((Line)d.Curve).Origin.X < 10000 / 304.8);
        Assert.Contains(Strings.Get("msg.facade.done", r.Created, 4, 1), dialogs.Single());
        // The remembered set keeps all five walls given, the interior one included.
        Assert.Equal(5, FacadeWallsCommand.UltimoConjunto.Count);
    }

    [Fact]
    public void OpeningsPreferenceGivesTheDoorItsOwnTier()
    {
        var without = Facade(true, false, "W1", "W2", "W3", "W4", "W5").dims;
        var (_, dims, _, m) = Facade(true, true, "W1", "W2", "W3", "W4", "W5");

        Assert.DoesNotContain(without, d => d.References.Cast<Reference>().Any(x => x.ElementId.Value == m["D1"].Id.Value));
        var door = dims.Single(d => d.References.Cast<Reference>().All(x => x.ElementId == m["D1"].Id));
        Assert.Equal(new[] { 900.0 }, PlanTests.Mm(door));
    }

    [Fact]
    public void SetWithoutExteriorWallSaysSoAndDimensionsNothing()
    {
        var (r, dims, dialogs, _) = Facade(true, true, "W5");

        // With no exterior wall the routine returns null rather than an empty result.
        Assert.Null(r);
        Assert.Empty(dims);
        Assert.Contains(Strings.Get("msg.facade.noExterior"), dialogs.Single());
    }
}
