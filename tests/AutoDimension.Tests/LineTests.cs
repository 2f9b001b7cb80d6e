/*
 * Calls the two steps of the draw-dimension command directly on the sample model. Arming must
 * highlight the interior walls and post the detail line tool. Concluding turns each detail-line
 * stroke into a chain across the wall faces it crosses and erases the strokes. The static openings
 * and grids preferences are set by the tests whose results depend on them.
 */
using AutoDimension.App;
using AutoDimension.Core;
using Autodesk.Revit.DB;
using Xunit;

namespace AutoDimension.Tests;

/// <summary>Draw dimension: the second click's work, strokes to chains, behind the gate.</summary>
public class LineTests
{
    /// <summary>
    /// Coordinates are given in millimetres and divided by 304.8 into the model's feet. The line
    /// belongs to the active view, as a stroke drawn in it would.
    /// </summary>
    private static DetailLine Stroke(RevitStandIn.ModelFile m, double x0, double y0, double x1, double y1) =>
        m.Document.Add(new DetailLine(Line.CreateBound(new XYZ(x0 / 304.8, y0 / 304.8, 0), new XYZ(x1 / 304.8, y1 / 304.8, 0)))
            { OwnerViewId = m.Document.ActiveView.Id });

    [Fact]
    public void EachStrokeBecomesAChainOfTheFacesItCrossesAndTheStrokesAreErased()
    {
        (BrabevoPreferencias.Aberturas, BrabevoPreferencias.Eixos) = (false, false);
        var m = Host.Sample();
        var across = Stroke(m, -1000, 3000, 11000, 3000);   // W1, W5, W3
        var up = Stroke(m, 3000, -1000, 3000, 7000);         // W4, W2
        // This stroke crosses no wall, yet it must still be erased with the others.
        var nowhere = Stroke(m, 20000, 0, 25000, 0);

        int created = LineDimensionCommand.Concluir(m.Document, m.Document.ActiveView,
            PlanTests.Walls(m, "W1", "W2", "W3", "W4", "W5"), new[] { across, up, nowhere });

        // Only two chains are expected, since the stroke that crosses nothing adds none.
        Assert.Equal(2, created);
        var chains = PlanTests.NewDimensions(m);
        // The horizontal stroke's chain totals 200 + 3840 + 120 + 5840 + 200 = 10200 mm, and the
        // vertical one's 200 + 5800 + 200 = 6200 mm.
        Assert.Contains(chains, d => PlanTests.Mm(d).SequenceEqual(new[] { 200.0, 3840, 120, 5840, 200 }));
        Assert.Contains(chains, d => PlanTests.Mm(d).SequenceEqual(new[] { 200.0, 5800, 200 }));
        Assert.All(chains, d => Assert.True(DimensionOwnership.IsOurs(d)));
        Assert.All(new[] { across, up, nowhere }, l => Assert.False(l.IsValidObject));
        Assert.Contains(Strings.Get("msg.line.done", 2, 3, 5), Autodesk.Revit.UI.TaskDialog.Shown.Last());
    }

    [Fact]
    public void PreferencesAddTheGridsCrossedAndTheOpeningsOfTheWallAlongTheStroke()
    {
        (BrabevoPreferencias.Aberturas, BrabevoPreferencias.Eixos) = (true, true);
        var m = Host.Sample();
        var along = Stroke(m, -1000, 0, 11000, 0);   // along W4: W1, the door, W5 (and the grid on it), W3

        LineDimensionCommand.Concluir(m.Document, m.Document.ActiveView, PlanTests.Walls(m, "W1", "W2", "W3", "W4", "W5"), new[] { along });

        var chain = PlanTests.NewDimensions(m).Single();
        // Compared with the horizontal chain of the first test, the door splits 3840 into 1450 +
        // 900 + 1490, and the grid splits W5's 120 into 60 + 60. The total stays 10200 mm.
        Assert.Equal(new[] { 200.0, 1450, 900, 1490, 60, 60, 5840, 200 }, PlanTests.Mm(chain));
        Assert.Contains(chain.References.Cast<Reference>(), r => r.ElementId == m["G1"].Id);
        (BrabevoPreferencias.Aberturas, BrabevoPreferencias.Eixos) = (false, false);
    }

    [Fact]
    public void FirstClickHighlightsTheInteriorWallsOpensTheLineToolAndTakesOnlyLaterStrokes()
    {
        var m = Host.Sample();
        // This stroke predates arming and must not be among the strokes returned later.
        Stroke(m, 0, -3000, 1000, -3000); // drawn before arming
        var app = new Autodesk.Revit.UI.UIApplication(new Autodesk.Revit.ApplicationServices.Application())
            { ActiveUIDocument = new Autodesk.Revit.UI.UIDocument(m.Document) };

        // Without W5 the set has no interior wall, so arming refuses and posts no tool.
        Assert.False(LineDimensionCommand.Armar(app, PlanTests.Walls(m, "W1", "W2", "W3", "W4")));
        Assert.Contains(Strings.Get("msg.line.noInterior"), Autodesk.Revit.UI.TaskDialog.Shown.Last());
        Assert.Empty(app.Posted);

        Assert.True(LineDimensionCommand.Armar(app, PlanTests.Walls(m, "W1", "W2", "W3", "W4", "W5")));
        Assert.Equal(new[] { m["W5"].Id }, app.ActiveUIDocument.Selection.GetElementIds());
        Assert.Equal(Autodesk.Revit.UI.PostableCommand.DetailLine, app.Posted.Single().Command);
        var after = Stroke(m, 3000, -1000, 3000, 7000);
        // The stroke drawn before arming is excluded; only the later one counts.
        Assert.Equal(new[] { after }, LineDimensionCommand.TracosDesdeQueArmou(m.Document, m.Document.ActiveView));
    }

    [Fact]
    public void NoStrokeSaysNothingWasDrawn()
    {
        var m = Host.Sample();
        // An empty stroke list gives zero and a message instead of any chain.
        Assert.Equal(0, LineDimensionCommand.Concluir(m.Document, m.Document.ActiveView, PlanTests.Walls(m, "W1"), new List<DetailLine>()));
        Assert.Contains(Strings.Get("msg.line.nothingDrawn"), Autodesk.Revit.UI.TaskDialog.Shown.Last());
        Assert.Empty(PlanTests.NewDimensions(m));
    }
}
