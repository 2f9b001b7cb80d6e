using AutoDimension.Core;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AutoDimension.Geometry
{
    /// <summary>
    /// Geometria de paredes: descobrir o eixo, achar referências (faces de extremo, faces laterais,
    /// planos paramétricos, arestas verticais) e calcular o ponto de cotagem de cada referência.
    /// Para os extremos a prioridade é: face planar de extremo da própria parede, depois paredes
    /// vizinhas unidas ao extremo e, por último, a aresta vertical do canto.
    /// </summary>
    public static class WallGeometryService
    {
        /// <summary>Produto escalar mínimo para considerar uma face de extremo alinhada ao eixo.</summary>
        private const double EndFaceMinDot = 0.99;
        /// <summary>Produto escalar exigido para a direção de referência ser considerada
        /// perpendicular à face (e para uma aresta ser considerada vertical).</summary>
        private const double PerpendicularMinDot = 0.99;
        /// <summary>Limiar do produto escalar para considerar que a normal da face planar é
        /// paralela à direção de referência.</summary>
        private const double RevitParallelDot = 0.99996;

        // Índices de plano paramétrico usados na representação estável da referência:
        private const int PlaneIndexWallCenterline = 1;   // eixo da parede
        private const int PlaneIndexCoreFaceA = 2;   // face do núcleo (um lado)
        private const int PlaneIndexCoreFaceB = 3;   // face do núcleo (outro lado)
        private const int PlaneIndexCoreCenter = 4;   // centro do núcleo
        // =================================================================
        // O eixo da parede como linha reta. Parede curva devolve a corda entre os extremos.
        // =================================================================
        public static Line GetAxisLine(Wall wall)
        {
            // Walls placed without a location curve cannot give an axis. IsPerpendicularTo turns
            // this exception into false.
            LocationCurve lc = wall.Location as LocationCurve;
            if (lc == null)
                throw new InvalidOperationException("Parede sem LocationCurve válida.");
            if (lc.Curve is Line line)
                return line;
            Curve curva = lc.Curve;
            if (curva == null)
                throw new InvalidOperationException("Parede sem curva de eixo legível.");
            // For a curved wall, the chord between the two end points stands in for the axis.
            XYZ a = curva.GetEndPoint(0);
            XYZ b = curva.GetEndPoint(1);
            // Coincident end points, as on a closed curve, leave no chord. This stops before
            // Line.CreateBound.
            if (a.DistanceTo(b) < 1e-6)
                throw new InvalidOperationException("Parede fechada (extremos coincidentes) não tem corda para cotar.");
            return Line.CreateBound(a, b);
        }
        // =================================================================
        // Extremos de cota. Para cada extremo tenta, em ordem:
        // 1) Face planar da própria parede cuja normal é paralela ao eixo e que está
        //    a no máximo 25% do comprimento do extremo (cada face usada só uma vez).
        // 2) Candidatos das paredes vizinhas unidas ao extremo.
        // 3) Aresta vertical do canto (último recurso).
        // =================================================================
        public static List<PointCandidate> GetEndPointCandidates(Wall wall, Document doc, View view, WallReferenceMode mode)
        {
            List<PointCandidate> resultado = new List<PointCandidate>();
            Line axisE0E1 = GetAxisLine(wall);
            XYZ axis = (axisE0E1.GetEndPoint(1) - axisE0E1.GetEndPoint(0)).Normalize();
            // Faces planares de extremo, em geometria de detalhe alto e com referências calculadas.
            Options op = new Options
            {
                ComputeReferences = true,
                DetailLevel = ViewDetailLevel.Fine,
            };
            GeometryElement ge = wall.get_Geometry(op);
            List<PlanarFace> endFaces = new List<PlanarFace>();
            foreach (GeometryObject gob in ge)
            {
                Solid solid = gob as Solid;
                if (solid == null || solid.Faces.IsEmpty) continue;
                foreach (Face face in solid.Faces)
                {
                    PlanarFace pf = face as PlanarFace;
                    if (pf == null) continue;
                    // Ignora faces de topo e base (normal com componente Z relevante).
                    if (Math.Abs(pf.FaceNormal.Z) > 0.1) continue;
                    // Abs makes end faces at both ends pass, whichever way their normals point.
                    double dot = Math.Abs(pf.FaceNormal.DotProduct(axis));
                    if (dot >= RevitParallelDot)
                        endFaces.Add(pf);
                }
            }
            // Cada face de extremo só pode ser usada por um dos extremos.
            List<PlanarFace> usedFaces = new List<PlanarFace>();
            // Distância máxima aceita entre o extremo e o plano da face: 25% do comprimento da parede.
            double maxPlaneDistance = axisE0E1.Length * 0.25;
            for (int i = 0; i < 2; i++)
            {
                XYZ endPoint = axisE0E1.GetEndPoint(i);
                // Primeiro: face planar de extremo mais próxima, dentro da distância máxima.
                PlanarFace face = endFaces
                    .Where(pf => !usedFaces.Contains(pf))
                    .Where(pf => DistanceToFacePlane(pf, endPoint) <= maxPlaneDistance)
                    .OrderBy(pf => DistanceToFacePlane(pf, endPoint))
                    .FirstOrDefault();
                if (face != null)
                {
                    usedFaces.Add(face);
                    resultado.Add(new PointCandidate(
                        endPoint,
                        face.Reference,
                        i == 0 ? "extremo inicial" : "extremo final"));
                    continue;
                }
                // Depois: paredes vizinhas unidas ao extremo.
                List<PointCandidate> vizinhas = GetJoinedNeighborCandidates(wall, doc, view, i, endPoint, axis, mode);
                // Neighbour candidates are added as returned, so one end can contribute more than
                // one candidate.
                if (vizinhas.Count > 0)
                {
                    resultado.AddRange(vizinhas);
                    continue;
                }
                // Último recurso: aresta vertical do canto.
                string fonte = i == 0 ? "extremo inicial" : "extremo final";
                PointCandidate aresta = GetVerticalEdgeCandidate(wall, endPoint, fonte + " (aresta do canto)");
                // If every route fails, this end adds nothing, so the list can hold fewer than two
                // entries.
                if (aresta != null) resultado.Add(aresta);
            }
            return resultado;
        }
        /// <summary>
        /// Candidatos da primeira parede vizinha unida a este extremo que fornecer algum.
        /// </summary>
        private static List<PointCandidate> GetJoinedNeighborCandidates(Wall wall, Document doc, View view, int endIndex, XYZ endPoint, XYZ axisDirection, WallReferenceMode mode)
        {
            List<PointCandidate> resultado = new List<PointCandidate>();
            LocationCurve lc = wall.Location as LocationCurve;
            if (lc == null) return resultado;
            ElementArray vizinhas;
            // The join index uses the same 0/1 numbering as the axis end points. If the query
            // throws, the wall is treated as having no neighbours.
            try { vizinhas = lc.get_ElementsAtJoin(endIndex); }
            catch { return resultado; }
            string fonte = endIndex == 0 ? "extremo inicial" : "extremo final";
            // Só paredes unidas (diferentes da própria) entram.
            foreach (Element el in vizinhas)
            {
                Wall outra = el as Wall;
                if (outra == null || outra.Id == wall.Id) continue;
                var candidatosDaVizinha = GetWallCandidatesAtPoint(doc, view, outra, endPoint, axisDirection,
                    mode, $"{fonte} unido à parede Id {outra.Id}");
                // Only the first neighbour that yields candidates is used, and later joined walls
                // are not tried.
                if (candidatosDaVizinha.Count > 0)
                    return candidatosDaVizinha;
            }
            return resultado;
        }
        private static double DistanceToFacePlane(PlanarFace face, XYZ point)
        {
            XYZ toPoint = point - face.Origin;
            // Abs gives the same distance on either side of the face.
            return Math.Abs(toPoint.DotProduct(face.FaceNormal));
        }
        /// <summary>
        /// Um ou mais candidatos para um ponto de uma parede. Prioridade:
        /// planos paramétricos (conforme o modo) → faces laterais → arestas verticais (quando as
        /// faces estão fora do esquadro) → varredura de face perto do ponto.
        /// </summary>
        /// <param name="refAxisDirection">Direção da cota; as referências devem ser perpendiculares a ela.</param>
        public static List<PointCandidate> GetWallCandidatesAtPoint(Document doc, View view, Wall wall, XYZ approxPoint, XYZ refAxisDirection, WallReferenceMode mode, string sourceDescription)
        {
            var lista = new List<PointCandidate>();
            // Modos paramétricos (faces do núcleo, eixo, centro do núcleo): se não derem
            // nenhum candidato, segue para as faces laterais.
            if (mode != WallReferenceMode.WallFaces)
            {
                lista.AddRange(GetPlaneCandidates(doc, wall, approxPoint, refAxisDirection, mode, sourceDescription));
                // An early return keeps parametric and face references from mixing in one list.
                if (lista.Count > 0) return lista;
            }
            // Faces laterais da parede, projetando o ponto no plano de cada face.
            int facesForaDoEsquadro = 0;
            foreach (Reference sideFace in GetSideFaceReferences(wall))
            {
                PlanarFace face = ResolvePlanarFace(doc, sideFace);
                if (face == null) continue;
                double facePerpendicular = Math.Abs(face.FaceNormal.DotProduct(refAxisDirection));
                // A dot below 0.99 means the face is more than about 8.1° from square, and it is
                // dropped without being counted.
                if (facePerpendicular < PerpendicularMinDot)
                    continue; // torta demais: ignorada
                // A dot between 0.99 and 0.99996 means the face is roughly 0.5° to 8.1° off
                // square. It is not used, but it is counted so the corner-edge route below can
                // run.
                if (facePerpendicular < RevitParallelDot)
                {
                    facesForaDoEsquadro++;
                    continue;
                }
                XYZ projected = ProjectOntoFacePlane(face, approxPoint);
                lista.Add(new PointCandidate(projected, sideFace, sourceDescription + " (face)"));
            }
            // Faces levemente fora do esquadro: usa as duas arestas verticais mais próximas, num alcance
            // da largura da parede mais 150 mm.
            if (lista.Count == 0 && facesForaDoEsquadro > 0)
            {
                // The reach is the full wall width plus 0.492 ft. A 0.5 ft wall gives 0.992 ft.
                double comprimentoCorrigido = WallMetrics.HalfWidth(wall) * 2.0
                    + 0.49212598425196846; // 150 mm em pés
                lista.AddRange(GetNearestVerticalEdges(wall, approxPoint, 2, comprimentoCorrigido,
                    sourceDescription + " (aresta do canto, face fora do esquadro)"));
                // This return also skips the scan fallback below, even when no edges were found.
                // If any face was counted as slightly off square, the scan never runs.
                return lista;
            }
            // Último recurso: face perto do ponto, aceita só se for perpendicular à direção da cota.
            if (lista.Count == 0)
            {
                Reference fb = GetFaceReferenceNearPoint(doc, view, wall, approxPoint, refAxisDirection);
                PlanarFace fbFace = fb != null ? ResolvePlanarFace(doc, fb) : null;
                // The tolerance here is the looser 0.99, not the 0.99996 used for side faces.
                if (fbFace != null && Math.Abs(fbFace.FaceNormal.DotProduct(refAxisDirection)) >= PerpendicularMinDot)
                {
                    // The point is approxPoint as given, not projected onto the face.
                    lista.Add(new PointCandidate(approxPoint, fb, sourceDescription + " (fallback varredura)"));
                }
            }
            return lista;
        }
        // =================================================================
        // Referências paramétricas da parede.
        //  - Faces do núcleo: dois planos, um de cada lado.
        //  - Eixo ou centro do núcleo: um plano único.
        // Só valem para parede perpendicular à direção da cota.
        // =================================================================
        private static List<PointCandidate> GetPlaneCandidates(Document doc, Wall wall, XYZ approxPoint, XYZ refAxisDirection, WallReferenceMode mode, string sourceDescription)
        {
            List<PointCandidate> lista = new List<PointCandidate>();
            // A wall that is not perpendicular, or that has no readable axis, gives no parametric
            // candidates. The caller then falls through to the side faces.
            if (!IsPerpendicularTo(wall, refAxisDirection)) return lista;
            if (mode == WallReferenceMode.CoreFaces)
            {
                double metade = WallMetrics.HalfWidth(wall);
                (int indice, XYZ pt)[] planos = new[] {
                    (PlaneIndexCoreFaceA, approxPoint - refAxisDirection * metade),
                    (PlaneIndexCoreFaceB, approxPoint + refAxisDirection * metade),
                };
                foreach (var p in planos)
                {
                    Reference plano = GetPlaneReference(doc, wall, p.indice);
                    if (plano == null) continue;
                    // O ponto de cota é o ponto aproximado projetado na face do núcleo; sem face
                    // resolvida, usa o ponto deslocado de meia largura.
                    PlanarFace pf = ResolvePlanarFace(doc, plano);
                    // When the face cannot be resolved, the point falls half the width either side
                    // of approxPoint along the dimension direction.
                    XYZ cotaPt = pf != null ? ProjectOntoFacePlane(pf, approxPoint) : p.pt;
                    lista.Add(new PointCandidate(cotaPt, plano, sourceDescription + " (face do núcleo)"));
                }
                return lista;
            }
            // Eixo ou centro do núcleo: 1 plano único, o ponto é o próprio ponto aproximado.
            int indiceEmJogo = (mode == WallReferenceMode.CoreCenter)
                ? PlaneIndexCoreCenter
                : PlaneIndexWallCenterline;
            Reference plane = GetPlaneReference(doc, wall, indiceEmJogo);
            if (plane != null)
            {
                string label = (mode == WallReferenceMode.CoreCenter) ? "centro do núcleo" : "eixo";
                lista.Add(new PointCandidate(approxPoint, plane, sourceDescription + " (" + label + ")"));
            }
            return lista;
        }
        /// <summary>
        /// Verdadeiro se o eixo da parede é perpendicular à direção (dentro da tolerância de
        /// PerpendicularMinDot). Parede sem eixo legível devolve falso.
        /// </summary>
        private static bool IsPerpendicularTo(Wall wall, XYZ direction)
        {
            Line line;
            try { line = GetAxisLine(wall); }
            catch (Exception) { return false; }
            XYZ axis = (line.GetEndPoint(1) - line.GetEndPoint(0)).Normalize();
            // sqrt(1 − 0.99²) = sqrt(0.0199) ≈ 0.141. The axis therefore passes when it is within
            // about 8.1° of perpendicular to the direction.
            double minAbsDot = Math.Sqrt(1.0 - PerpendicularMinDot * PerpendicularMinDot);
            return Math.Abs(axis.DotProduct(direction)) < minAbsDot;
        }
        /// <summary>
        /// Plano paramétrico pela representação estável "UniqueId:índice:SURFACE"; null se não
        /// existir ou não pertencer à parede.
        /// </summary>
        private static Reference GetPlaneReference(Document doc, Wall wall, int index)
        {
            try
            {
                // Any exception from parsing, such as an index the wall does not expose, becomes
                // null.
                Reference r = Reference.ParseFromStableRepresentation(doc,
                    wall.UniqueId + ":" + index + ":SURFACE");
                // A parsed reference belonging to another element is rejected.
                return (r != null && r.ElementId == wall.Id) ? r : null;
            }
            catch (Exception) { return null; }
        }
        /// <summary>Faces laterais da parede, exterior e interior.</summary>
        private static List<Reference> GetSideFaceReferences(Wall wall)
        {
            List<Reference> lista = new List<Reference>();
            foreach (ShellLayerType t in new[] { ShellLayerType.Exterior, ShellLayerType.Interior })
            {
                try
                {
                    IList<Reference> faces = HostObjectUtils.GetSideFaces(wall, t);
                    // Null entries are dropped. A layer type that throws just adds no faces.
                    if (faces != null) lista.AddRange(faces.Where(r => r != null));
                }
                catch { }
            }
            return lista;
        }
        /// <summary>Aresta vertical da parede cuja base é a mais próxima do extremo, em planta.</summary>
        public static PointCandidate GetVerticalEdgeAt(Wall wall, XYZ endPoint, string source)
        {
            return GetVerticalEdgeCandidate(wall, endPoint, source);
        }
        private static PointCandidate GetVerticalEdgeCandidate(Wall wall, XYZ endPoint, string source)
        {
            Options op = new Options
            {
                ComputeReferences = true,
                DetailLevel = ViewDetailLevel.Fine,
            };
            GeometryElement ge = wall.get_Geometry(op);
            if (ge == null) return null;
            Reference melhor = null;
            XYZ melhorTopo = null;
            double melhorDist = double.MaxValue;
            foreach (GeometryObject gob in ge)
            {
                Solid solid = gob as Solid;
                if (solid == null || solid.Edges.IsEmpty) continue;
                foreach (Edge edge in solid.Edges)
                {
                    if (edge.Reference == null) continue;
                    Line linha = edge.AsCurve() as Line;
                    if (linha == null) continue;
                    XYZ dir = (linha.GetEndPoint(1) - linha.GetEndPoint(0)).Normalize();
                    // An edge counts as vertical when its direction is within about 8.1° of the Z
                    // axis.
                    if (Math.Abs(dir.Z) < PerpendicularMinDot) continue; // só vertical
                    // Distância em planta do primeiro ponto da aresta ao extremo.
                    XYZ pBot = linha.GetEndPoint(0);
                    // Only plan distance is compared, so which end of the edge comes first does
                    // not matter.
                    double d = new XYZ(pBot.X - endPoint.X, pBot.Y - endPoint.Y, 0).GetLength();
                    if (d < melhorDist)
                    {
                        melhorDist = d;
                        melhor = edge.Reference;
                        // Posição da aresta em planta, na altura do extremo.
                        melhorTopo = new XYZ(pBot.X, pBot.Y, endPoint.Z);
                    }
                }
            }
            return melhor == null ? null : new PointCandidate(melhorTopo, melhor, source);
        }
        /// <summary>
        /// Para parede curva (eixo em arco): calcula onde a linha cruza o arco do eixo e, em cada
        /// cruzamento, pega as arestas verticais próximas. Ordenadas ao longo da direção da cota,
        /// a primeira e a última viram dois candidatos, desde que estejam a pelo menos 15 mm uma
        /// da outra. Parede não curva ou erro devolve lista vazia.
        /// </summary>
        public static List<PointCandidate> GetCurvedWallCrossing(Wall wall, Line linha, XYZ direcaoCota, string source)
        {
            List<PointCandidate> resultado = new List<PointCandidate>();
            try
            {
                LocationCurve lc = wall.Location as LocationCurve;
                Arc ar = (lc != null) ? lc.Curve as Arc : null;
                if (lc == null || ar == null) return resultado;
                var pontos = new List<XYZ>();
                {
                    XYZ c = ar.Center;
                    double r = ar.Radius;
                    XYZ p0 = linha.GetEndPoint(0);
                    XYZ p1 = linha.GetEndPoint(1);
                    double cx = p1.X - p0.X, cy = p1.Y - p0.Y;
                    double lx = p0.X - c.X, ly = p0.Y - c.Y;
                    double A = cx * cx + cy * cy;
                    double B = 2.0 * (lx * cx + ly * cy);
                    double C = lx * lx + ly * ly - r * r;
                    // This solves |p0 + t·(p1 − p0) − center|² = r² in plan, with t as the line
                    // parameter. The line's Z values are ignored.
                    double disc = B * B - 4.0 * A * C;
                    // A is the squared length of the line in plan, so a zero-length line gives A
                    // near zero and is rejected. A negative discriminant means the line misses the
                    // axis circle.
                    if (A < 1e-12 || disc < 0) return resultado;
                    double sq = System.Math.Sqrt(disc);
                    foreach (double t in new[] { (-B - sq) / (2.0 * A), (-B + sq) / (2.0 * A) })
                    {
                        // The range allows t slightly outside 0..1, so a crossing just past either
                        // end of the line, by up to 1% of its length, still counts.
                        if (t < -0.01 || t > 1.01) continue;
                        XYZ pt = new XYZ(p0.X + t * cx, p0.Y + t * cy, ar.GetEndPoint(0).Z);
                        // Project works on the bounded arc, so a point on the full circle outside
                        // the arc's span lies farther than 0.2 ft from it and is dropped.
                        var ir = ar.Project(pt);
                        if (ir == null || ir.Distance > 0.2) continue;
                        pontos.Add(pt);
                    }
                }
                // Four half-widths make two wall widths. For a half-width of 0.33 ft the reach is
                // 1.32 + 1.64 = 2.96 ft.
                double alcance = WallMetrics.HalfWidth(wall) * 4.0 + 1.6404199475065617; // largura x2 mais 500 mm, em pés
                foreach (XYZ p in pontos)
                {
                    EstatisticaDeCurvas.Encontros++;
                    var arestasLocais = GetVerticalEdgesNear(wall, p, alcance, source);
                    if (arestasLocais.Count < 2)
                    {
                        EstatisticaDeCurvas.SemArestas++;
                        continue; // precisa de ao menos duas arestas verticais próximas
                    }
                    // Each edge is sorted by its signed offset from the crossing along the
                    // dimension direction in plan. The first and last edges are the outermost on
                    // each side.
                    var ordenadasPelaCota = arestasLocais
                        .OrderBy(a => (a.Point.X - p.X) * direcaoCota.X + (a.Point.Y - p.Y) * direcaoCota.Y)
                        .ToList();
                    PointCandidate ladoB = ordenadasPelaCota.First();
                    PointCandidate ladoA = ordenadasPelaCota.Last();
                    // Se as arestas extremas estão praticamente no mesmo ponto ao longo da cota,
                    // não há dois lados a cotar.
                    double menorDist = System.Math.Abs((ladoA.Point.X - ladoB.Point.X) * direcaoCota.X
                        + (ladoA.Point.Y - ladoB.Point.Y) * direcaoCota.Y);
                    // Two outer edges closer than 0.049 ft along the dimension would both land at
                    // one dimension position.
                    if (menorDist < 0.049212598425196846) // 15 mm em pés
                    {
                        EstatisticaDeCurvas.MesmaFace++;
                        continue;
                    }
                    EstatisticaDeCurvas.ComMarcas++;
                    // Each accepted crossing adds a pair, always in the order low side then high
                    // side along direcaoCota.
                    resultado.Add(ladoB);
                    resultado.Add(ladoA);
                }
            }
            catch (Exception) { return new List<PointCandidate>(); }
            return resultado;
        }
        /// <summary>Arestas verticais da parede cuja base está, em planta, dentro do alcance do ponto,
        /// ordenadas pela distância. Arestas coincidentes em planta (menos de 0,003 pé) entram uma só vez.</summary>
        public static List<PointCandidate> GetVerticalEdgesNear(Wall wall, XYZ point, double alcancePes, string source)
        {
            List<(double dist, XYZ pt, Reference outra)> mediados = new List<(double, XYZ, Reference)>();
            try
            {
                Options op = new Options
                {
                    ComputeReferences = true,
                    DetailLevel = ViewDetailLevel.Fine,
                };
                GeometryElement ge = wall.get_Geometry(op);
                if (ge == null) return new List<PointCandidate>();
                foreach (GeometryObject gob in ge)
                {
                    Solid solid = gob as Solid;
                    if (solid == null || solid.Edges.IsEmpty) continue;
                    foreach (Edge edge in solid.Edges)
                    {
                        if (edge.Reference == null) continue;
                        Line linha = edge.AsCurve() as Line;
                        if (linha == null) continue;
                        XYZ dir = (linha.GetEndPoint(1) - linha.GetEndPoint(0)).Normalize();
                        if (Math.Abs(dir.Z) < PerpendicularMinDot) continue;
                        XYZ canto = linha.GetEndPoint(0);
                        double d = new XYZ(canto.X - point.X, canto.Y - point.Y, 0).GetLength();
                        if (d > alcancePes) continue; // fora do alcance
                        // Dedup por posição em planta.
                        bool ja = mediados.Any(t => new XYZ(t.pt.X - canto.X, t.pt.Y - canto.Y, 0).GetLength() < 0.003);
                        if (!ja) mediados.Add((d, canto, edge.Reference));
                    }
                }
            }
            catch (Exception) { return new List<PointCandidate>(); }
            // Results are sorted nearest first, and each point takes the Z of the query point.
            return mediados.OrderBy(t => t.dist).Select(t => new PointCandidate(new XYZ(t.pt.X, t.pt.Y, point.Z), t.outra, source)).ToList();
        }
        /// <summary>
        /// As 'quantas' arestas verticais da parede mais próximas de 'point', dentro do alcance
        /// (dedup por posição em planta). Pedindo duas, exige que estejam à distância da largura
        /// da parede, com tolerância de 15%; do contrário devolve lista vazia.
        /// </summary>
        public static List<PointCandidate> GetNearestVerticalEdges(Wall wall, XYZ point, int quantas, double alcancePes, string source)
        {
            List<(double dist, XYZ pt, Reference outra)> mediados = new List<(double, XYZ, Reference)>();
            try
            {
                Options op = new Options
                {
                    ComputeReferences = true,
                    DetailLevel = ViewDetailLevel.Fine,
                };
                GeometryElement ge = wall.get_Geometry(op);
                if (ge == null) return new List<PointCandidate>();
                foreach (GeometryObject gob in ge)
                {
                    Solid solid = gob as Solid;
                    if (solid == null || solid.Edges.IsEmpty) continue;
                    foreach (Edge edge in solid.Edges)
                    {
                        if (edge.Reference == null) continue;
                        Line linha = edge.AsCurve() as Line;
                        if (linha == null) continue;
                        XYZ dir = (linha.GetEndPoint(1) - linha.GetEndPoint(0)).Normalize();
                        if (Math.Abs(dir.Z) < PerpendicularMinDot) continue; // só vertical
                        XYZ canto = linha.GetEndPoint(0);
                        double d = new XYZ(canto.X - point.X, canto.Y - point.Y, 0).GetLength();
                        bool ja = mediados.Any(t => new XYZ(t.pt.X - canto.X, t.pt.Y - canto.Y, 0).GetLength() < 0.003);
                        if (!ja) mediados.Add((d, canto, edge.Reference));
                    }
                }
            }
            catch (Exception) { return new List<PointCandidate>(); }
            // As mais próximas dentro do alcance. Com duas, a distância entre elas deve bater com a
            // largura da parede; se não bater, as arestas não são dos dois lados desta parede.
            var duas = mediados.Where(t => t.dist <= alcancePes).OrderBy(t => t.dist).Take(quantas).ToList();
            if (quantas == 2)
            {
                if (duas.Count != 2) return new List<PointCandidate>();
                double entre = new XYZ(duas[0].pt.X - duas[1].pt.X, duas[0].pt.Y - duas[1].pt.Y, 0).GetLength();
                double meia = WallMetrics.HalfWidth(wall) * 2.0;
                // The variable holds the full width, not half. A 0.5 ft wall accepts a gap of
                // 0.425 to 0.575 ft. With a width of about zero, the check is skipped.
                if (meia > 1e-6 && (entre < meia * 0.85 || entre > meia * 1.15))
                    return new List<PointCandidate>();
            }
            return duas.Select(t => new PointCandidate(new XYZ(t.pt.X, t.pt.Y, point.Z), t.outra, source)).ToList();
        }
        /// <summary>Projeta um ponto no plano da face.</summary>
        private static XYZ ProjectOntoFacePlane(PlanarFace face, XYZ point)
        {
            // FaceNormal is a unit vector, so dist is the signed distance from the plane.
            double dist = (point - face.Origin).DotProduct(face.FaceNormal);
            return point - face.FaceNormal * dist;
        }
        /// <summary>Face planar apontada pela referência, ou null.</summary>
        private static PlanarFace ResolvePlanarFace(Document doc, Reference reference)
        {
            Element el = doc.GetElement(reference);
            if (el == null) return null;
            // The cast gives null for non-planar faces and for edge references.
            return el.GetGeometryObjectFromReference(reference) as PlanarFace;
        }
        /// <summary>
        /// Referência de face da parede perto do ponto. Em vista 3D lança um raio horizontal
        /// contra a parede e devolve a face atingida mais próxima; senão (ou sem acerto), devolve
        /// a face planar não horizontal mais próxima do ponto na geometria de detalhe alto.
        /// </summary>
        public static Reference GetFaceReferenceNearPoint(Document doc, View view, Wall candidateWall, XYZ approxPoint, XYZ refAxisDirection)
        {
            // This is the dimension direction flattened to plan. The ray runs along it, across
            // the wall, and meets the faces perpendicular to the dimension.
            XYZ refAxis = new XYZ(refAxisDirection.X, refAxisDirection.Y, 0).Normalize();
            // ReferenceIntersector só funciona em View3D.
            View3D view3d = view as View3D;
            if (view3d != null)
            {
                // Only the candidate wall is hit-tested, so other elements never block or return a
                // face.
                var intersector = new ReferenceIntersector(new List<ElementId> { candidateWall.Id }, FindReferenceTarget.Face, view3d);
                // O raio começa 5 pés antes do ponto, na direção da cota, elevado
                // pelo deslocamento de wallMidHeightOffset.
                XYZ castOrigin = approxPoint + refAxis * -5.0 + new XYZ(0, 0, wallMidHeightOffset(candidateWall));
                IList<ReferenceWithContext> hits = intersector.Find(castOrigin, refAxis);
                // The smallest Proximity is the hit closest to the ray origin.
                var hit = hits.Where(h => h.GetReference() != null).OrderBy(h => h.Proximity).FirstOrDefault();
                if (hit != null) return hit.GetReference();
            }
            // Alternativa: face planar não horizontal mais próxima do ponto.
            Options op = new Options { ComputeReferences = true, DetailLevel = ViewDetailLevel.Fine };
            GeometryElement ge = candidateWall.get_Geometry(op);
            PlanarFace bestFace = null;
            double bestD = double.MaxValue;
            foreach (GeometryObject gob in ge)
            {
                Solid solid = gob as Solid;
                if (solid == null || solid.Faces.IsEmpty) continue;
                foreach (Face face in solid.Faces)
                {
                    PlanarFace pf = face as PlanarFace;
                    if (pf == null) continue;
                    if (Math.Abs(pf.FaceNormal.Z) > 0.1) continue;
                    // When Project fails, the face gets MaxValue and can never win. If every face
                    // fails, the result is null.
                    double d = pf.Project(approxPoint)?.Distance ?? double.MaxValue;
                    if (d < bestD) { bestD = d; bestFace = pf; }
                }
            }
            return bestFace?.Reference;
        }
        /// <summary>Metade da altura da parede (10 pés quando ausente), usada na altura da
        /// origem do raio.</summary>
        private static double wallMidHeightOffset(Wall wall)
        {
            // With no parameter or no value, 10.0 is used, so the ray rises 5 ft.
            Parameter p = wall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM);
            double h = (p != null && p.HasValue) ? p.AsDouble() : 10.0;
            return h / 2.0;
        }
    }
}
