/*
 * Runs the inspect command through the test host on one sample model, twice. First it picks the
 * hand-placed dimension, whose single report must name both referenced walls with their type, id
 * and stable reference, plus their category. Then it picks a wall, which must fail with the
 * not-a-dimension message.
 */
using AutoDimension.App;
using AutoDimension.Core;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace AutoDimension.Tests;

/// <summary>Inspect dimension, picked as the user picks it.</summary>
public class InspectTests
{
    [Fact]
    public void PickedDimensionIsReportedWithEachReferenceAndAWallIsRefused()
    {
        var m = Host.Sample();
        var (result, dialogs) = Host.Run(new InspectDimensionCommand(), m, picks: new[] { "DIM-hand" });

        Assert.Equal(Result.Succeeded, result);
        var report = dialogs.Single();
        foreach (var wall in new[] { "W4", "W2" })
        {
            Assert.Contains(Strings.Get("inspect.element", "Externa 200", m[wall].Id), report);
            var stable = ((Dimension)m["DIM-hand"]).References.Cast<Reference>().Single(r => r.ElementId == m[wall].Id).ConvertToStableRepresentation(m.Document);
            Assert.Contains(Strings.Get("inspect.stableRep", stable), report);
        }
        Assert.Contains(Strings.Get("inspect.category", "Walls"), report);

        var (refused, shown) = Host.Run(new InspectDimensionCommand(), m, picks: new[] { "W1" });
        Assert.Equal(Result.Failed, refused);
        Assert.Contains(Strings.Get("error.notADimension"), shown.Single());
    }
}
