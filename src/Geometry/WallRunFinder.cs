using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace AutoDimension.Geometry
{
    /// <summary>Uma carreira de paredes colineares: membros, eixo total e normal externa.</summary>
    public class WallRun
    {
        public List<Wall> Walls { get; }
        public Line Axis { get; }
        public XYZ Outward { get; }

        public WallRun(List<Wall> walls, Line axis, XYZ outward)
        {
            Walls = walls;
            Axis = axis;
            Outward = outward;
        }
    }

    /// <summary>
    /// Agrupa paredes em SEQUÊNCIAS (carreiras).
    ///
    /// Duas paredes pertencem à mesma carreira quando são colineares (dentro da soma
    /// das meias-espessuras mais uma folga) e:
    /// - estão no mesmo bloco de paredes fisicamente conectadas e o vão entre elas
    ///   não é atravessado por outra parede; ou
    /// - fora do mesmo bloco, o vão ao longo da linha não passa do limite — maior
    ///   quando as duas delimitam a mesma sala.
    /// </summary>
    public static class WallRunFinder
    {
        // Cos do ângulo máximo pra tratar duas paredes como "mesma linha".
        private const double ParallelDot = 0.9994; // ~2°
        // Folga lateral além das meias-espessuras.
        private const double ExtraToleranceFeet = 0.5;  // ~15 cm
        // Folga na conexão física entre duas paredes do mesmo bloco.
        private const double TouchExtraFeet = 0.25;     // ~7,6 cm
        private const double Epsilon = 1e-9;
        // Vão máximo ao longo do eixo entre paredes de blocos diferentes.
        private const double MaxGapAlongLineFeet = 13.1;   // ~4 m
        // Vão máximo quando as duas paredes delimitam a mesma sala.
        private const double MaxGapSharingRoomFeet = 49.2; // ~15 m

        /// <summary>
        /// Margem, em cada ponta do vão, para que o cruzamento de outra parede conte
        /// como travessia do vão.
        /// </summary>
        private const double TravessaMargemFeet = 0.16; // ~5 cm

        public static List<WallRun> FindRuns(IList<Wall> walls)
        {
            return FindRuns(walls, null);
        }

        public static List<WallRun> FindRuns(IList<Wall> walls, RoomBoundaryIndex rooms)
        {
            return FindRuns(walls, null, rooms);
        }

        /// <summary>
        /// Carreiras das <paramref name="walls"/>. As paredes de <paramref name="contexto"/>
        /// só entram na formação dos blocos e no teste de travessia; não viram carreira.
        /// </summary>
        public static List<WallRun> FindRuns(IList<Wall> walls, IList<Wall> contexto, RoomBoundaryIndex rooms)
        {
            int n = walls.Count;
            WallSegment[] segments = new WallSegment[n];
            // Null segments are kept so that index i still matches walls[i]; BuildRun reads the
            // walls by the same index.
            for (int i = 0; i < n; i++) segments[i] = ToSegment(walls[i]);

            var runs = new List<WallRun>();
            // Context walls never become runs, so walls without a straight axis are simply dropped
            // from them here.
            WallSegment[] contextoSegs = contexto == null
                ? new WallSegment[0]
                : contexto.Select(ToSegment).Where(s => s != null).ToArray();

            foreach (List<int> grupo in GroupSegments(segments, contextoSegs, rooms))
            {
                WallRun run = BuildRun(walls, segments, grupo);
                if (run != null) runs.Add(run);
            }
            return runs;
        }

        public static List<List<int>> GroupSegments(IList<WallSegment> segments, IRoomLink rooms)
        {
            return GroupSegments(segments, new WallSegment[0], rooms);
        }

        /// <summary>
        /// Índices dos <paramref name="segments"/> agrupados por carreira. Segmentos nulos
        /// ficam de fora.
        /// </summary>
        public static List<List<int>> GroupSegments(IList<WallSegment> segments, IList<WallSegment> contexto, IRoomLink rooms)
        {
            int n = segments.Count;
            var universo = new List<WallSegment>(segments);
            if (contexto != null) universo.AddRange(contexto);
            // Segments come first in the universe, so blocos[i] for i < n belongs to segments[i].
            // Context walls can still link two of them into one block.
            int[] blocos = BlocosConectados(universo);

            // Only the first n entries take part in the union, so context walls never appear in a
            // group.
            int[] parent = new int[n];
            for (int i = 0; i < n; i++) parent[i] = i;

            for (int i = 0; i < n; i++)
            {
                if (segments[i] == null) continue;
                for (int j = i + 1; j < n; j++)
                {
                    if (segments[j] == null) continue;
                    bool mesmoBloco = blocos[i] == blocos[j];
                    // The union makes grouping transitive: if A joins B and B joins C, then A and
                    // C share a run even when they would fail the test directly.
                    if (SameLine(segments[i], segments[j], rooms, mesmoBloco, universo))
                        Union(parent, i, j);
                }
            }

            var grupos = new Dictionary<int, List<int>>();
            for (int i = 0; i < n; i++)
            {
                if (segments[i] == null) continue;
                int raiz = Find(parent, i);
                if (!grupos.TryGetValue(raiz, out List<int> grupo))
                {
                    grupo = new List<int>();
                    grupos[raiz] = grupo;
                }
                grupo.Add(i);
            }
            // Each group holds its indices in ascending order, and no group is empty.
            return grupos.Values.ToList();
        }

        /// <summary>Quantidade de blocos conectados formados pelas paredes e pelo contexto.</summary>
        public static int ContaBlocos(IList<Wall> walls, IList<Wall> contexto)
        {
            var segments = new List<WallSegment>();
            foreach (Wall w in walls)
            {
                WallSegment s = ToSegment(w);
                if (s != null) segments.Add(s);
            }
            if (contexto != null)
            {
                foreach (Wall w in contexto)
                {
                    WallSegment s = ToSegment(w);
                    if (s != null) segments.Add(s);
                }
            }

            // Walls without a straight location line were dropped above, so they add no block of
            // their own.
            int[] blocos = BlocosConectados(segments);
            var distintos = new HashSet<int>();
            foreach (int bloco in blocos)
                if (bloco >= 0) distintos.Add(bloco);
            return distintos.Count;
        }

        /// <summary>
        /// Paredes do maior bloco conectado (a construção principal). Paredes sem eixo reto não
        /// formam bloco e ficam de fora, como em <see cref="ContaBlocos"/>.
        /// </summary>
        public static List<Wall> BlocoPrincipal(IList<Wall> walls)
        {
            var comSegmento = walls.Select(w => (Parede: w, Seg: ToSegment(w))).Where(p => p.Seg != null).ToList();
            int[] blocos = BlocosConectados(comSegmento.Select(p => p.Seg).ToList());
            if (blocos.Length == 0) return new List<Wall>();
            int maior = blocos.GroupBy(b => b).OrderByDescending(g => g.Count()).First().Key;
            return comSegmento.Where((p, i) => blocos[i] == maior).Select(p => p.Parede).ToList();
        }

        /// <summary>
        /// Bloco de cada segmento: paredes cujas pontas ficam a menos da soma das
        /// meias-espessuras (mais a folga de toque) pertencem ao mesmo bloco. Nulos recebem -1.
        /// </summary>
        private static int[] BlocosConectados(IList<WallSegment> segments)
        {
            int n = segments.Count;
            int[] parent = new int[n];
            for (int i = 0; i < n; i++) parent[i] = i;

            for (int i = 0; i < n; i++)
            {
                if (segments[i] == null) continue;
                for (int j = i + 1; j < n; j++)
                {
                    if (segments[j] == null) continue;
                    // For example, half widths of 0.33 and 0.25 give a limit of 0.83 ft.
                    double limite = segments[i].HalfWidth + segments[j].HalfWidth + TouchExtraFeet;
                    // Only endpoints are measured. Two walls that cross mid-span, with both ends
                    // far from the other wall, stay in separate blocks unless other walls join
                    // them.
                    if (DistanciaEntreSegmentos(segments[i], segments[j]) <= limite)
                        Union(parent, i, j);
                }
            }

            int[] blocos = new int[n];
            for (int i = 0; i < n; i++) blocos[i] = segments[i] == null ? -1 : Find(parent, i);
            return blocos;
        }

        /// <summary>Distância mínima ponta-a-segmento entre dois segmentos.</summary>
        private static double DistanciaEntreSegmentos(WallSegment a, WallSegment b)
        {
            double min = DistanciaPontoSegmento(a.Start, b);
            min = Math.Min(min, DistanciaPontoSegmento(a.End, b));
            min = Math.Min(min, DistanciaPontoSegmento(b.Start, a));
            min = Math.Min(min, DistanciaPontoSegmento(b.End, a));
            return min;
        }

        private static double DistanciaPontoSegmento(XYZ p, WallSegment s)
        {
            double dx = s.End.X - s.Start.X, dy = s.End.Y - s.Start.Y;
            double len2 = dx * dx + dy * dy;
            if (len2 < Epsilon) return p.DistanceTo(s.Start);
            double t = ((p.X - s.Start.X) * dx + (p.Y - s.Start.Y) * dy) / len2;
            // Clamping keeps the nearest point on the segment, so a point beyond an end measures
            // to that end.
            t = Math.Max(0.0, Math.Min(1.0, t));
            double px = p.X - (s.Start.X + t * dx), py = p.Y - (s.Start.Y + t * dy);
            return Math.Sqrt(px * px + py * py);
        }

        /// <summary>
        /// Verdadeiro quando o vão entre A e B (ao longo do eixo de A) é cruzado por
        /// outra parede do universo que passa de um lado ao outro da linha.
        /// </summary>
        private static bool VaoAtravessado(WallSegment a, WallSegment b,
            IList<WallSegment> universo)
        {
            if (universo == null) return false;
            XYZ origem = a.Start;
            XYZ dir = a.Direction;

            // Positions are measured along A's direction from A's start. A spans 0 to its length,
            // and B may lie on either side.
            double a1 = AoLongo(a.Start, origem, dir);
            double a2 = AoLongo(a.End,   origem, dir);
            double b1 = AoLongo(b.Start, origem, dir);
            double b2 = AoLongo(b.End,   origem, dir);
            double minA = Math.Min(a1, a2), maxA = Math.Max(a1, a2);
            double minB = Math.Min(b1, b2), maxB = Math.Max(b1, b2);
            if (minA <= maxB && minB <= maxA) return false;  // sem vão

            // fim1 is the end of whichever wall comes first along the axis, and fim2 is the start
            // of the other, so the gap is (fim1, fim2).
            double fim1 = maxA < minB ? maxA : maxB;
            double fim2 = maxA < minB ? minB : minA;

            // A parede só conta se as duas pontas ficam bem fora da faixa das paredes.
            double faixa = a.HalfWidth + b.HalfWidth + ExtraToleranceFeet;
            foreach (WallSegment w in universo)
            {
                // Matching by id also skips context copies of A or B.
                if (w == null || w.WallId == a.WallId || w.WallId == b.WallId) continue;
                double ladoIni = DoLado(w.Start, origem, dir);
                double ladoFim = DoLado(w.End,   origem, dir);
                // An end inside the band means the wall butts against or runs along the line
                // rather than crossing it.
                if (Math.Abs(ladoIni) <= faixa || Math.Abs(ladoFim) <= faixa) continue;
                if (ladoIni * ladoFim > 0.0) continue;   // não cruza a linha

                double s0 = AoLongo(w.Start, origem, dir);
                double s1 = AoLongo(w.End,   origem, dir);
                // This interpolates to the point where the side value reaches zero. The divisor is
                // never zero, because both ends lie beyond the band on opposite sides. For
                // example, sides -2 and 6 with along-axis values 10 and 14 give 10 + 4 × 0.25 =
                // 11.
                double cruzamento = s0 + (s1 - s0) * (-ladoIni / (ladoFim - ladoIni));
                // The crossing must fall inside the gap by at least 0.16 ft from each end. A wall
                // crossing right at a wall end does not split the run.
                if (cruzamento > fim1 + TravessaMargemFeet && cruzamento < fim2 - TravessaMargemFeet)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// This is the signed position of p along dir. dir must be unit, and Z is ignored.
        /// </summary>
        private static double AoLongo(XYZ p, XYZ origem, XYZ dir)
        {
            XYZ d = p - origem;
            return d.X * dir.X + d.Y * dir.Y;
        }

        /// <summary>
        /// This is the signed offset from the line: positive to the left of dir, negative to the
        /// right.
        /// </summary>
        private static double DoLado(XYZ p, XYZ origem, XYZ dir)
        {
            XYZ d = p - origem;
            return dir.X * d.Y - dir.Y * d.X;
        }

        private static bool SameLine(WallSegment a, WallSegment b, IRoomLink rooms, bool mesmoBloco,
            IList<WallSegment> universo)
        {
            // The absolute value lets walls drawn in opposite directions still count as the same
            // line.
            if (Math.Abs(a.Direction.DotProduct(b.Direction)) < ParallelDot)
                return false;

            // For example, half widths of 0.33 and 0.25 give a tolerance of 1.08 ft. It is
            // measured from B's start to A's infinite line.
            double tol = a.HalfWidth + b.HalfWidth + ExtraToleranceFeet;
            if (PerpendicularDistanceToLine(b.Start, a.Start, a.Direction) > tol)
                return false;

            // No mesmo bloco a linha continua enquanto o vão não for atravessado por outra parede.
            if (mesmoBloco) return !VaoAtravessado(a, b, universo);

            // Sharing a room widens the allowed gap from 13.1 ft to 49.2 ft. Without a room index,
            // the narrower limit always applies.
            double maxGap = (rooms != null && rooms.ShareRoom(a.WallId, b.WallId))
                ? MaxGapSharingRoomFeet
                : MaxGapAlongLineFeet;
            return GapAlongLine(a, b) <= maxGap;
        }

        /// <summary>Folga ao longo da linha entre os dois segmentos, 0 se sobrepõem.</summary>
        private static double GapAlongLine(WallSegment a, WallSegment b)
        {
            XYZ dAxis = a.Direction;
            XYZ origin = a.Start;
            double a0 = 0, a1 = (a.End - origin).DotProduct(dAxis);  // a.Start é a origem desta projeção
            double b0 = (b.Start - origin).DotProduct(dAxis);
            double b1 = (b.End - origin).DotProduct(dAxis);

            double lo1 = Math.Min(a0, a1), hi1 = Math.Max(a0, a1);
            double lo2 = Math.Min(b0, b1), hi2 = Math.Max(b0, b1);
            if (lo2 > hi1) return lo2 - hi1;   // B depois de A
            if (lo1 > hi2) return lo1 - hi2;   // B antes de A
            return 0.0;
        }

        /// <summary>Distância de um ponto à reta infinita definida por (lineOrigin,
        /// lineDirection). lineDirection precisa ser unitário.</summary>
        private static double PerpendicularDistanceToLine(XYZ point, XYZ lineOrigin, XYZ lineDirection)
        {
            XYZ v = point - lineOrigin;
            double cross = v.X * lineDirection.Y - v.Y * lineDirection.X;
            return Math.Abs(cross);
        }

        private static WallRun BuildRun(IList<Wall> walls, WallSegment[] segments, List<int> indices)
        {
            // The axis lies on the first wall's line; the other members are only projected onto
            // it, not averaged in.
            WallSegment first = segments[indices[0]];
            XYZ axisDir = first.Direction;
            XYZ origin = first.Start;
            double minProj = double.MaxValue, maxProj = double.MinValue;
            var members = new List<Wall>();
            XYZ outwardSum = XYZ.Zero;

            foreach (int idx in indices)
            {
                Wall w = walls[idx];
                members.Add(w);
                WallSegment seg = segments[idx];
                foreach (XYZ end in new XYZ[] { seg.Start, seg.End })
                {
                    // The projected endpoints give the run's extent. minProj is negative when a
                    // member lies before the first wall's start.
                    double p = (end - origin).DotProduct(axisDir);
                    if (p < minProj) minProj = p;
                    if (p > maxProj) maxProj = p;
                }

                // Normal externa: soma das Orientation das paredes, achatadas em planta.
                XYZ o = w.Orientation;
                if (o != null)
                {
                    XYZ on = new XYZ(o.X, o.Y, 0);
                    // Each wall adds one unit vector, so the majority decides the outward side,
                    // and opposite-facing walls cancel each other.
                    if (on.GetLength() > Epsilon) outwardSum = outwardSum + on.Normalize();
                }
            }

            // A group with no extent along the axis yields no run and is dropped by the caller.
            if (maxProj - minProj < Epsilon) return null;
            Line axis = Line.CreateBound(origin + axisDir * minProj, origin + axisDir * maxProj);

            XYZ outward = outwardSum.GetLength() > Epsilon
                ? outwardSum.Normalize()
                : new XYZ(-axisDir.Y, axisDir.X, 0).Normalize(); // fallback ambíguo

            return new WallRun(members, axis, outward);
        }

        private static WallSegment ToSegment(Wall wall)
        {
            // Only walls located by a straight line yield a segment; curved or unlocated walls
            // return null.
            if (!(wall.Location is LocationCurve lc)) return null;
            if (!(lc.Curve is Line line)) return null;
            XYZ p0 = Flatten(line.GetEndPoint(0));
            XYZ p1 = Flatten(line.GetEndPoint(1));
            XYZ v = p1 - p0;
            // A wall whose axis has zero length in plan returns null, since no direction can be
            // derived from it.
            if (v.GetLength() < Epsilon) return null;
            return new WallSegment
            {
                WallId = wall.Id.Value,
                HalfWidth = WallMetrics.HalfWidth(wall),
                Start = p0,
                End = p1,
                Direction = v.Normalize(),
            };
        }

        // Plano de trabalho 2D: tudo é projetado em Z=0.
        private static XYZ Flatten(XYZ point) => new XYZ(point.X, point.Y, 0);

        private static int Find(int[] parent, int index)
        {
            while (parent[index] != index)
            {
                // Path halving: each step points a node at its grandparent, which shortens later
                // searches.
                parent[index] = parent[parent[index]];
                index = parent[index];
            }
            return index;
        }

        private static void Union(int[] parent, int a, int b)
        {
            int ra = Find(parent, a);
            int rb = Find(parent, b);
            // The root of a absorbs the root of b; no rank is kept.
            if (ra != rb) parent[rb] = ra;
        }
    }
}
