using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using AutoDimension.Core;

namespace AutoDimension.Geometry;

/// <summary>
/// Extrai geometria de uma parede Revit e produz candidatos de pontos de
/// referência para cada extremo do eixo da parede.
/// </summary>
public static class WallGeometryService
{
    /// <summary>Tolerância de produto escalar para considerar uma aresta vertical.</summary>
    private const double EndFaceMinDot = 0.99;

    /// <summary>Tolerância de produto escalar para considerar uma normal paralela a um eixo.</summary>
    private const double PerpendicularMinDot = 0.99;

    // Índices de plano usados na representação estável das referências da parede.
    private const int PlaneIndexWallCenterline = 1;
    /// <summary>
    /// Planes 1 to 4 are read back through GetPlaneReference as "UniqueId:index:SURFACE", so each
    /// index picks one reference plane of the wall.
    /// </summary>
    private const int PlaneIndexCoreFaceA = 2;
    private const int PlaneIndexCoreFaceB = 3;
    private const int PlaneIndexCoreCenter = 4;

    /// <summary>Obtém o eixo (Line) da parede ou lança erro se a parede não for reta.</summary>
    public static Line GetAxisLine(Wall wall)
    {
        if (wall.Location is not LocationCurve locationCurve)
        {
            throw new InvalidOperationException("Parede sem LocationCurve válida.");
        }

        if (locationCurve.Curve is not Line line)
        {
            throw new InvalidOperationException(
                "Etapa 1/2 só suporta paredes retas (Line). Paredes curvas ficam para uma etapa futura.");
        }

        return line;
    }

    /// <summary>
    /// Candidatos de referência para os dois extremos do eixo da parede: face de
    /// extremo mais próxima, senão candidatos da parede unida naquele extremo,
    /// senão a aresta vertical mais próxima.
    /// </summary>
    public static List<PointCandidate> GetEndPointCandidates(
        Wall wall,
        Document doc,
        View view,
        WallReferenceMode mode)
    {
        var result = new List<PointCandidate>();
        if (wall.Location is not LocationCurve locationCurve || locationCurve.Curve is not Line axis)
            return result;

        // The unit direction from start to end is what every later dot product compares with, so
        // the 0.99 tests below work as cosine limits.
        var axisDirection = (axis.GetEndPoint(1) - axis.GetEndPoint(0)).Normalize();

        var geomOptions = new Options { ComputeReferences = true, DetailLevel = ViewDetailLevel.Fine };
        var geometry = wall.get_Geometry(geomOptions);
        var endFaces = new List<PlanarFace>();
        foreach (var obj in geometry)
        {
            if (obj is not Solid solid || solid.Faces.IsEmpty)
                continue;
            foreach (Face face in solid.Faces)
            {
                if (face is not PlanarFace pf)
                    continue;
                // A face whose normal has |Z| above 0.1 is a top, bottom or sloped face, and such
                // a face can never be an end face.
                if (Math.Abs(pf.FaceNormal.Z) > 0.1) // nao e face lateral
                    continue;

                // Só aceita faces cuja normal seja praticamente paralela ao eixo da parede
                // (faces de extremo).
                var faceDir = pf.FaceNormal.Normalize();
                var dot = Math.Abs(faceDir.DotProduct(axisDirection));
                if (dot > PerpendicularMinDot)
                    endFaces.Add(pf);
            }
        }

        // Para cada extremo do eixo, a face de extremo ainda não usada mais próxima do ponto.
        var usedFaces = new List<PlanarFace>();
        // An end face is accepted only within a quarter of the axis length of the endpoint. For a
        // 20 ft wall that is 5 ft, which keeps the far end face from being picked.
        var maxPlaneDistance = axis.Length * 0.25;
        for (var end = 0; end < 2; end++)
        {
            var endPoint = axis.GetEndPoint(end);
            // Removing faces already used stops both endpoints from taking the same face when only
            // one end face is within reach.
            var best = endFaces
                .Where(pf => !usedFaces.Contains(pf))
                .Where(pf => DistanceToFacePlane(pf, endPoint) <= maxPlaneDistance)
                .OrderBy(pf => DistanceToFacePlane(pf, endPoint))
                .FirstOrDefault();
            if (best != null)
            {
                usedFaces.Add(best);
                result.Add(new PointCandidate(
                    endPoint,
                    best.Reference,
                    end == 0 ? "extremo inicial" : "extremo final"));
                continue;
            }

            // Sem face de extremo ao alcance: tenta a parede unida nesse extremo e,
            // se não houver, a aresta vertical mais próxima do ponto.
            List<PointCandidate>? joined = GetJoinedNeighborCandidates(
                wall, doc, view, end, endPoint, axisDirection, mode);
            if (joined is { Count: > 0 })
            {
                result.AddRange(joined);
                continue;
            }

            // The corner edge is the last choice, and it may be absent. In that case this endpoint
            // adds nothing, so the result can hold fewer than two candidates.
            var fallbackSource = end == 0 ? "extremo inicial" : "extremo final";
            var fallbackCandidate = GetVerticalEdgeCandidate(wall, endPoint,
                fallbackSource + " (aresta do canto)");
            if (fallbackCandidate != null)
                result.Add(fallbackCandidate);
        }

        return result;
    }

