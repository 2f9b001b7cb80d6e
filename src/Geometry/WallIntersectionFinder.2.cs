using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace AutoDimension.Geometry;

/// <summary>
/// Acha outras paredes que cruzam o eixo (comprimento) da parede de referência.
/// </summary>
public static class WallIntersectionFinder
{
    /// <summary>
    /// Margem extra na hora de aceitar interseções, para acomodar imprecisão de modelagem.
    /// </summary>
    private const double ExtraToleranceFeet = 0.08;

    /// <summary>Produto escalar acima do qual as paredes são consideradas paralelas.</summary>
    private const double ParallelDot = 0.99;

    /// <summary>Epsilon para comparação de ponto zero em produto vetorial.</summary>
    private const double Epsilon = 1e-9;

    /// <summary>
    /// Todas as paredes (exceto a de referência) com bounding box que intersecta a busca.
    /// </summary>
    public static List<Wall> CollectCandidateWalls(Document doc, Wall referenceWall, double searchRadiusFeet)
    {
        // The view is null, so this is the model bounding box. A wall without one throws here.
        var bbox = referenceWall.get_BoundingBox(null)!;
        // The box is grown by the radius on every axis, Z included, so walls above or below within
        // that radius are collected too.
        var min = bbox.Min - new XYZ(searchRadiusFeet, searchRadiusFeet, searchRadiusFeet);
        var max = bbox.Max + new XYZ(searchRadiusFeet, searchRadiusFeet, searchRadiusFeet);
        var outline = new Outline(min, max);
        var filter = new BoundingBoxIntersectsFilter(outline);

        return new FilteredElementCollector(doc)
            .OfClass(typeof(Wall))
            .WherePasses(filter)
            .Cast<Wall>()
            .Where(w => w.Id != referenceWall.Id)
            .ToList();
    }

    /// <summary>
    /// Interseções entre o eixo da parede de referência e o eixo dos candidatos. Cada candidato que cruza
    /// aparece UMA vez por cruzamento; paredes paralelas são ignoradas (sem interseção estável).
    /// </summary>
    public static List<XYZ> FindIntersectionPoints(
        Wall referenceWall,
        IEnumerable<Wall> candidateWalls,
        out Dictionary<XYZ, Wall> pointToWall)
    {
        // The keys are the XYZ objects created in this call. Lookups must use the same instances
        // that are returned in hits.
        pointToWall = new Dictionary<XYZ, Wall>();
        var hits = new List<XYZ>();

        var refAxis = WallGeometryService.GetAxisLine(referenceWall);
        var refStart = refAxis.GetEndPoint(0);
        var refEnd = refAxis.GetEndPoint(1);
        var refDir = (refEnd - refStart).Normalize();
        // This is the true length of the axis, matching the t parameter because refDir is unit
        // length.
        var refLength = refStart.DistanceTo(refEnd);

        foreach (var candidate in candidateWalls)
        {
            Line candidateAxis;
            try
            {
                // A wall with a non-line or missing location throws here and is skipped as a
                // candidate.
                candidateAxis = WallGeometryService.GetAxisLine(candidate);
            }
            catch (Exception)
            {
                continue; // parede curva: ignorada
            }

            var cStart = candidateAxis.GetEndPoint(0);
            var cEnd = candidateAxis.GetEndPoint(1);
            var cDir = (cEnd - cStart).Normalize();
            if (Math.Abs(cDir.DotProduct(refDir)) > ParallelDot)
                continue; // paredes paralelas — sem interseção estável

            // The 2D crossing is computed in plan, with Z ignored. Parallel directions have
            // already been removed by the 0.99 check above.
            var interParam = IntersectInfiniteLines(refStart, refDir, cStart, cDir);
            if (interParam == null) continue;

            // Só aceita interseções que caiam dentro do comprimento da parede de referência
            if (interParam.Value < -Epsilon || interParam.Value > refLength + Epsilon) continue;

            // The point takes Z from the reference axis at parameter t.
            var point = refStart + (refDir * interParam.Value);

            // Tolerância: meias espessuras das duas paredes mais a margem extra
            var tolerance = referenceWall.Width / 2 + candidate.Width / 2 + ExtraToleranceFeet;

            // Verifica que o ponto cai sobre o trecho do eixo do candidato (não no
            // prolongamento além das suas extremidades)
            var distToCandidateAxis = DistanceToSegment(point, cStart, cEnd);
            // The point can lie past the candidate's axis end by up to the tolerance. This accepts
            // walls that stop at the reference wall's face and do not reach its axis.
            if (distToCandidateAxis > tolerance) continue;

            hits.Add(point);
            // Each candidate gives at most one point, since two lines that are not parallel cross
            // only once.
            pointToWall[point] = candidate;
        }

        return hits;
    }

    /// <summary>
    /// Interseção de duas retas paramétricas infinitas (P + t*D, P2 + u*D2); devolve o parâmetro t da primeira
    /// reta, null se as retas forem paralelas.
    /// </summary>
    private static double? IntersectInfiniteLines(XYZ origin, XYZ direction, XYZ otherOrigin, XYZ otherDirection)
    {
        var denominator = Cross(direction, otherDirection);
        if (Math.Abs(denominator) < Epsilon) return null;

        var delta = otherOrigin - origin;
        // This is Cramer's rule with 2D cross products. t is in the units of |direction|, which is
        // feet when direction is a unit vector.
        return Cross(delta, otherDirection) / denominator;
    }

    private static double DistanceToSegment(XYZ point, XYZ start, XYZ end)
    {
        var segment = end - start;
        var lengthSq = (segment.X * segment.X) + (segment.Y * segment.Y);
        // A candidate axis that is vertical or almost zero in plan collapses to its start point.
        if (lengthSq < Epsilon)
            return Distance2D(point, start);

        var t = (((point.X - start.X) * segment.X) + ((point.Y - start.Y) * segment.Y)) / lengthSq;
        // Clamping t to [0,1] measures to the finite segment, so a point beyond an end is measured
        // to that end.
        t = Math.Max(0, Math.Min(1, t));
        var projection = new XYZ(start.X + (segment.X * t), start.Y + (segment.Y * t), 0);
        return Distance2D(point, projection);
    }

    private static double Distance2D(XYZ a, XYZ b)
    {
        var dx = a.X - b.X;
        var dy = a.Y - b.Y;
        return Math.Sqrt((dx * dx) + (dy * dy));
    }

    /// <summary>
    /// This is the Z part of the 3D cross product, a signed area in plan.
    /// </summary>
    private static double Cross(XYZ a, XYZ b) => (a.X * b.Y) - (a.Y * b.X);
}

/// <summary>
/// Corrida de paredes co-lineares conectadas, com seu eixo e a direção para fora.
/// </summary>
public class WallRun
{
    /// <summary>Paredes da corrida.</summary>
    public List<Wall> Walls { get; }

    /// <summary>Eixo da corrida.</summary>
    public Line Axis { get; }

    /// <summary>Direção unitária para fora ao longo do eixo.</summary>
    public XYZ Outward { get; }

    public WallRun(List<Wall> walls, Line axis, XYZ outward)
    {
        Walls = walls;
        Axis = axis;
        Outward = outward;
    }
}
