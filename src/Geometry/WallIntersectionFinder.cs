using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace AutoDimension.Geometry
{
    /// <summary>
    /// Localiza as paredes vizinhas de uma referência e os pontos onde elas cruzam
    /// o eixo da referência.
    /// </summary>
    public static class WallIntersectionFinder
    {
        private const double ExtraToleranceFeet = 0.08; // ~1 inch de tolerância de junção
        private const double ParallelDot = 0.99;        // ~8 graus
        private const double Epsilon = 1e-9;

        /// <summary>
        /// Coleta paredes que intersectam a Bbox da referência expandida em <paramref name="searchRadiusFeet"/>.
        /// </summary>
        public static List<Wall> CollectCandidateWalls(Document doc, View vista, Wall referenceWall, double searchRadiusFeet)
        {
            // The box is inflated on all three axes, so walls above or below within the radius
            // also pass.
            BoundingBoxXYZ bb = referenceWall.get_BoundingBox(null);
            XYZ inflate = new XYZ(searchRadiusFeet, searchRadiusFeet, searchRadiusFeet);
            XYZ min = bb.Min - inflate;
            XYZ max = bb.Max + inflate;

            Outline outline = new Outline(min, max);
            BoundingBoxIntersectsFilter filter = new BoundingBoxIntersectsFilter(outline);

            // Sem vista, a coleta é no documento inteiro.
            FilteredElementCollector coletor = (vista == null) ? new FilteredElementCollector(doc) : new FilteredElementCollector(doc, vista.Id);
            // A própria referência fica de fora.
            var walls = coletor.OfClass(typeof(Wall)).WherePasses(filter).Cast<Wall>().Where(w => w.Id != referenceWall.Id);
            // The bounding boxes only pre-select. FindIntersectionPoints decides which candidates
            // actually meet the axis.
            return walls.ToList();
        }

        /// <summary>
        /// Variante por eixo: a caixa do eixo, expandida, serve de outline.
        /// </summary>
        public static List<Wall> CollectCandidateWalls(Document doc, View vista, Line eixo, double searchRadiusFeet, ISet<ElementId> excluir)
        {
            XYZ p0 = eixo.GetEndPoint(0);
            XYZ p1 = eixo.GetEndPoint(1);
            XYZ inflate = new XYZ(searchRadiusFeet, searchRadiusFeet, searchRadiusFeet);
            // The box spans the axis endpoints, so a horizontal axis gives a flat box whose height
            // comes only from the radius.
            XYZ min = new XYZ(Math.Min(p0.X, p1.X), Math.Min(p0.Y, p1.Y), Math.Min(p0.Z, p1.Z)) - inflate;
            XYZ max = new XYZ(Math.Max(p0.X, p1.X), Math.Max(p0.Y, p1.Y), Math.Max(p0.Z, p1.Z)) + inflate;

            Outline outline = new Outline(min, max);
            BoundingBoxIntersectsFilter filter = new BoundingBoxIntersectsFilter(outline);

            // The reference wall is removed here only if its id is in excluir; a null excluir
            // keeps every wall.
            return new FilteredElementCollector(doc, vista.Id)
                .OfClass(typeof(Wall))
                .WherePasses(filter)
                .Cast<Wall>()
                .Where(w => excluir == null || !excluir.Contains(w.Id))
                .ToList();
        }

        /// <summary>
        /// Variante da fileira: a Bbox da união de todas as paredes é expandida em planta e filtrada.
        /// </summary>
        public static List<Wall> CollectCandidateWalls(Document doc, View vista, IEnumerable<Wall> daFileira, double searchRadiusFeet, ISet<ElementId> excluir)
        {
            double minX = double.MaxValue, minY = double.MaxValue, minZ = double.MaxValue;
            double maxX = double.MinValue, maxY = double.MinValue, maxZ = double.MinValue;
            bool alguma = false;
            foreach (Wall w in daFileira)
            {
                BoundingBoxXYZ bb = w?.get_BoundingBox(null);
                // Walls without a bounding box are skipped. If none has one, the result is empty
                // and the document is not queried.
                if (bb == null) continue;
                minX = Math.Min(minX, bb.Min.X); maxX = Math.Max(maxX, bb.Max.X);
                minY = Math.Min(minY, bb.Min.Y); maxY = Math.Max(maxY, bb.Max.Y);
                minZ = Math.Min(minZ, bb.Min.Z); maxZ = Math.Max(maxZ, bb.Max.Z);
                alguma = true;
            }
            if (!alguma) return new List<Wall>();

            // Only X and Y are widened; the height stays the union of the walls' own boxes.
            XYZ min = new XYZ(minX - searchRadiusFeet, minY - searchRadiusFeet, minZ);
            XYZ max = new XYZ(maxX + searchRadiusFeet, maxY + searchRadiusFeet, maxZ);
            Outline outline = new Outline(min, max);
            BoundingBoxIntersectsFilter filter = new BoundingBoxIntersectsFilter(outline);

            FilteredElementCollector coletor = vista != null ? new FilteredElementCollector(doc, vista.Id) : new FilteredElementCollector(doc);
            return coletor.OfClass(typeof(Wall))
                .WherePasses(filter)
                .Cast<Wall>()
                .Where(w => excluir == null || !excluir.Contains(w.Id))
                .ToList();
        }

        /// <summary>
        /// Encontra o PONTO de interseção entre o eixo da referência e o eixo de cada parede
        /// candidata. Só retorna interseções que caem dentro do trecho da referência.
        ///
        /// pointToWall: mapa XYZ→Wall com a parede geradora de cada ponto.
        /// </summary>
        public static List<XYZ> FindIntersectionPoints(Wall referenceWall, IEnumerable<Wall> candidateWalls, out Dictionary<XYZ, Wall> pointToWall)
        {
            return FindIntersectionPoints(WallGeometryService.GetAxisLine(referenceWall), WallMetrics.HalfWidth(referenceWall), candidateWalls, out pointToWall);
        }

        /// <summary>
        /// Variante para eixos sintéticos (fileira) que já vêm com a meia-espessura da referência.
        /// </summary>
        public static List<XYZ> FindIntersectionPoints(Line refAxis, double refHalfWidth, IEnumerable<Wall> candidateWalls, out Dictionary<XYZ, Wall> pointToWall)
        {
            pointToWall = new Dictionary<XYZ, Wall>();
            List<XYZ> pontos = new List<XYZ>();

            XYZ aPonto = refAxis.GetEndPoint(0);
            XYZ bPonto = refAxis.GetEndPoint(1);
            // direcaoRef is unit, so t below is a distance in feet from the start of the axis.
            XYZ direcaoRef = (bPonto - aPonto).Normalize();
            double comprimentoRef = aPonto.DistanceTo(bPonto);

            foreach (Wall candidate in candidateWalls)
            {
                Line candidateAxis;
                try
                {
                    candidateAxis = WallGeometryService.GetAxisLine(candidate);
                }
                catch (Exception) // candidata sem eixo válido — pula
                {
                    continue;
                }

                XYZ cA = candidateAxis.GetEndPoint(0);
                XYZ cB = candidateAxis.GetEndPoint(1);
                XYZ direcaoCandidata = (cB - cA).Normalize();

                // Referência e candidata paralelas não têm interseção.
                double absDot = Math.Abs(direcaoCandidata.DotProduct(direcaoRef));
                // Walls within about 8° of the reference count as parallel and never yield a
                // point.
                if (absDot > ParallelDot) continue;

                double? tInfinita = IntersectInfiniteLines(aPonto, direcaoRef, cA, direcaoCandidata);
                if (!tInfinita.HasValue) continue;

                // Dentro do trecho da referência?
                if (tInfinita.Value < -Epsilon || tInfinita.Value > comprimentoRef + Epsilon) continue;

                XYZ ponto = aPonto + direcaoRef * tInfinita.Value;

                // O ponto precisa cair sobre o trecho da candidata, dentro das meias-espessuras.
                double tolerancia = refHalfWidth + WallMetrics.HalfWidth(candidate) + ExtraToleranceFeet;

                // For example, half widths of 0.25 and 0.25 give 0.58 ft. A wall whose line stops
                // at the reference's face, short of its axis, still counts.
                if (DistanceToSegment(ponto, cA, cB) > tolerancia) continue;

                // Points keep the order of the candidates, not their order along the axis. Two
                // walls meeting at the same spot each add a point.
                pontos.Add(ponto);
                pointToWall[ponto] = candidate;
            }

            return pontos;
        }

        /// <summary>
        /// Interseção paramétrica entre duas retas infinitas, ambas em Z=0.
        /// Retorna t tal que o ponto em reta_1 é origin + direção * t.
        /// </summary>
        private static double? IntersectInfiniteLines(XYZ origin, XYZ direction, XYZ otherOrigin, XYZ otherDirection)
        {
            // Only X and Y enter the cross products, so the Z of the inputs has no effect.
            double denom = Cross(direction, otherDirection);
            if (Math.Abs(denom) < Epsilon) return null; // paralelas

            XYZ dif = otherOrigin - origin;
            // For example, origin (0,0) along (1,0) and other origin (5,-3) along (0,1) give t = 5
            // / 1 = 5, which is the point (5,0).
            return Cross(dif, otherDirection) / denom;
        }

        private static double DistanceToSegment(XYZ point, XYZ start, XYZ end)
        {
            double dx = end.X - start.X;
            double dy = end.Y - start.Y;
            double lenSq = dx * dx + dy * dy;
            if (lenSq < Epsilon) return Distance2D(point, start);

            double t = ((point.X - start.X) * dx + (point.Y - start.Y) * dy) / lenSq;
            // Clamping keeps the nearest point on the segment, so a point past an end measures to
            // that end.
            t = Math.Max(0.0, Math.Min(1.0, t));
            return Distance2D(point, new XYZ(start.X + dx * t, start.Y + dy * t, 0));
        }

        private static double Distance2D(XYZ a, XYZ b)
        {
            double dx = a.X - b.X;
            double dy = a.Y - b.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        private static double Cross(XYZ a, XYZ b) => a.X * b.Y - a.Y * b.X;
    }
}