    /// <summary>
    /// Candidatos nas paredes unidas ao extremo pedido do eixo: devolve os da
    /// primeira parede vizinha que produzir algum. Vazio se não houver junta.
    /// </summary>
    private static List<PointCandidate> GetJoinedNeighborCandidates(
        Wall wall,
        Document doc,
        View view,
        int endIndex,
        XYZ endPoint,
        XYZ axisDirection,
        WallReferenceMode mode)
    {
        var candidates = new List<PointCandidate>();
        if (wall.Location is not LocationCurve locationCurve)
            return candidates;

        ElementArray joined;
        try
        {
            // get_ElementsAtJoin can throw for an end with no join data, and here that is treated
            // the same as having no neighbour.
            joined = locationCurve.get_ElementsAtJoin(endIndex);
        }
        catch
        {
            return candidates;
        }
        var endLabel = endIndex == 0 ? "extremo inicial" : "extremo final";
        foreach (Element element in joined)
        {
            // The join list can hold non-wall elements and the wall itself, so both are skipped.
            if (element is not Wall neighbor || neighbor.Id == wall.Id)
                continue;

            var neighborCandidates = GetWallCandidatesAtPoint(
                doc, view, neighbor, endPoint, axisDirection, mode,
                $"{endLabel} unido à parede Id {neighbor.Id}");
            // The first neighbour that gives any candidate wins, and later neighbours at the same
            // join are ignored.
            if (neighborCandidates.Count > 0)
                return neighborCandidates;
        }
        return candidates;
    }

    private static double DistanceToFacePlane(PlanarFace face, XYZ point)
    {
        // This is the unsigned distance along the face normal. It assumes FaceNormal is unit
        // length, so the result is in feet.
        return Math.Abs((point - face.Origin).DotProduct(face.FaceNormal));
    }

    /// <summary>
    /// Candidatos de um ponto numa parede (exposto para uso em parede unida/atravessada):
    /// os modes de plano (Eixo, CoreFaces, CoreCenter) usam as referências de plano;
    /// o mode Parede-a-Parede, ou a falta de planos, usa as faces laterais, com
    /// varredura de faces como último recurso.
    /// </summary>
    public static List<PointCandidate> GetWallCandidatesAtPoint(
        Document doc,
        View view,
        Wall wall,
        XYZ approxPoint,
        XYZ refAxisDirection,
        WallReferenceMode mode,
        string sourceDescription)
    {
        var result = new List<PointCandidate>();

        // Modes de plano (Eixo, CoreFaces, CoreCenter) sempre se preferem
        // quando disponíveis: a dimensão vai ao eixo/planos de referência,
        // não às faces exteriores. A varredura de face lateral só entra no
        // mode Parede-a-Parede ou como último socorro.
        if (mode != WallReferenceMode.WallToWall)
        {
            // Plane candidates are returned on their own when present. Side faces are only looked
            // at if the plane modes produce nothing.
            result.AddRange(GetPlaneCandidates(doc, wall, approxPoint, refAxisDirection, mode, sourceDescription));
            if (result.Count > 0)
                return result;
        }

        foreach (var r in GetSideFaceReferences(wall))
        {
            var face = ResolvePlanarFace(doc, r);
            if (face is null) continue;
            // A normal da face tem de ser paralela ao eixo da parede de referência
            if (Math.Abs(face.FaceNormal.DotProduct(refAxisDirection)) < PerpendicularMinDot)
                continue;

            var projected = ProjectOntoFacePlane(face, approxPoint);
            result.Add(new PointCandidate(projected, r, sourceDescription + " (face)"));
        }

        if (result.Count == 0)
        {
            // Último socorro: varre a parede em busca da face mais próxima
            var fallbackRef = GetFaceReferenceNearPoint(doc, view, wall, approxPoint, refAxisDirection);
            var fallbackFace = fallbackRef != null ? ResolvePlanarFace(doc, fallbackRef) : null;
            if (fallbackFace != null
                && Math.Abs(fallbackFace.FaceNormal.DotProduct(refAxisDirection)) >= PerpendicularMinDot)
            {
                // The unprojected approxPoint is kept here. The reference alone decides where the
                // dimension attaches.
                result.Add(new PointCandidate(approxPoint, fallbackRef!, sourceDescription + " (fallback varredura)"));
            }
        }

        return result;
    }

