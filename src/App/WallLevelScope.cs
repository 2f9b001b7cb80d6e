using System;
using System.Linq;
using Autodesk.Revit.DB;

namespace AutoDimension.App;

/// <summary>
/// Resolves which walls belong to a plan's vertical range, so "Nível selecionado"
/// can be computed from elevations (standard Revit practice) instead of string
/// matching on the base-level parameter — which breaks for views hosted on an
/// elevation level (e.g. "CE xxx.xx") or a level named "Térreo"/"TÉRREO".
/// </summary>
public static class WallLevelScope
{
    /// <summary>
    /// Ten-thousandths of a foot would miss touching walls; 0.01 ft keeps walls that only graze the
    /// band edge out.
    /// </summary>
    private const double ToleranceFeet = 0.01;

    public static LevelBand GetLevelBand(View view, Document doc)
    {
        // Sections, elevations and 3D views have no plan range, so every wall counts as in scope.
        if (view is not ViewPlan plan)
            return new LevelBand { IsUnbounded = true };

        try
        {
            var range = plan.GetViewRange();
            var ownLevel = plan.GenLevel;
            if (ownLevel is null) return new LevelBand { IsUnbounded = true };

            // The cut plane, not the top clip, is the upper bound, so walls starting above the cut
            // height are excluded.
            var top = ResolvePlane(doc, range, PlanViewPlane.CutPlane, ownLevel);
            var bottom = ResolvePlane(doc, range, PlanViewPlane.BottomClipPlane, ownLevel);

            // A missing plane leaves that side open; MaxValue/MinValue keep the comparison in
            // IsInBand valid on one side.
            return new LevelBand
            {
                Top = top ?? double.MaxValue,
                Bottom = bottom ?? double.MinValue,
                IsUnbounded = top is null && bottom is null,
            };
        }
        catch (Exception)
        {
            // Any failure reading the view range degrades to keeping all walls rather than
            // dropping them.
            return new LevelBand { IsUnbounded = true };
        }
    }

    private static double? ResolvePlane(Document doc, PlanViewRange range, PlanViewPlane plane, Level ownLevel)
    {
        var idResult = range.GetLevelId(plane);
        if (idResult == null || idResult == ElementId.InvalidElementId)
            return null;

        // Unlimited means no bound on this side, handled like an absent level.
        if (idResult == PlanViewRange.Unlimited)
            return null;

        Level? baseLevel;
        if (idResult == PlanViewRange.LevelAbove)
            baseLevel = FindAdjacentLevel(doc, ownLevel, direction: 1);
        else if (idResult == PlanViewRange.LevelBelow)
            baseLevel = FindAdjacentLevel(doc, ownLevel, direction: -1);
        else
            baseLevel = doc.GetElement(idResult) as Level;

        baseLevel ??= ownLevel; // fall back to own level if reference missing
        // With level 3.0 ft and offset 4.0 ft, the plane sits at 7.0 ft.
        return baseLevel.Elevation + range.GetOffset(plane);
    }

    private static Level? FindAdjacentLevel(Document doc, Level reference, int direction)
    {
        var all = new FilteredElementCollector(doc)
            .OfClass(typeof(Level))
            .Cast<Level>()
            .ToList();

        // The 1e-6 margin stops a level at the same elevation from being picked as its own
        // neighbour; returns null at the top or bottom level.
        return direction > 0
            ? all.Where(l => l.Elevation > reference.Elevation + 1e-6)
                 .OrderBy(l => l.Elevation)
                 .FirstOrDefault()
            : all.Where(l => l.Elevation < reference.Elevation - 1e-6)
                 .OrderByDescending(l => l.Elevation)
                 .FirstOrDefault();
    }

    /// <summary>
    /// True when <paramref name="wall"/> vertically overlaps <paramref name="band"/>.
    /// Walls without a resolvable extent (unconstrained top or base) are kept as-is,
    /// never cut off silently.
    /// </summary>
    public static bool IsInBand(Wall wall, Document doc, LevelBand band)
    {
        if (band is null || band.IsUnbounded) return true;
        if (!TryGetVerticalExtent(wall, doc, out var wallBottom, out var wallTop))
            return true;
        // Strict overlap shrunk by the tolerance: a wall ending exactly at the band bottom is out.
        return wallTop > band.Bottom + ToleranceFeet && wallBottom < band.Top - ToleranceFeet;
    }

    private static bool TryGetVerticalExtent(Wall wall, Document doc, out double bottom, out double top)
    {
        bottom = 0;
        top = 0;

        // Without a base level the extent is unknown and the caller keeps the wall.
        var baseLevel = GetLevelElevation(wall, doc, BuiltInParameter.WALL_BASE_CONSTRAINT);
        if (baseLevel == null)
            return false;

        bottom = baseLevel.Value + GetDouble(wall, BuiltInParameter.WALL_BASE_OFFSET);

        var topLevel = GetLevelElevation(wall, doc, BuiltInParameter.WALL_HEIGHT_TYPE);
        if (topLevel != null)
        {
            top = topLevel.Value + GetDouble(wall, BuiltInParameter.WALL_TOP_OFFSET);
        }
        else
        {
            // Walls without a level-based top use their unconnected height.
            top = bottom + GetDouble(wall, BuiltInParameter.WALL_USER_HEIGHT_PARAM);
        }

        // A negative unconnected height or inverted offsets would otherwise give an empty extent.
        if (top < bottom)
            (top, bottom) = (bottom, top);

        return true;
    }

    private static double? GetLevelElevation(Wall wall, Document doc, BuiltInParameter parameter)
    {
        var param = wall.get_Parameter(parameter);
        if (param == null || !param.HasValue)
            return null;

        var id = param.AsElementId();
        if (id == null || id == ElementId.InvalidElementId)
            return null;

        return (doc.GetElement(id) as Level)?.Elevation;
    }

    private static double GetDouble(Wall wall, BuiltInParameter parameter)
    {
        var param = wall.get_Parameter(parameter);
        // Missing offsets count as zero so a partially set wall still gets an extent.
        return param != null && param.HasValue ? param.AsDouble() : 0;
    }
}
