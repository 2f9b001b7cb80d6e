/*
 * Runs the add-in's dimensioning calls against model files and checks the dimensions they add to
 * the document. Each test loads a model, either the shared sample or inline JSON, and calls
 * AutoDimensionCommand.Cotar, ContarParedes or ParedesDoEscopo with chosen settings. It then finds
 * the run's output by taking every Dimension that is not in the model's key table, and reads the
 * values in millimetres. The replace and skip tests depend on two dimensions already in the
 * sample: DIM-plugin, which the add-in owns, and DIM-hand, which a run must leave.
 */
using AutoDimension.App;
using AutoDimension.Core;
using AutoDimension.Geometry;
using Autodesk.Revit.DB;
using Xunit;

namespace AutoDimension.Tests;

/// <summary>Dimension plan: the run and the wall count behind the gate and the settings window, as the command calls them.</summary>
public class PlanTests
{
    /// <summary>
    /// Dimensions loaded from the model file can be reached through its keys, so any Dimension that
    /// is not among m.Keys' values was created during the test.
    /// </summary>
    internal static List<Dimension> NewDimensions(RevitStandIn.ModelFile m) =>
        m.Document.AllElements().OfType<Dimension>().Where(d => !m.Keys.ContainsValue(d)).ToList();

    /// <summary>
    /// Values are in feet, Revit's internal unit; multiplying by 304.8 gives millimetres, rounded
    /// to 0.1, so 19.685039 ft becomes 6000.0. A multi-segment dimension yields one entry per
    /// segment, and a single one yields its one value.
    /// </summary>
    internal static double[] Mm(Dimension d) => d.NumberOfSegments > 0
        ? d.Segments.Cast<DimensionSegment>().Select(s => Math.Round(s.Value.Value * 304.8, 1)).ToArray()
        : new[] { Math.Round(d.Value.Value * 304.8, 1) };

    /// <summary>
    /// Each key must name a wall in the model, or the cast throws.
    /// </summary>
    internal static List<Wall> Walls(RevitStandIn.ModelFile m, params string[] keys) => keys.Select(k => (Wall)m[k]).ToList();

    /// <summary>
    /// The five walls of the sample model.
    /// </summary>
    private static readonly string[] All = { "W1", "W2", "W3", "W4", "W5" };

    /// <summary>
    /// Dimensions the listed walls in the document's active view through the same entry point the
    /// command uses.
    /// </summary>
    private static BatchDimensionResult Run(RevitStandIn.ModelFile m, DimensionSettings s, params string[] keys) =>
        AutoDimensionCommand.Cotar(m.Document, m.Document.ActiveView, s, Walls(m, keys));

    [Fact]
    public void PerWallRunGivesOneDimensionPerWallWithItsLength()
    {
        var m = Host.Sample();
        // Facade consolidation and wall intersections are off, so each wall gets one plain
        // dimension. AlwaysAdd stops the sample's existing dimensions from causing deletions or
        // skips.
        var r = Run(m, new DimensionSettings { ConsolidateByFacade = false, IncludeWallIntersections = false, ExistingDimensions = ExistingDimensionPolicy.AlwaysAdd }, All);

        Assert.Equal(5, r.Created);
        Assert.Empty(r.Failures);
        // ToDictionary throws on a repeated key, so this also checks that no two new dimensions
        // start from the same wall.
        var byWall = NewDimensions(m).ToDictionary(d => d.References.get_Item(0).ElementId, Mm);
        Assert.Equal(new[] { 6000.0 }, byWall[m["W1"].Id]);
        Assert.Equal(new[] { 10000.0 }, byWall[m["W2"].Id]);
        Assert.Equal(new[] { 6000.0 }, byWall[m["W5"].Id]);
        // Every created dimension carries the add-in's ownership mark, which later replace runs
        // rely on to find what they may delete.
        Assert.All(NewDimensions(m), d => Assert.True(DimensionOwnership.IsOurs(d)));
    }