    private static List<PointCandidate> GetPlaneCandidates(
        Document doc,
        Wall wall,
        XYZ approxPoint,
        XYZ refAxisDirection,
        WallReferenceMode mode,
        string sourceDescription)
    {
        var result = new List<PointCandidate>();
        // Plane references are only used when this wall crosses the reference axis at close to
        // 90°. A wall at an angle falls through to the side-face logic.
        if (!IsPerpendicularTo(wall, refAxisDirection))
            return result;

        if (mode == WallReferenceMode.CoreFaces)
        {
            // Duas referências: as faces do núcleo, uma de cada lado do eixo.
            // Sem face resolvida, usa o ponto deslocado de meia espessura.
            var halfWidth = wall.Width / 2;
            var candidateData = new (int index, XYZ fallback)[]
            {
                (PlaneIndexCoreFaceA, approxPoint - refAxisDirection * halfWidth),
                (PlaneIndexCoreFaceB, approxPoint + refAxisDirection * halfWidth),
            };
            foreach (var (index, fallback) in candidateData)
            {
                var reference = GetPlaneReference(doc, wall, index);
                // A core face that has no reference is skipped, so CoreFaces can return zero, one
                // or two candidates.
                if (reference is null) continue;
                var face = ResolvePlanarFace(doc, reference);
                var projected = face != null ? ProjectOntoFacePlane(face, approxPoint) : fallback;
                result.Add(new PointCandidate(projected, reference, sourceDescription + " (face do núcleo)"));
            }

            return result;
        }

        var planeIndex = mode == WallReferenceMode.CoreCenter ? PlaneIndexCoreCenter : PlaneIndexWallCenterline;
        var reference2 = GetPlaneReference(doc, wall, planeIndex);
        if (reference2 != null)
        {
            var kindLabel = mode == WallReferenceMode.CoreCenter ? "centro do núcleo" : "eixo";
            result.Add(new PointCandidate(approxPoint, reference2, sourceDescription + " (" + kindLabel + ")"));
        }

        return result;
    }

    private static bool IsPerpendicularTo(Wall wall, XYZ direction)
    {
        Line axis;
        try
        {
            axis = GetAxisLine(wall);
        }
        catch (Exception)
        {
            return false;
        }
        var wallDir = (axis.GetEndPoint(1) - axis.GetEndPoint(0)).Normalize();
        var dot = Math.Abs(wallDir.DotProduct(direction));
        // The limit is the sine that matches the 0.99 cosine, so the axes must be within about
        // 8.1° of perpendicular.
        return dot < Math.Sqrt(1 - (PerpendicularMinDot * PerpendicularMinDot)); // dot < 0.14106735...
    }

