/*
 * Gathers dimension point candidates where other walls cross the reference wall. The axis
 * direction is read once and passed to every step. Nearby walls within the search radius are
 * found, and their crossing points are computed along with a map back to each crossing wall. Only
 * straight, near-perpendicular walls are kept, and WallGeometryService supplies the candidates at
 * each point. Walls on arcs are added in a second pass.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using AutoDimension.Core;
using AutoDimension.Geometry;

namespace AutoDimension.Rules;

// Pontos onde outras paredes cruzam a parede de referência.
public class IntersectionRule : IDimensionRule
{
    /// <summary>
    /// Limit on the absolute cosine between wall and axis. Since acos(0.14) is about 82 degrees, a
    /// wall may lean up to about 8 degrees off square.
    /// </summary>
    private const double PerpendicularMaxDot = 0.14;

    public string DisplayName => "Interseções";

    public List<PointCandidate> Collect(DimensionContext context)
    {
        var candidatos = new List<PointCandidate>();
        var eixo = WallGeometryService.GetAxisLine(context.ReferenceWall);
        var direcao = (eixo.GetEndPoint(1) - eixo.GetEndPoint(0)).Normalize();

        var paredes = WallIntersectionFinder.CollectCandidateWalls(context.Document, context.ActiveView,
            context.ReferenceWall, context.Settings.SearchRadiusFeet);
        var pontos = WallIntersectionFinder.FindIntersectionPoints(context.ReferenceWall, paredes, out var paredePorPonto);

        foreach (var ponto in pontos)
        {
            var parede = paredePorPonto[ponto];
            if (!IsUsableCrossing(parede, direcao)) continue;
            candidatos.AddRange(WallGeometryService.GetWallCandidatesAtPoint(context.Document, context.ActiveView,
                parede, ponto, direcao, context.Settings.WallReferences, $"interseção com parede Id {parede.Id}"));
        }

        // Paredes curvas entram pelo cruzamento do arco com o eixo.
        foreach (var parede in paredes)
        {
            // Arc walls never pass IsUsableCrossing, so this pass is their only way in.
            if (parede?.Location is not LocationCurve local || local.Curve is not Arc) continue;
            candidatos.AddRange(WallGeometryService.GetCurvedWallCrossing(parede, eixo, direcao,
                $"interseção com parede curva Id {parede.Id}"));
        }

        return candidatos;
    }

    // Só paredes retas aproximadamente perpendiculares ao eixo.
    public static bool IsUsableCrossing(Wall wall, XYZ axisDir)
    {
        if (wall.Location is not LocationCurve local) return false;
        if (local.Curve is not Line linha) return false;
        var dir = (linha.GetEndPoint(1) - linha.GetEndPoint(0)).Normalize();
        return Math.Abs(dir.DotProduct(axisDir)) <= PerpendicularMaxDot;
    }
}