    [Fact]
    public void FacadeModeChainsExteriorWallsPerFacadeAndInteriorWallsOneEach()
    {
        var m = Host.Sample();
        // Consolidation stays at its default and openings are on, so the door D1 gets a tier of
        // its own.
        var r = Run(m, new DimensionSettings { ExistingDimensions = ExistingDimensionPolicy.AlwaysAdd, IncludeOpenings = true }, All);

        Assert.Empty(r.Failures);
        Assert.Equal(4, r.Runs);
        var dims = NewDimensions(m);
        // The bottom facade (W4): its chain crosses the interior wall W5, the door has its own tier, and a total.
        var bottom = dims.Where(d => Math.Abs(((Line)d.Curve).Direction.Y) < 1e-9 && ((Line)d.Curve).Origin.Y < 0).ToList();
        // The segments add up to the total asserted next: 100+100+5840+120+3840+100+100 = 10200
        // mm.
        Assert.Contains(bottom, d => Mm(d).SequenceEqual(new[] { 100.0, 100, 5840, 120, 3840, 100, 100 }));
        Assert.Contains(bottom, d => Mm(d).SequenceEqual(new[] { 10200.0 }));
        // The door tier references only D1, and its first value must be 900 mm.
        Assert.Contains(dims, d => d.References.Cast<Reference>().All(x => x.ElementId == m["D1"].Id) && Mm(d)[0] == 900);
        // The interior wall gets its own dimension, offset toward the centre.
        Assert.Contains(dims, d => d.References.Cast<Reference>().Any(x => x.ElementId == m["W5"].Id)
                                   && ((Line)d.Curve).Origin.X > 4000 / 304.8 && ((Line)d.Curve).Origin.X < 5000 / 304.8
                                   && Mm(d).Sum() == 6200);
    }

    [Fact]
    public void ReplaceDeletesOnlyTheAddInsEarlierDimensionsAndKeepsHandMadeOnes()
    {
        var m = Host.Sample();
        var s = new DimensionSettings();
        // Counts every dimension the add-in owns in the document, whether keyed or new.
        int Ours() => m.Document.AllElements().OfType<Dimension>().Count(DimensionOwnership.IsOurs);
        int before = Ours();
        var first = Run(m, s, All);
        // The sample holds one dimension the add-in owns, DIM-plugin, and the default settings
        // delete it before dimensioning.
        Assert.Equal(1, first.Deleted);
        Assert.False(m["DIM-plugin"].IsValidObject);
        // The owned count after the run is the count before, minus the deletions, plus the new
        // dimensions.
        Assert.Equal(before - first.Deleted + first.Created, Ours());
        // Both facade chains crossing the interior wall W5 survive the interior pass.
        Assert.Equal(2, NewDimensions(m).Count(d => Math.Abs(((Line)d.Curve).Direction.Y) < 1e-9
                                                  && d.References.Cast<Reference>().Any(x => x.ElementId == m["W5"].Id)));

        // Snapshot of the first run's output; the second run must delete exactly these.
        var firstRun = NewDimensions(m);
        var second = Run(m, s, All);
        AutoDimensionCommand.MostrarResumo(second, s, "vista ativa");
        // TaskDialog.Shown records each dialog, so its last entry is the summary, which must
        // report the deletion count through the summary.deleted.many text.
        Assert.Contains(Strings.Get("summary.deleted.many", firstRun.Count), Autodesk.Revit.UI.TaskDialog.Shown.Last());

        Assert.Equal(firstRun.Count, second.Deleted);
        Assert.All(firstRun, d => Assert.False(d.IsValidObject));
        Assert.True(m["DIM-hand"].IsValidObject);
        // With the first run's dimensions gone and DIM-hand keyed, the only unkeyed dimensions
        // left are those of the second run.
        Assert.Equal(second.Created, NewDimensions(m).Count);
    }

    [Fact]
    public void SkipLeavesWallsWithAnAddInDimensionAlone()
    {
        var m = Host.Sample();
        var r = Run(m, new DimensionSettings { ConsolidateByFacade = false, ExistingDimensions = ExistingDimensionPolicy.SkipIfDimensioned }, All);

        // DIM-plugin references W1 and W3, as the export test shows, so those two walls are
        // skipped and the other three are dimensioned.
        Assert.Equal(2, r.SkippedAlreadyDimensioned);
        Assert.Equal(3, r.Created);
        Assert.DoesNotContain(NewDimensions(m), d => d.References.Cast<Reference>().All(x => x.ElementId == m["W1"].Id || x.ElementId == m["W3"].Id));
        // Skipping deletes nothing, unlike the default run, which removes DIM-plugin.
        Assert.True(m["DIM-plugin"].IsValidObject);
    }