    /// <summary>Referência persistente a uma face de plano da parede: UniqueId + índice + SURFACE.</summary>
    private static Reference? GetPlaneReference(Document doc, Wall wall, int index)
    {
        try
        {
            var stable = wall.UniqueId + ":" + index + ":SURFACE";
            var reference = Reference.ParseFromStableRepresentation(doc, stable);
            // The parsed reference is rejected unless it points back to this same wall.
            return reference is not null && reference.ElementId == wall.Id ? reference : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>Referências de face lateral (exterior + interior).</summary>
    private static List<Reference> GetSideFaceReferences(Wall wall)
    {
        var result = new List<Reference>();
        foreach (var shellLayer in new[] { ShellLayerType.Exterior, ShellLayerType.Interior })
        {
            try
            {
                var refs = HostObjectUtils.GetSideFaces(wall, shellLayer);
                if (refs != null)
                    result.AddRange(refs.Where(r => r is not null));
            }
            catch
            {
                // Segue adiante: paredes com perfil irregular podem não ter
                // faces nessa casca (ou a API pode falhar)
            }
        }
        return result;
    }

    /// <summary>Aresta vertical da casca da parede em <paramref name="endPoint"/> (XY), com Z=endPoint.Z.</summary>
    private static PointCandidate? GetVerticalEdgeCandidate(Wall wall, XYZ endPoint, string source)
    {
        var options = new Options
        {
            ComputeReferences = true,
            DetailLevel = ViewDetailLevel.Fine
        };
        var geom = wall.get_Geometry(options);
        if (geom == null)
            return null;

        Reference? bestRef = null;
        XYZ? bestPoint = null;
        double bestDist = double.MaxValue;

        foreach (var obj in geom)
        {
            if (obj is not Solid solid || solid.Edges.IsEmpty)
                continue;
            foreach (Edge edge in solid.Edges)
            {
                if (edge.Reference == null || edge.AsCurve() is not Line line)
                    continue;
                var edgeDir = (line.GetEndPoint(1) - line.GetEndPoint(0)).Normalize();
                // An edge counts as vertical when its unit direction has |Z| of at least 0.99.
                if (Math.Abs(edgeDir.Z) < EndFaceMinDot) // não vertical
                    continue;

                var ptOnEdge = line.GetEndPoint(0);
                // Only the plan (XY) distance from the edge's start point counts, so the height of
                // the edge does not change which one is picked.
                var dist = new XYZ(ptOnEdge.X - endPoint.X,
                                (ptOnEdge.Y - endPoint.Y), 0).GetLength();
                if (dist < bestDist)
                {
                    bestDist = dist;
                    bestRef = edge.Reference!;
                    // Z is taken from the endpoint so the candidate stays at the axis elevation
                    // and not at the edge's base.
                    bestPoint = new XYZ(ptOnEdge.X, ptOnEdge.Y, endPoint.Z);
                }
            }
        }

        return bestRef == null ? null : new PointCandidate(bestPoint!, bestRef, source);
    }

    /// <summary>Projeta um ponto no plano da face escolhida.</summary>
    private static XYZ ProjectOntoFacePlane(PlanarFace face, XYZ point)
    {
        var signedDistance = (point - face.Origin).DotProduct(face.FaceNormal);
        // This is an orthogonal projection onto the face plane, and it assumes a unit normal.
        return point - (face.FaceNormal * signedDistance);
    }

    private static PlanarFace? ResolvePlanarFace(Document doc, Reference reference)
    {
        var element = doc.GetElement(reference);
        return element?.GetGeometryObjectFromReference(reference) as PlanarFace;
    }

    /// <summary>
    /// Varredura de último recurso: numa vista 3D, lança um raio ao longo do eixo de
    /// referência contra a parede e devolve a face atingida mais próxima; senão, devolve a
    /// face plana lateral da parede mais próxima do ponto.
    /// </summary>
    public static Reference? GetFaceReferenceNearPoint(Document doc, View view, Wall candidateWall, XYZ approxPoint, XYZ refAxisDirection)
    {
        // This direction is the reference axis flattened to plan, so the ray runs across the
        // wall and meets the faces perpendicular to that axis.
        var rayDirection = new XYZ(refAxisDirection.X, refAxisDirection.Y, 0).Normalize();
        if (view is View3D view3d)
        {
            var intersector = new ReferenceIntersector(
                new List<ElementId> { candidateWall.Id },
                FindReferenceTarget.Face,
                view3d);
            // The ray starts 5 ft back along the ray direction and is lifted by half the wall's
            // height, so it starts outside the wall and about halfway up.
            var start = approxPoint + (rayDirection * -5.0) + new XYZ(0, 0, wallMidHeightOffset(candidateWall));
            var hits = intersector.Find(start, rayDirection);
            var nearest = hits
                .Where(h => h.GetReference() != null)
                .OrderBy(h => h.Proximity)
                .FirstOrDefault();
            if (nearest != null)
                return nearest.GetReference();
        }

        var options = new Options
        {
            ComputeReferences = true,
            DetailLevel = ViewDetailLevel.Fine
        };
        var geom = candidateWall.get_Geometry(options);
        PlanarFace? bestFace = null;
        var bestDist = double.MaxValue;
        foreach (var obj in geom)
        {
            if (obj is not Solid solid || solid.Faces.IsEmpty)
                continue;
            foreach (Face f in solid.Faces)
            {
                if (f is not PlanarFace pf)
                    continue;
                if (Math.Abs(pf.FaceNormal.Z) > 0.1)
                    continue;
                var projection = pf.Project(approxPoint);
                // A point that cannot be projected onto the face gets MaxValue, so that face never
                // wins.
                var dist = projection?.Distance ?? double.MaxValue;
                if (dist < bestDist)
                {
                    bestDist = dist;
                    bestFace = pf;
                }
            }
        }

        return bestFace?.Reference;
    }

    private static double wallMidHeightOffset(Wall wall)
    {
        // If the parameter is missing, 10.0 is used, which gives an offset of 5.0.
        var height = wall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM)?.AsDouble() ?? 10.0;
        return height / 2.0;
    }
}