    /// <summary>
    /// Arc wall A runs from (5000,0) to (-5000,0) through (0,5000), a half circle with a 5000 mm
    /// radius at its centre line, and straight walls R1 and R2 continue its ends. O1 and O2 meet at
    /// (20000,0); O2's direction (3000, 5196.15) makes 60° with O1, since 5196.15/3000 ≈ tan 60°.
    /// </summary>
    private const string ArcAndOblique = @"{ ""units"": ""mm"",
      ""levels"": [ { ""id"": ""L1"", ""elevation"": 0 } ],
      ""wallTypes"": [ { ""id"": ""T"", ""name"": ""Parede 200"", ""width"": 200 } ],
      ""dimensionTypes"": [ { ""id"": ""DL"", ""name"": ""Linear"", ""style"": ""Linear"" }, { ""id"": ""DA"", ""name"": ""Angular"", ""style"": ""Angular"" } ],
      ""views"": [ { ""id"": ""V"", ""level"": ""L1"" } ],
      ""walls"": [
        { ""id"": ""A"", ""type"": ""T"", ""start"": [ 5000, 0 ], ""end"": [ -5000, 0 ], ""mid"": [ 0, 5000 ] },
        { ""id"": ""R1"", ""type"": ""T"", ""start"": [ 5000, 0 ], ""end"": [ 9000, 0 ] },
        { ""id"": ""R2"", ""type"": ""T"", ""start"": [ -5000, 0 ], ""end"": [ -9000, 0 ] },
        { ""id"": ""O1"", ""type"": ""T"", ""start"": [ 20000, 0 ], ""end"": [ 26000, 0 ] },
        { ""id"": ""O2"", ""type"": ""T"", ""start"": [ 20000, 0 ], ""end"": [ 23000, 5196.15 ] } ] }";

    [Fact]
    public void ArcWallGetsArcLengthAndRadiusAndObliquePairItsAngle()
    {
        var m = RevitStandIn.ModelFile.Parse(ArcAndOblique);
        var r = Run(m, new DimensionSettings { ConsolidateByFacade = false, ExistingDimensions = ExistingDimensionPolicy.AlwaysAdd }, "A", "R1", "R2", "O1", "O2");

        var dims = NewDimensions(m);
        // The radius is taken to a wall face: the 5000 mm centre line plus half of the 200 mm
        // width gives 5100 mm, compared in feet to six decimals.
        Assert.Equal(5100 / 304.8, dims.OfType<RadialDimension>().Single().Value.Value, 6);
        var arcLength = dims.OfType<ArcLengthDimension>().Single();
        // The arc length must exceed 15000 mm and stay below a half circle on the 5100 mm face,
        // 5100π ≈ 16022 mm.
        Assert.True(arcLength.Value > 15000 / 304.8 && arcLength.Value < 5100 * Math.PI / 304.8);
        // The angular value comes back in radians; converted to degrees, it must be 60 to two
        // decimals.
        Assert.Equal(60, dims.OfType<AngularDimension>().Single().Value.Value * 180 / Math.PI, 2);
        Assert.True(r.Created >= 7);
    }

    [Fact]
    public void FaceScanInA3DViewMeetsTheWallFaceAcrossTheDimension()
    {
        var m = RevitStandIn.ModelFile.Parse(@"{ ""units"": ""mm"",
          ""levels"": [ { ""id"": ""L1"", ""elevation"": 0 } ],
          ""wallTypes"": [ { ""id"": ""T"", ""width"": 200 } ],
          ""views"": [ { ""id"": ""V"", ""type"": ""3d"" } ],
          ""walls"": [ { ""id"": ""W"", ""type"": ""T"", ""start"": [ 0, 0 ], ""end"": [ 0, 5000 ], ""height"": 2800 } ] }");
        var doc = m.Document;

        // The probe point is the wall's midpoint at y = 2500 mm, and the search direction BasisX
        // crosses the wall, which runs along Y.
        var face = WallGeometryService.GetFaceReferenceNearPoint(doc, doc.ActiveView, (Wall)m["W"], new XYZ(0, 2500 / 304.8, 0), XYZ.BasisX);

        // A unit X normal means the face found is one of the wall's long sides, not an end face or
        // the top.
        Assert.Equal(1, Math.Abs(((PlanarFace)doc.GetElement(face).GetGeometryObjectFromReference(face)).FaceNormal.X), 6);
    }

    [Fact]
    public void WallCountFollowsScopeFilterMinimumLengthMainBlockAndPolicy()
    {
        var m = Host.Sample();
        var doc = m.Document;
        var view = doc.ActiveView;
        var selection = Walls(m, "W1", "W2", "W3", "W4");
        // Counts walls for the given scope options and existing-dimension policy, always with the
        // same W1–W4 selection.
        WallCountInfo Count(ScopeOptions o, ExistingDimensionPolicy p = ExistingDimensionPolicy.AlwaysAdd) =>
            AutoDimensionCommand.ContarParedes(doc, view, selection, o, p);

        // The default scope does not use the selection: five walls are in scope though only four
        // are selected, and no filter drops any of them.
        Assert.Equal((5, 5), (Count(new ScopeOptions()).InScope, Count(new ScopeOptions()).AfterFilters));
        Assert.Equal(4, Count(new ScopeOptions { MainBlockOnly = true, Filter = WallFilter.Exterior }).AfterFilters);
        // Exterior and interior split the main block into 4 + 1, with W5 as the only interior
        // wall.
        Assert.Equal(1, Count(new ScopeOptions { MainBlockOnly = true, Filter = WallFilter.Interior }).AfterFilters);
        var selected = Count(new ScopeOptions { Scope = WallScope.Selection, Filter = WallFilter.Interior });
        Assert.Equal((4, 0), (selected.InScope, selected.AfterFilters)); // the outline alone has no interior wall
        // Only two walls pass a 7000 mm minimum length.
        Assert.Equal(2, Count(new ScopeOptions { MinLengthMm = 7000 }).AfterFilters);
        // The skip policy drops W1 and W3, which DIM-plugin already dimensions, and leaves three.
        Assert.Equal(3, Count(new ScopeOptions(), ExistingDimensionPolicy.SkipIfDimensioned).AfterFilters);

        var apart = RevitStandIn.ModelFile.Parse(ArcAndOblique);
        var info = AutoDimensionCommand.ContarParedes(apart.Document, apart.Document.ActiveView, null, new ScopeOptions { MainBlockOnly = true }, ExistingDimensionPolicy.AlwaysAdd);
        Assert.Equal((5, 2), (info.InScope, info.AfterFilters)); // the oblique pair is the largest block
    }

    [Fact]
    public void LevelScopeKeepsWallsOfTheViewsLevelAndDropsOthers()
    {
        var m = RevitStandIn.ModelFile.Parse(@"{ ""units"": ""mm"",
          ""levels"": [ { ""id"": ""L1"", ""elevation"": 0 }, { ""id"": ""L2"", ""elevation"": 3000 } ],
          ""wallTypes"": [ { ""id"": ""T"", ""width"": 200 } ],
          ""views"": [ { ""id"": ""V"", ""level"": ""L1"", ""topLevel"": ""L2"" } ],
          ""walls"": [ { ""id"": ""down"", ""type"": ""T"", ""start"": [ 0, 0 ], ""end"": [ 5000, 0 ], ""level"": ""L1"", ""topLevel"": ""L2"" },
                       { ""id"": ""up"", ""type"": ""T"", ""start"": [ 0, 0 ], ""end"": [ 5000, 0 ], ""level"": ""L2"", ""height"": 2800 } ] }");

        // Level scope with no selection; the in-scope count and the diagnostic text come back
        // through out parameters.
        var walls = AutoDimensionCommand.ParedesDoEscopo(m.Document, m.Document.ActiveView, null,
            new ScopeOptions { Scope = WallScope.Level }, ExistingDimensionPolicy.AlwaysAdd, out int inScope, out string diagnostic);

        // Only the wall based on the view's level L1 stays; "up", on L2 with the same footprint,
        // is not even counted as in scope.
        Assert.Equal(new[] { m["down"] }, walls);
        Assert.Equal(1, inScope);
        Assert.Contains("1219 mm", diagnostic);
    }
}
