/*
 * Adds dimensions to curved walls in one Revit view, measuring them against the straight walls in
 * the same input list. Create opens one transaction and runs CotarArco for each arc wall.
 * CotarArco finds where the straight walls meet the arc and picks a side face of each. It then
 * tries chained arc-length dimensions, then chords over the stretches those left uncovered, then a
 * radius dimension. Every new dimension is read back and deleted if its references or values do
 * not match the geometry. The radius bookkeeping lives in instance fields, so one instance keeps
 * it across Create calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using AutoDimension.Geometry;

namespace AutoDimension.Core
{
    /// <summary>
    /// Complementar automático de paredes arqueadas.
    ///
    /// Cota de arco entre as paredes RETAS que cruzam o arco (uma face por parede, alternando a face de
    /// SAÍDA de uma com a de ENTRADA da seguinte), corda nos trechos que ficaram sem cota de arco e cota
    /// de raio. Toda cota criada aqui é conferida (referências, valor e segmentos) e desfeita se falhar.
    /// </summary>
    public sealed class ArcDimensionService
    {
        private readonly Document _doc;
        private readonly View _view;
        private readonly DimensionSettings _settings;

        // Cosseno mínimo entre a reta e o raio do arco no cruzamento (45°).
        private const double MinRadialCos = 0.7071;

        // Folga de 15 cm entre a ponta da reta e o arco.
        private const double EndGapFeet = 0.49212598425196846;

        // Distância máxima (6 cm) entre o cruzamento e o arco.
        private const double SweepTolFeet = 0.19685039370078738;

        /// <summary>
        /// Because this is a compile-time false, pontasPorRaio below is always empty, and chaining
        /// starts from the straight-wall faces.
        /// </summary>
        private const bool UsarPontasDoArco = false; // só face estável; ponta aberta nunca é referência de cota.
        /// <summary>
        /// Keys are "x|y|r" strings on a 1 cm grid (see CotarRaio), so each centre-and-radius pair
        /// gets at most one radius dimension per service instance.
        /// </summary>
        private readonly HashSet<string> _raiosFeitos = new HashSet<string>();
        /// <summary>
        /// Count of radius dimensions placed per centre key; AfastarRaio writes it.
        /// </summary>
        private readonly Dictionary<string, int> _raiosPorCentro = new Dictionary<string, int>();
        /// <summary>
        /// Polar angles (radians, from Math.Atan2) of radius leaders already placed around each
        /// centre. AfastarRaio reads them to keep new leaders at least 25° away.
        /// </summary>
        private readonly Dictionary<string, List<double>> _angulosDosRaios = new Dictionary<string, List<double>>();

        public ArcDimensionService(Document doc, View view, DimensionSettings settings)
        {
            _doc = doc;
            _view = view;
            _settings = settings;
        }

        /// <summary>A parede é um arco?</summary>
        public static bool IsArcWall(Wall wall)
        {
            // Null-safe: a null wall, a non-curve location or a non-arc curve all give false.
            return wall?.Location is LocationCurve lc && lc.Curve is Arc;
        }

        /// <summary>
        /// Cota cada parede ARQUEADA, usando como referência as paredes RETAS da mesma lista.
        /// </summary>
        public BatchDimensionResult Create(IEnumerable<Wall> paredes)
        {
            // Nothing is done outside the transaction below, so an early return leaves the
            // document untouched and returns empty counters.
            var result = new BatchDimensionResult();
            // A null sequence is treated as empty, and null entries are dropped before any
            // Location access.
            var todas = (paredes?.Where(w => w != null) ?? Enumerable.Empty<Wall>()).ToList();
            var arqueadas = todas.Where(IsArcWall).ToList();
            if (arqueadas.Count == 0)
                return result;
            // If all three options are off there is nothing to create, so the transaction is never
            // opened.
            if (!_settings.IncludeArcLengths && !_settings.IncludeRadii && !_settings.IncludeChords)
                return result;

            // Only walls whose location curve is a Line can serve as references. Arc walls in the
            // list never reference each other.
            var retas = todas
                .Where(w => w.Location is LocationCurve lc && lc.Curve is Line)
                .ToList();

            // One transaction covers every arc, so all created and deleted dimensions are
            // committed together.
            using (var t = new Transaction(_doc, "Nivela - Cotar arcos"))
            {
                t.Start();
                foreach (var arcoParede in arqueadas)
                {
                    try
                    {
                        // A failure on one arc is turned into a diagnostic, and the loop goes on
                        // with the next arc. Changes that arc already made stay in the
                        // transaction.
                        CotarArco(arcoParede, retas, result);
                    }
                    catch (Exception ex)
                    {
                        result.Diagnostics.Add($"arco Id {arcoParede.Id.Value}: erro inesperado, sem cota de arco ({ex.Message})");
                    }
                }
                // Committed even when some arcs failed; their partial work is kept.
                t.Commit();
            }

            return result;
        }

        // ------------------------------------------------------------------
        // COTA DE ARCO
        // ------------------------------------------------------------------

        private void CotarArco(Wall arcoParede, List<Wall> retas, BatchDimensionResult result)
        {
            // Safe cast: Create only passes walls that IsArcWall accepted. The id and type name
            // are used only in diagnostic text.
            var arc = (Arc)((LocationCurve)arcoParede.Location).Curve;
            long idArco = arcoParede.Id.Value;
            string tipo = arcoParede.WallType?.Name ?? "?";

            // Cortina e empilhada não entregam faces laterais.
            if (arcoParede.CurtainGrid != null || arcoParede.IsStackedWall)
            {
                result.Diagnostics.Add($"arco Id {idArco}: parede do tipo '{tipo}' ({(arcoParede.CurtainGrid != null ? "cortina" : "empilhada")}) não entrega faces laterais, sem cota de arco.");
                return;
            }

            // Se JÁ EXISTE cota casada a ESTA parede, não faz segunda.
            if (_settings.ExistingDimensions == ExistingDimensionPolicy.SkipIfDimensioned && CotasQueReferenciam(idArco, false).Count > 0)
            {
                // SkipIfDimensioned looks at every dimension in the view, ours or not
                // (apenasNossas = false). One reference to this wall is enough to skip the whole
                // arc, chords and radius included.
                result.SkippedAlreadyDimensioned++;
                return;
            }

            // Substituir: apaga as nossas cotas desta parede, menos as lineares.
            if (_settings.ExistingDimensions == ExistingDimensionPolicy.Replace)
            {
                // Replace only removes dimensions that DimensionOwnership marks as ours. Linear
                // ones stay, so straight length dimensions on the same wall survive a re-run.
                // Failed deletes are ignored.
                foreach (var antiga in CotasQueReferenciam(idArco, true))
                {
                    try
                    {
                        if (antiga.DimensionShape == DimensionShape.Linear)
                            continue;
                        _doc.Delete(antiga.Id);
                        result.Deleted++;
                    }
                    catch (Exception) { }
                }
            }

            // Cruzamentos com cada reta: (parede, ponto no arco, posição no arco, tangente).
            var cruzamentos = new List<Cruzamento>();
            foreach (var reta in retas)
            {
                // Cruza returns null for walls that neither cross nor nearly touch the arc, that
                // meet it at more than 45° from the radial direction, or that fall outside its
                // sweep.
                var c = Cruza(arc, arcoParede, reta);
                if (c != null)
                    cruzamentos.Add(c.Value);
            }

            // T is the normalized arc parameter (0 to 1), so sorting puts the crossings in arc
            // order from start to end.
            cruzamentos = cruzamentos.OrderBy(c => c.T).ToList();

            // Praticamente o mesmo ponto é uma parede só.
            var bons = new List<Cruzamento>();
            // Crossings less than 0.002 of the arc's parameter range after the last kept one are
            // treated as the same wall. On a 20 ft arc that is about 0.04 ft, roughly 12 mm. The
            // first crossing of such a cluster is kept.
            foreach (var c in cruzamentos)
                if (bons.Count == 0 || c.T - bons[bons.Count - 1].T > 0.002)
                    bons.Add(c);
            cruzamentos = bons;

            // Faces de SAÍDA e de ENTRADA de cada parede cruzada.
            var faces = new List<(Cruzamento c, Reference sai, Reference entra)>();
            foreach (var c in cruzamentos)
            {
                // +1 picks the face whose normal points along the arc tangent, the side toward
                // higher T. -1 picks the face pointing back toward lower T.
                var ref1 = FaceVoltada(c.Parede, c.Tangente, +1); // face de SAÍDA
                var ref2 = FaceVoltada(c.Parede, c.Tangente, -1); // face de ENTRADA
                // A wall contributes only if both faces are found, so each entry in faces can
                // serve as the end or the middle of a chain.
                if (ref1 == null || ref2 == null)
                {
                    result.Diagnostics.Add($"arco Id {idArco}: parede Id {c.Parede.Id.Value} sem faces laterais legíveis, ignorada neste arco.");
                    continue;
                }
                faces.Add((c, ref1, ref2));
            }

            // Cilíndricas do arco.
            var arcFaces = FacesDoArco(arcoParede, arc);
            // The arc-length dimension needs a curved face of the arc wall to measure along.
            // Without one the arc gets no arc, chord or radius dimension, because the method
            // returns before CotarCordas and CotarRaio.
            if (arcFaces.Count == 0)
            {
                result.Diagnostics.Add($"arco Id {idArco}: o Revit não entregou face cilíndrica. Sem cota de arco.");
                return;
            }

            // Mesma folga das cotas de comprimento, com piso de 1 metro, pra a cota de arco não cruzar a parede.
            double halfW = WallMetrics.HalfWidth(arcoParede);
            // Dimension arc radius is the wall's centreline radius plus its half width plus the
            // offset, with the offset floored at 1000 mm (about 3.28 ft). Example: radius 5 ft,
            // half width 0.5 ft, setting 2 ft gives 5 + 0.5 + 3.28 = 8.78 ft.
            double raio = arc.Radius + halfW + Math.Max(_settings.DimensionOffsetFeet, 1000.0 / 304.8);

            int criadas = 0;
            var pontasPorRaio = UsarPontasDoArco
                ? PontasDoArco(arcoParede, arc)
                : new List<(double raio, Reference inicio, Reference fim)>();
            if (pontasPorRaio.Count > 0)
            {
                // Pontas do arco no raio da face, com as faces das retas do meio entre elas.
                double epsT = 500.0 / 304.8 / Math.Max(arc.Length, 1e-6);
                var meio = faces.Where(f => f.c.T > epsT && f.c.T < 1.0 - epsT).ToList();
                if (TentarCriar(arc, arcFaces, r => {
                    var bico = pontasPorRaio.OrderBy(p => Math.Abs(p.raio - r)).First();
                    if (Math.Abs(bico.raio - r) > 0.03) return null; // raio do bico fora do raio da cota: é outro arco
                    var seq = new List<(double t, int k, Reference r)> { (0.0, 0, bico.inicio), (1.0, 9, bico.fim) };
                    foreach (var p in meio) { seq.Add((p.c.T, 1, p.entra)); seq.Add((p.c.T, 2, p.sai)); }
                    return seq.OrderBy(i => i.t).ThenBy(i => i.k).Select(i => i.r).ToList();
                }, 0.0, 1.0, raio, idArco, result)) criadas = 1;
            }

            // ENCADEADO: da SAÍDA da primeira reta à ENTRADA da última, cada reta do meio pelas duas faces.
            var trechos = new List<(double de, double ate)>();
            // A chain needs at least two crossing walls, and runs only when arc lengths are
            // enabled.
            if (criadas == 0 && faces.Count >= 2 && _settings.IncludeArcLengths)
            {
                var cadeia = new List<Reference>();
                // Builds the sequence exit, (entry, exit)…, entry. With three walls A, B, C it
                // gives A.sai, B.entra, B.sai, C.entra. The wall thicknesses are dimension
                // segments too, and the result spans from the first wall's exit face to the last
                // one's entry face.
                for (int i = 0; i < faces.Count; i++)
                {
                    if (i > 0) cadeia.Add(faces[i].entra);
                    if (i < faces.Count - 1) cadeia.Add(faces[i].sai);
                }
                // The dimension arc runs from the first crossing's T to the last one's. The same
                // reference list is offered for every cylindrical face, since the lambda ignores
                // the face radius.
                if (TentarCriar(arc, arcFaces, _ => cadeia,
                                faces[0].c.T, faces[faces.Count - 1].c.T, raio, idArco, result))
                {
                    criadas = 1;
                    // Recorded as covered in T so that CotarCordas does not put a chord over the
                    // same stretch.
                    trechos.Add((faces[0].c.T, faces[faces.Count - 1].c.T));
                }

                // De duas em duas retas na ordem do arco: SAÍDA de uma à ENTRADA da seguinte.
                if (criadas == 0 && faces.Count > 2)
                {
                    // Fallback when the full chain fails: one dimension per neighbouring pair,
                    // each taken on its own. Some gaps can succeed while others fail, and only the
                    // successful ones are recorded in trechos.
                    for (int i = 0; i < faces.Count - 1; i++)
                    {
                        var par = new List<Reference> { faces[i].sai, faces[i + 1].entra };
                        if (TentarCriar(arc, arcFaces, _ => par,
                                        faces[i].c.T, faces[i + 1].c.T, raio, idArco, result))
                        {
                            criadas++;
                            trechos.Add((faces[i].c.T, faces[i + 1].c.T));
                        }
                    }
                }
            }

            // criadas counts arc-length dimensions only. Chords and the radius are reported by
            // their own methods.
            if (criadas == 0)
                result.Diagnostics.Add($"arco Id {idArco}: {faces.Count} parede(s) reta(s) cruza(m) o arco, sem cota de comprimento (precisa de 2 paredes e de valor válido do Revit).");
            else
                result.Diagnostics.Add($"arco Id {idArco}: {criadas} cota(s) de arco criada(s).");

            // Chords use every crossing that kept both faces, even walls whose arc-length
            // dimension failed. Only the T ranges in trechos are excluded.
            CotarCordas(arcoParede, arc, faces.Select(x => x.c).ToList(), trechos, result);

            // Raio após os arcos.
            CotarRaio(arcoParede, arc, result);
        }

        // ------------------------------------------------------------------
        // Corda nos trechos do arco sem cota de comprimento.
        // ------------------------------------------------------------------

        private void CotarCordas(Wall arcoParede, Arc arc, List<Cruzamento> cruzamentos, List<(double, double)> cobertos, BatchDimensionResult result)
        {
            // Marks are the two arc ends (T = 0 and 1) plus each crossing. Each pair of
            // neighbouring marks is one stretch, and a chord is tried on every stretch not inside
            // a successful arc-length range.
            if (!_settings.IncludeChords) return;
            long idArco = arcoParede.Id.Value;
            var marcas = new List<Marca>() { MarcaDaPonta(arcoParede, arc, 0), MarcaDaPonta(arcoParede, arc, 1) };
            foreach (var c in cruzamentos)
                marcas.Add(new Marca() { T = c.T, Parede = c.Parede, Ponto = c.Ponto, Tangente = c.Tangente, EhPonta = false });
            marcas = marcas.OrderBy(m => m.T).ToList();

            int criadas = 0, semFolga = 0;
            for (int i = 0; i < marcas.Count - 1; i++)
            {
                var a = marcas[i];
                var b = marcas[i + 1];
                // Two end marks next to each other mean no wall crosses the arc at all, and a
                // chord between them would just span the whole wall.
                if (a.EhPonta && b.EhPonta) continue; // não existe "corda" entre as duas pontas, isso é o arco inteiro
                // A stretch counts as covered only if it lies fully inside one recorded range,
                // with 1e-6 slack at both ends.
                if (cobertos.Any(c => a.T >= c.Item1 - 1e-6 && b.T <= c.Item2 + 1e-6)) continue; // trecho já coberto por uma cota de arco

                // Counts uncovered stretches whether or not a chord is then made, so the
                // diagnostic below can show the two numbers side by side.
                semFolga++;
                // If the first mark is a crossing, its corner facing forward (+1) is paired with a
                // corner of the next mark facing back. If the first mark is the arc start, the
                // next crossing's back-facing corner (-1) is used and the start supplies the
                // forward one.
                bool ehPonta = !a.EhPonta;
                var parede = ehPonta ? a : b;
                var ponta = ehPonta ? b : a;
                var candParede = CantoVoltado(parede, ehPonta ? 1 : -1, null);
                if (candParede == null) continue;
                // Na ponta do arco, o vértice no mesmo raio do vértice da parede.
                var candPonta = CantoVoltado(ponta, ehPonta ? -1 : 1, Dist(candParede.Point, arc.Center), arc);
                if (candPonta == null) continue;
                if (CriarCorda(arc, arcoParede, candParede, candPonta, result)) criadas++;
            }

            if (semFolga > 0)
                result.Diagnostics.Add($"arco Id {idArco}: {semFolga} trecho(s) sem comprimento de arco, {criadas} cota(s) de corda criada(s).");
        }

        private static Marca MarcaDaPonta(Wall arcoParede, Arc arc, double t)
        {
            // Tangent at the end, flattened to plan view. If it comes out degenerate, world X is
            // used so the corner ranking in CantoVoltado still has a direction.
            var d = arc.ComputeDerivatives(t, true);
            var bd = new XYZ(d.BasisX.X, d.BasisX.Y, 0);
            return new Marca()
            {
                T = t,
                Parede = arcoParede,
                Ponto = arc.Evaluate(t, true),
                Tangente = bd.GetLength() < 1e-9 ? XYZ.BasisX : bd.Normalize(),
                EhPonta = true
            };
        }

        /// <summary>Aresta vertical da parede voltada pro sentido pedido; na ponta do arco, a do raio preferido.</summary>
        private PointCandidate CantoVoltado(Marca m, int sentido, double? raioPreferido, Arc arc = null)
        {
            // Search distance is the full wall width plus the 15 cm gap. With a 0.5 ft half width
            // that is 1.0 + 0.49 = 1.49 ft.
            double espessura = WallMetrics.HalfWidth(m.Parede) * 2.0 + EndGapFeet;
            var candidatos = WallGeometryService.GetNearestVerticalEdges(m.Parede, m.Ponto, 2, espessura, "corda");
            // Exactly two candidates are needed, one on each side. Any other count gives no chord
            // for this stretch.
            if (candidatos.Count != 2) return null;

            // At an arc end the choice is by radius, not direction: the candidate whose distance
            // from the centre is closest to the preferred radius.
            if (m.EhPonta && raioPreferido.HasValue && arc != null)
                return candidatos.OrderBy(p => Math.Abs(Dist(p.Point, arc.Center) - raioPreferido.Value)).First();

            // Otherwise the candidate whose offset from the mark, projected on the tangent and
            // multiplied by sentido, is largest. With sentido +1 that is the corner furthest ahead
            // along the arc.
            return candidatos
                .OrderByDescending(p => sentido * ((p.Point.X - m.Ponto.X) * m.Tangente.X + (p.Point.Y - m.Ponto.Y) * m.Tangente.Y))
                .First();
        }

        private bool CriarCorda(Arc arc, Wall arcoParede, PointCandidate p, PointCandidate q, BatchDimensionResult result)
        {
            // Plan distance between the two corners. Below 300 mm (about 0.98 ft) no chord is
            // made.
            double cordaLivre = Dist(p.Point, q.Point);
            if (cordaLivre < 300.0 / 304.8) return false;

            // Both points are moved to the arc's elevation so the dimension line is horizontal in
            // the arc's plane.
            var za = arc.GetEndPoint(0).Z;
            var pa = new XYZ(p.Point.X, p.Point.Y, za);
            var qa = new XYZ(q.Point.X, q.Point.Y, za);

            // Paralela à corda, deslocada pra fora na linha radial do ponto médio.
            var m = new XYZ((pa.X + qa.X) / 2, (pa.Y + qa.Y) / 2, pa.Z);
            var radial = new XYZ(m.X - arc.Center.X, m.Y - arc.Center.Y, 0);
            if (radial.GetLength() < 1e-6) return false;
            // mRaio is the chord midpoint's distance from the centre, which is smaller than the
            // arc radius. Subtracting it puts the line on the same circle as the arc-length
            // dimensions. Example: radius 5, half width 0.5, offset 3.28 and mRaio 4.8 give radRef
            // 3.98, so the line sits 8.78 ft from the centre.
            double mRaio = radial.GetLength();
            radial = radial.Normalize();
            var radRef = arc.Radius + WallMetrics.HalfWidth(arcoParede) - mRaio + Math.Max(_settings.DimensionOffsetFeet, 1000.0 / 304.8);
            // A 500 mm minimum shift keeps the line from landing on the wall when the offset
            // leaves little room.
            if (radRef < 500.0 / 304.8) radRef = 500.0 / 304.8;
            Line linha;
            try { linha = Line.CreateBound(pa + radial * radRef, qa + radial * radRef); }
            catch (Exception) { return false; }

            var refs = new ReferenceArray();
            refs.Append(p.GeometryReference);
            refs.Append(q.GeometryReference);

            Dimension nova;
            bool medidaOk;
            try
            {
                // Tipo Nivela, mesmo padrão das cotas de parede do Core.
                var tipo = _settings.DimensionTypeId != ElementId.InvalidElementId
                    ? _doc.GetElement(_settings.DimensionTypeId) as DimensionType
                    : null;
                nova = tipo == null ? _doc.Create.NewDimension(_view, linha, refs)
                                    : _doc.Create.NewDimension(_view, linha, refs, tipo);
            }
            catch (Exception ex)
            {
                result.Diagnostics.Add("corda: Revit recusou (" + ex.GetType().Name + ")");
                return false;
            }
            if (nova == null) return false;

            // O valor da cota tem que bater com a distância medida entre os dois vértices.
            medidaOk = false;
            try
            {
                // Accepted only if the references resolve and the value is within 0.02 ft plus
                // 0.5% of the plan distance. A 10 ft chord may differ by 0.07 ft. If the value
                // cannot be read, medidaOk stays false and the dimension is deleted.
                double? valor = nova.Value;
                medidaOk = nova.AreReferencesAvailable && valor.HasValue
                    && Math.Abs(valor.Value - cordaLivre) <= 0.02 + cordaLivre * 0.005;
                if (!medidaOk)
                    result.Diagnostics.Add(string.Format(CultureInfo.InvariantCulture, "corda descartada: valor {0:0} mm contra {1:0} mm esperados", valor.GetValueOrDefault() * 304.8, cordaLivre * 304.8));
            }
            catch (Exception) { }
            if (!medidaOk)
            { try { _doc.Delete(nova.Id); } catch (Exception) { } return false; }

            // Marked as ours, so a later run with the Replace policy can find it through
            // CotasQueReferenciam.
            DimensionOwnership.Mark(nova);
            result.Created++;
            return true;
        }

        // ------------------------------------------------------------------
        // Pontas do arco
        // ------------------------------------------------------------------

        /// <summary>Arestas em arco do sólido da parede, uma por raio, com as referências das pontas na ordem do arco.</summary>
        private List<(double raio, Reference inicio, Reference fim)> PontasDoArco(Wall parede, Arc arc)
        {
            // Reads the wall solid in this view with references computed, and keeps one arc edge
            // per radius (3 ms tolerance, about 1 mm). Each entry's two end references are ordered
            // so inicio is the end at lower T on the wall arc. Any exception returns what was
            // gathered so far.
            var pontas = new List<(double raio, Reference inicio, Reference fim)>();
            try
            {
                var opcoes = new Options() { ComputeReferences = true, View = _view, IncludeNonVisibleObjects = false };
                var geometria = parede.get_Geometry(opcoes);
                if (geometria == null)
                    return pontas;
                foreach (GeometryObject obj in geometria)
                {
                    if (!(obj is Solid solido)) continue;
                    foreach (Edge aresta in solido.Edges)
                    {
                        if (!(aresta.AsCurve() is Arc arco)) continue;
                        if (pontas.Any(p => Math.Abs(p.raio - arco.Radius) < 0.003)) continue;
                        Reference r0 = null, r1 = null;
                        try
                        {
                            r0 = aresta.GetEndPointReference(0);
                            r1 = aresta.GetEndPointReference(1);
                        }
                        catch (Exception) { }
                        if (r0 == null || r1 == null) continue;
                        double t0 = TDoPonto(arc, arco.GetEndPoint(0));
                        double t1 = TDoPonto(arc, arco.GetEndPoint(1));
                        pontas.Add(t0 <= t1 ? (arco.Radius, r0, r1) : (arco.Radius, r1, r0));
                    }
                }
            }
            catch (Exception) { }
            return pontas;
        }

        private static double TDoPonto(Arc arc, XYZ p)
        {
            // The point is dropped to the arc's elevation before projecting, so edges on the
            // wall's top and bottom map to the same T. If the projection fails it falls back to 0.
            var noPlano = new XYZ(p.X, p.Y, arc.GetEndPoint(0).Z);
            var proj = arc.Project(noPlano);
            return proj == null ? 0 : arc.ComputeNormalizedParameter(proj.Parameter);
        }

        // ------------------------------------------------------------------
        // Raio
        // ------------------------------------------------------------------

        private void CotarRaio(Wall arcoParede, Arc arc, BatchDimensionResult result)
        {
            // A radius dimension is tried only for arcs spanning at least 60°. Sweep in radians is
            // length divided by radius: a 5 ft radius with 4 ft length is 0.8 rad, about 46°, so
            // it is skipped.
            if (!_settings.IncludeRadii) return;
            long idArco = arcoParede.Id.Value;
            double angulo = arc.Length / Math.Max(arc.Radius, 1e-9);
            if (angulo < Math.PI / 3.0)
            {
                result.Diagnostics.Add(string.Format(CultureInfo.InvariantCulture, "arco Id {0}: arco de {1:0} graus, raio não cotado (a linha do raio atravessaria o desenho; raio só de 60 graus para cima).", idArco, angulo * 180.0 / Math.PI));
                return;
            }

            // Um raio por centro e raio (grade de 1 cm).
            long cx = (long)Math.Round(arc.Center.X * 304.8 / 10.0);
            long cy = (long)Math.Round(arc.Center.Y * 304.8 / 10.0);
            long cr = (long)Math.Round(arc.Radius * 304.8 / 10.0);
            string chave = cx + "|" + cy + "|" + cr;
            string chaveCentro = cx + "|" + cy;
            if (_raiosFeitos.Contains(chave)) return;

            // Cylindrical faces are tried outermost first (FacesDoArco sorts inner to outer, then
            // the list is reversed). A reference parsed from the wall's UniqueId is appended as a
            // last resort, kept only if it resolves to this wall.
            var candidatas = FacesDoArco(arcoParede, arc);
            candidatas.Reverse();
            try
            {
                var superficie = Reference.ParseFromStableRepresentation(_doc, arcoParede.UniqueId + ":1:SURFACE");
                if (superficie != null && superficie.ElementId == arcoParede.Id)
                    candidatas.Add((superficie, arc.Radius));
            }
            catch (Exception) { }

            // motivo holds the reason from the last failed candidate, and that reason is what the
            // final diagnostic reports.
            string motivo = candidatas.Count == 0 ? "sem referência de arco" : null;
            foreach (var cand in candidatas)
            {
                RadialDimension dim;
                try
                {
                    dim = RadialDimension.Create(_doc, _view, cand.Item1, false);
                }
                catch (Exception ex)
                {
                    motivo = ex.GetType().Name + ": " + (ex.Message ?? string.Empty).Split('\n')[0];
                    continue;
                }
                if (dim == null)
                {
                    motivo = "o Revit devolveu nulo";
                    continue;
                }

                bool ok = false;
                double? valor = null;
                try
                {
                    valor = dim.Value;
                    // Tolerance is 5% of the centreline radius plus 0.5 ft, so face radii just off
                    // the centreline still pass. For a 10 ft radius, values from 9.0 to 11.0 ft
                    // are accepted.
                    ok = valor.HasValue && Math.Abs(valor.Value - arc.Radius) <= arc.Radius * 0.05 + 0.5;
                }
                catch (Exception ex)
                {
                    motivo = "não li o valor: " + ex.GetType().Name;
                }

                if (ok)
                {
                    DimensionOwnership.Mark(dim);
                    result.Created++;
                    _raiosFeitos.Add(chave);
                    result.Diagnostics.Add(string.Format(CultureInfo.InvariantCulture, "arco Id {0}: cota de raio criada ({1:0} mm).", idArco, valor.Value * 304.8));
                    // The first accepted candidate wins. Its key is recorded before the move, so
                    // even if AfastarRaio fails the radius counts as done.
                    AfastarRaio(dim, arc, chaveCentro, idArco, result);
                    return;
                }

                motivo = string.Format(CultureInfo.InvariantCulture, "valor {0} mm contra raio {1:0} mm",
                    valor.HasValue ? (valor.Value * 304.8).ToString("0", CultureInfo.InvariantCulture) : "?",
                    arc.Radius * 304.8);
                try { _doc.Delete(dim.Id); } catch (Exception) { }
            }

            result.Diagnostics.Add($"arco Id {idArco}: sem cota de raio ({motivo ?? "motivo desconhecido"}).");
        }

        /// <summary>
        /// Move a linha do raio pro ponto do arco mais livre das outras cotas e mais afastado dos raios já
        /// colocados no mesmo centro.
        /// </summary>
        private void AfastarRaio(RadialDimension dim, Arc arc, string chaveCentro, long idArco, BatchDimensionResult result)
        {
            // Incremented before anything else, so the count goes up even when the leader cannot
            // be moved.
            _raiosPorCentro[chaveCentro] = (_raiosPorCentro.TryGetValue(chaveCentro, out int jaFeitos) ? jaFeitos : 0) + 1;
            try
            {
                if (!dim.IsTextPositionAdjustable())
                {
                    result.Diagnostics.Add($"arco Id {idArco}: o Revit não deixa mover esta cota de raio.");
                    return;
                }

                // Leader reach is twice the distance from the dimension's origin to the centre. If
                // the origin is missing or sits on the centre, the arc radius is used.
                double alcance = Dist(dim.Origin ?? arc.Center, arc.Center) * 2.0;
                if (alcance < 1e-6) alcance = arc.Radius;

                // Every other dimension in the view, whoever created it, counts as an obstacle.
                // Each one adds a plan segment (when SegmentoDaCota can build one) and its origin
                // point.
                var outras = new List<Dimension>();
                foreach (var outra in new FilteredElementCollector(_doc, _view.Id).OfClass(typeof(Dimension)).Cast<Dimension>())
                    if (outra.Id != dim.Id) outras.Add(outra);

                var segmentos = new List<(XYZ, XYZ)>();
                var pontos = new List<XYZ>();
                foreach (var outra in outras)
                {
                    if (SegmentoDaCota(outra, out XYZ a, out XYZ b)) segmentos.Add((a, b));
                    try
                    {
                        if (outra.Origin != null) pontos.Add(outra.Origin);
                    }
                    catch (Exception) { }
                }

                if (!_angulosDosRaios.TryGetValue(chaveCentro, out var angulos))
                    _angulosDosRaios[chaveCentro] = angulos = new List<double>();

                double minAngulo = 25.0 * Math.PI / 180.0;
                double melhorT = 0.5, melhorFolga = -1, melhorAfastamento = -1;
                // Nine candidate positions along the arc, middle first then outward, ending at
                // both ends. On ties the earlier candidate stays because the comparisons are
                // strict.
                foreach (double t in new[] { 0.5, 0.35, 0.65, 0.2, 0.8, 0.1, 0.9, 0.0, 1.0 })
                {
                    XYZ p = arc.Evaluate(t, true);
                    var dir = new XYZ(p.X - arc.Center.X, p.Y - arc.Center.Y, 0);
                    if (dir.GetLength() < 1e-9) continue;
                    dir = dir.Normalize();
                    double ang = Math.Atan2(dir.Y, dir.X);

                    double afastamento = double.MaxValue;
                    // Smallest angular distance to radii already placed at this centre, wrapped
                    // into 0..π. Angles 3.0 and -3.0 rad give |6.0| mod 2π = 6.0, which is more
                    // than π, so the distance is 2π - 6.0 ≈ 0.28 rad. With no previous radius it
                    // stays double.MaxValue.
                    foreach (double outro in angulos)
                    {
                        double diff = Math.Abs(ang - outro) % (2.0 * Math.PI);
                        if (diff > Math.PI) diff = 2.0 * Math.PI - diff;
                        afastamento = Math.Min(afastamento, diff);
                    }

                    double folga = double.MaxValue;
                    // Clearance is the smallest distance to any obstacle, sampled at five
                    // fractions of the leader's reach along the ray from the centre.
                    foreach (double f in new[] { 0.35, 0.5, 0.65, 0.85, 1.0 })
                    {
                        var amostra = new XYZ(arc.Center.X + dir.X * alcance * f, arc.Center.Y + dir.Y * alcance * f, arc.Center.Z);
                        folga = Math.Min(folga, MenorDistanciaAsCotas(amostra, segmentos, pontos));
                    }

                    // A position is free when it is at least 25° from every earlier radius. The
                    // first candidate is always taken. Afterwards a free position beats a non-free
                    // one. Between two free positions the new one must gain more than 300 mm of
                    // clearance. Between two non-free ones the larger angular distance wins.
                    bool livre = afastamento >= minAngulo;
                    bool melhorLivre = melhorAfastamento >= minAngulo;
                    bool melhor = melhorFolga < 0
                        || (livre && !melhorLivre)
                        || (livre == melhorLivre && (livre ? folga > melhorFolga + 300.0 / 304.8 : afastamento > melhorAfastamento));
                    if (melhor)
                    {
                        melhorFolga = folga;
                        melhorT = t;
                        melhorAfastamento = afastamento;
                    }
                }

                XYZ alvo = arc.Evaluate(melhorT, true);
                var direcao = new XYZ(alvo.X - arc.Center.X, alvo.Y - arc.Center.Y, 0).Normalize();
                // Only the leader end moves: same direction as the chosen arc point, at the reach
                // distance from the centre. The angle is then recorded for the next radius on this
                // centre.
                dim.LeaderEndPosition = new XYZ(arc.Center.X + direcao.X * alcance, arc.Center.Y + direcao.Y * alcance, arc.Center.Z);
                angulos.Add(Math.Atan2(direcao.Y, direcao.X));

                result.Diagnostics.Add(string.Format(CultureInfo.InvariantCulture,
                    "arco Id {0}: cota de raio movida para {1:0}% do arco (folga {2:0} mm das outras cotas, {3:0} graus do raio anterior).",
                    idArco, melhorT * 100.0, melhorFolga * 304.8,
                    melhorAfastamento > 10 ? 180.0 : melhorAfastamento * 180.0 / Math.PI));
            }
            catch (Exception ex)
            {
                result.Diagnostics.Add($"arco Id {idArco}: não consegui afastar a cota de raio ({ex.GetType().Name}: {(ex.Message ?? string.Empty).Split('\n')[0]}).");
            }
        }

        private static double MenorDistanciaAsCotas(XYZ p, List<(XYZ, XYZ)> segmentos, List<XYZ> pontos)
        {
            double menor = double.MaxValue;
            // Minimum over all obstacle segments and points. With no obstacles the result stays
            // double.MaxValue, so every candidate has the same clearance.
            foreach (var s in segmentos) menor = Math.Min(menor, DistanciaAoSegmento(p, s.Item1, s.Item2));
            foreach (var ponto in pontos) menor = Math.Min(menor, Dist(p, ponto));
            return menor;
        }

        private static double DistanciaAoSegmento(XYZ p, XYZ a, XYZ b)
        {
            // Plan-only distance: p is projected onto segment ab with the parameter clamped to [0,
            // 1], so points beyond an end measure to that endpoint. A segment shorter than 1e-6 ft
            // is treated as the point a.
            double dx = b.X - a.X;
            double dy = b.Y - a.Y;
            double len2 = dx * dx + dy * dy;
            if (len2 < 1e-12) return Dist(p, a);
            double t = ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2;
            t = Math.Max(0, Math.Min(1, t));
            double x = a.X + t * dx;
            double y = a.Y + t * dy;
            return Math.Sqrt((p.X - x) * (p.X - x) + (p.Y - y) * (p.Y - y));
        }

        /// <summary>Trecho ocupado por uma cota na vista (pontas do arco, ou extensão dos segmentos na linha).</summary>
        private static bool SegmentoDaCota(Dimension cota, out XYZ inicio, out XYZ fim)
        {
            // Arc-shaped dimensions use their two endpoints. For line dimensions each segment is
            // turned into a span: its origin's position on the line, plus and minus half its
            // value. The result is the lowest and highest of those positions. Dimensions with no
            // segments use their own origin and value instead.
            inicio = fim = null;
            try
            {
                if (cota.Curve is Arc arco && arco.IsBound)
                {
                    inicio = arco.GetEndPoint(0);
                    fim = arco.GetEndPoint(1);
                    return true;
                }

                if (!(cota.Curve is Line linha)) return false;
                XYZ origem = linha.IsBound ? linha.GetEndPoint(0) : linha.Origin;
                XYZ dir = linha.Direction;
                var posicoes = new List<double>();
                try
                {
                    foreach (DimensionSegment seg in cota.Segments)
                    {
                        if (seg.Origin == null) continue;
                        double pos = (seg.Origin - origem).DotProduct(dir);
                        // A segment with no value adds a zero-length span at its origin.
                        double meia = seg.Value.GetValueOrDefault() / 2.0;
                        posicoes.Add(pos - meia);
                        posicoes.Add(pos + meia);
                    }
                }
                catch (Exception) { }

                if (posicoes.Count == 0)
                {
                    try
                    {
                        if (cota.Origin != null)
                        {
                            double pos = (cota.Origin - origem).DotProduct(dir);
                            double meia = cota.Value.GetValueOrDefault() / 2.0;
                            posicoes.Add(pos - meia);
                            posicoes.Add(pos + meia);
                        }
                    }
                    catch (Exception) { }
                }

                if (posicoes.Count == 0) return false;
                inicio = origem + dir * posicoes.Min();
                fim = origem + dir * posicoes.Max();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // ------------------------------------------------------------------
        // Criação e conferência da cota de arco
        // ------------------------------------------------------------------

        /// <summary>Tenta a cota de arco em cada face cilíndrica; a primeira que passar na conferência fica.</summary>
        private bool TentarCriar(Arc arc, List<(Reference, double)> arcRefs, Func<double, List<Reference>> refsPara,
                                 double t0, double t1, double raioCota, long idArco, BatchDimensionResult result)
        {
            // The dimension arc is built once between t0 and t1 at the given radius. Each
            // cylindrical face is then tried in the order given until one passes ValorValido.
            // Failed dimensions are deleted before the next face is tried.
            var arcoCota = ArcoDaCota(arc, t0, t1, raioCota);
            if (arcoCota == null) return false;

            foreach (var face in arcRefs)
            {
                // refsPara gets the face's radius, so a caller can build a different reference
                // list for each face. Null or fewer than two references skips that face.
                var refs = refsPara(face.Item2);
                if (refs == null || refs.Count < 2) continue;

                ArcLengthDimension dim;
                try
                {
                    dim = ArcLengthDimension.Create(_doc, _view, arcoCota, face.Item1, refs);
                }
                catch (Exception ex)
                {
                    result.Diagnostics.Add($"arco Id {idArco}: Revit recusou ({ex.GetType().Name}: {(ex.Message ?? string.Empty).Split('\n')[0]}), tentando outra face.");
                    continue;
                }
                if (dim == null) continue;

                // Expected length is the face radius times the swept angle, where the angle is |t1
                // - t0| times the arc length over its radius. Example: length 10 ft, radius 5 ft,
                // t from 0.2 to 0.7 gives 1 rad, so a face at 5.3 ft expects 5.3 ft.
                double esperado = face.Item2 * Math.Abs(t1 - t0) * arc.Length / Math.Max(arc.Radius, 1e-9);
                if (ValorValido(dim, refs.Count, esperado, out string motivo))
                {
                    DimensionOwnership.Mark(dim);
                    result.Created++;
                    return true;
                }

                try { _doc.Delete(dim.Id); } catch (Exception) { }
                result.Diagnostics.Add($"arco Id {idArco}: cota descartada ({motivo}), tentando outra face.");
            }
            return false;
        }

        /// <summary>
        /// Checks in order: references resolve; values can be read; at least one value; every value
        /// is at least 1 mm; a multi-reference dimension has one segment per gap; and the total is
        /// near the expected length. An exception while checking references is ignored and does not
        /// count as a failure.
        /// </summary>
        private static bool ValorValido(ArcLengthDimension dim, int nRefs, double esperadoPes, out string motivo)
        {
            motivo = null;
            try
            {
                if (!dim.AreReferencesAvailable)
                {
                    motivo = "o Revit não resolve as referências";
                    return false;
                }
            }
            catch (Exception) { }

            var valores = new List<double>();
            try
            {
                if (dim.NumberOfSegments > 0)
                {
                    foreach (DimensionSegment seg in dim.Segments)
                        if (seg.Value.HasValue) valores.Add(seg.Value.Value);
                }
                else if (dim.Value.HasValue)
                {
                    valores.Add(dim.Value.Value);
                }
            }
            catch (Exception ex)
            {
                motivo = "não consegui ler os valores: " + ex.GetType().Name;
                return false;
            }

            if (valores.Count == 0)
            {
                motivo = "sem valor";
                return false;
            }
            if (valores.Any(v => v < 1.0 / 304.8))
            {
                motivo = "trecho nulo ou negativo (" + string.Join("; ", valores.Select(v => (v * 304.8).ToString("0", CultureInfo.InvariantCulture) + " mm")) + ")";
                return false;
            }
            // With more than two references the segment count must be the reference count minus
            // one. Four references need three segments, so no face was merged or dropped.
            if (nRefs > 2 && valores.Count != nRefs - 1)
            {
                motivo = valores.Count + " trecho(s) para " + nRefs + " referências";
                return false;
            }

            double soma = valores.Sum();
            // Tolerance is 40% of the expected length plus 0.82 ft (about 250 mm). An expected 5.3
            // ft accepts totals between about 2.36 and 8.24 ft. A zero or negative expected length
            // skips this check.
            if (esperadoPes > 0 && Math.Abs(soma - esperadoPes) > esperadoPes * 0.4 + 0.82)
            {
                motivo = string.Format(CultureInfo.InvariantCulture, "total {0:0} mm contra {1:0} mm esperados", soma * 304.8, esperadoPes * 304.8);
                return false;
            }
            return true;
        }

        // ------------------------------------------------------------------
        // Cruzamento
        // ------------------------------------------------------------------

        /// <summary>Onde a reta cruza (ou encosta em) o arco, no próprio arco.</summary>
        private static Cruzamento? Cruza(Arc arc, Wall arcoParede, Wall reta)
        {
            // d0 and d1 are how far each end of the straight wall lies outside (positive) or
            // inside (negative) the arc's full circle, measured in plan.
            var linha = (Line)((LocationCurve)reta.Location).Curve;
            XYZ centro = arc.Center;
            double r = arc.Radius;
            XYZ p0 = linha.GetEndPoint(0);
            XYZ p1 = linha.GetEndPoint(1);
            double d0 = Dist(p0, centro) - r;
            double d1 = Dist(p1, centro) - r;
            double alcance = WallMetrics.HalfWidth(arcoParede) + WallMetrics.HalfWidth(reta) + EndGapFeet;

            XYZ encontro;
            // Opposite signs, or an end on the circle, mean the segment crosses the circle. The
            // crossing is found by solving |p0 + s·d - c|² = r², that is qa·s² + qb·s + qc = 0,
            // for s along the wall.
            if (d0 * d1 <= 0)
            {
                // Reta atravessa o círculo: interseção reta x círculo.
                double dx = p1.X - p0.X;
                double dy = p1.Y - p0.Y;
                double fx = p0.X - centro.X;
                double fy = p0.Y - centro.Y;
                double qa = dx * dx + dy * dy;
                double qb = 2.0 * (fx * dx + fy * dy);
                double qc = fx * fx + fy * fy - r * r;
                double disc = qb * qb - 4.0 * qa * qc;
                if (qa < 1e-12 || disc < 0) return null;
                double raiz = Math.Sqrt(disc);
                double s1 = (-qb - raiz) / (2.0 * qa);
                double s2 = (-qb + raiz) / (2.0 * qa);
                // The 15 cm gap is converted from feet to segment parameter by dividing by the
                // segment length. Roots just beyond either end of the wall still count.
                double eps = EndGapFeet / Math.Sqrt(qa);
                bool noSegmento(double v) => v >= -eps && v <= 1 + eps;

                double s;
                // If both roots fall on the segment, the one nearer the end that is closer to the
                // circle is used. Then s is clamped to [0, 1], so the meeting point never lies
                // beyond the wall's own ends.
                if (noSegmento(s1) && noSegmento(s2))
                    s = Math.Abs(d0) <= Math.Abs(d1) ? Math.Min(s1, s2) : Math.Max(s1, s2);
                else if (noSegmento(s1))
                    s = s1;
                else if (noSegmento(s2))
                    s = s2;
                else
                    return null;
                s = Math.Max(0, Math.Min(1, s));
                encontro = new XYZ(p0.X + s * dx, p0.Y + s * dy, p0.Z);
            }
            else if (Math.Min(Math.Abs(d0), Math.Abs(d1)) <= alcance)
            {
                // Reta encostada: a ponta mais perto do arco.
                encontro = Math.Abs(d0) <= Math.Abs(d1) ? p0 : p1;
            }
            else
            {
                return null;
            }

            var radial = new XYZ(encontro.X - centro.X, encontro.Y - centro.Y, 0);
            if (radial.GetLength() < 1e-9) return null;
            radial = radial.Normalize();
            // The meeting point is pushed radially onto the circle, at the arc's elevation, so T
            // and the tangent come from a point on the arc itself.
            var ponto = new XYZ(centro.X + radial.X * r, centro.Y + radial.Y * r, arc.GetEndPoint(0).Z);

            var dir = new XYZ(p1.X - p0.X, p1.Y - p0.Y, 0);
            if (dir.GetLength() < 1e-9) return null;
            // The wall must run within 45° of the radial direction. Walls closer to tangent are
            // rejected, because their side faces would not cut across the arc.
            if (Math.Abs(dir.Normalize().DotProduct(radial)) < MinRadialCos) return null;

            var proj = arc.Project(ponto);
            // Projecting onto the bounded arc gives a point inside the sweep. A distance over 6 cm
            // means the circle point lies outside the arc's extent.
            if (proj == null || proj.Distance > SweepTolFeet) return null;

            double t = arc.ComputeNormalizedParameter(proj.Parameter);
            var deriv = arc.ComputeDerivatives(t, true);
            var tangente = new XYZ(deriv.BasisX.X, deriv.BasisX.Y, 0);
            if (tangente.GetLength() < 1e-9) return null;
            return new Cruzamento { Parede = reta, Ponto = ponto, T = t, Tangente = tangente.Normalize() };
        }

        // ------------------------------------------------------------------
        // Referências
        // ------------------------------------------------------------------

        /// <summary>Face lateral plana da reta voltada pro sentido pedido ao longo da tangente do arco.</summary>
        private Reference FaceVoltada(Wall parede, XYZ tangente, int sentido)
        {
            // Both exterior and interior side faces are searched. Only planar faces count,
            // compared by their horizontal normal. The best must point along sentido·tangent with
            // a cosine above 0.3 (within about 72.5°); otherwise null.
            Reference melhor = null; double melhorDot = double.NegativeInfinity;
            foreach (var lado in new[] { ShellLayerType.Exterior, ShellLayerType.Interior })
            {
                IList<Reference> refs;
                try { refs = HostObjectUtils.GetSideFaces(parede, lado); }
                catch (Exception) { continue; }
                if (refs == null) continue;
                foreach (var r in refs)
                {
                    if (r == null) continue;
                    PlanarFace face;
                    try { face = parede.GetGeometryObjectFromReference(r) as PlanarFace; }
                    catch (Exception) { continue; }
                    if (face == null) continue;
                    var n = new XYZ(face.FaceNormal.X, face.FaceNormal.Y, 0);
                    if (n.GetLength() < 1e-9) continue;
                    double dot = sentido * n.Normalize().DotProduct(tangente);
                    if (dot > melhorDot) { melhorDot = dot; melhor = r; }
                }
            }
            return melhorDot > 0.3 ? melhor : null;
        }

        /// <summary>
        /// Faces laterais curvas do arco, com a distância do meio da face ao centro, de dentro pra fora.
        /// </summary>
        private static List<(Reference, double)> FacesDoArco(Wall parede, Arc arc)
        {
            // Non-planar side faces of both shell sides, each paired with the plan distance from
            // the centre to the middle of its UV bounding box. That distance stands for the face's
            // radius, and the list is returned inner face first.
            var lados = new List<(Reference, double)>();
            foreach (var lado in new[] { ShellLayerType.Exterior, ShellLayerType.Interior })
            {
                IList<Reference> refs;
                try { refs = HostObjectUtils.GetSideFaces(parede, lado); }
                catch (Exception) { continue; }
                if (refs == null) continue;
                foreach (var r in refs)
                {
                    try
                    {
                        var face = parede.GetGeometryObjectFromReference(r) as Face;
                        if (face == null || face is PlanarFace) continue;
                        var bb = face.GetBoundingBox();
                        var p = face.Evaluate(new UV((bb.Min.U + bb.Max.U) / 2, (bb.Min.V + bb.Max.V) / 2));
                        lados.Add((r, Dist(p, arc.Center)));
                    }
                    catch (Exception) { }
                }
            }
            return lados.OrderBy(x => x.Item2).ToList();
        }

        // ------------------------------------------------------------------
        // Utilitários
        // ------------------------------------------------------------------

        /// <summary>Arco concêntrico ao da parede, entre dois parâmetros, no raio da cota.</summary>
        private static Arc ArcoDaCota(Arc arc, double t0, double t1, double raio)
        {
            // Each point is pushed radially onto the circle of the given radius at the arc's
            // elevation. The arc is built through start, end and the midpoint in T, so it covers
            // the same side of the circle as the wall. Equal t0 and t1, or any other failure from
            // Arc.Create, return null.
            static XYZ noCentro(XYZ pt, Arc a, double raio)
            {
                var f = new XYZ(pt.X - a.Center.X, pt.Y - a.Center.Y, 0).Normalize();
                return new XYZ(a.Center.X + f.X * raio, a.Center.Y + f.Y * raio, a.GetEndPoint(0).Z);
            }
            try
            {
                return Arc.Create(
                    noCentro(arc.Evaluate(t0, true), arc, raio),
                    noCentro(arc.Evaluate(t1, true), arc, raio),
                    noCentro(arc.Evaluate((t0 + t1) / 2.0, true), arc, raio));
            }
            catch (Exception) { return null; }
        }

        // Ângulo entre dois cruzamentos, em radianos.
        private static double AnguloEntre(Arc arc, Cruzamento a, Cruzamento b)
        {
            double comprimento = arc.Length, raio = arc.Radius;
            return raio < 1e-9 ? 0 : Math.Abs(b.T - a.T) * comprimento / raio;
        }

        /// <summary>
        /// Plan distance only: Z is ignored, so points at different elevations compare as if on one
        /// level.
        /// </summary>
        private static double Dist(XYZ a, XYZ b)
        {
            double dx = a.X - b.X, dy = a.Y - b.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        private List<Dimension> CotasQueReferenciam(long idParede, bool apenasNossas)
        {
            // Scans every dimension in the view for a reference whose element id equals the wall's
            // id. With apenasNossas, dimensions not marked as ours are skipped. Errors on a single
            // dimension are ignored.
            var cotas = new List<Dimension>();
            foreach (var outro in new FilteredElementCollector(_doc, _view.Id).OfClass(typeof(Dimension)).Cast<Dimension>())
            {
                try
                {
                    if (apenasNossas && !DimensionOwnership.IsOurs(outro)) continue;
                    bool toca = false;
                    foreach (Reference r in outro.References)
                        if (r.ElementId != null && r.ElementId.Value == idParede) { toca = true; break; }
                    if (toca) cotas.Add(outro);
                }
                catch (Exception) { }
            }
            return cotas;
        }

        /// <summary>
        /// A straight wall meeting the arc: the wall, the meeting point on the arc, its normalized
        /// parameter T (0 to 1) and the unit plan tangent there.
        /// </summary>
        private struct Cruzamento
        {
            public Wall Parede;
            public XYZ Ponto;
            public double T;
            public XYZ Tangente;
        }

        /// <summary>
        /// A point along the arc used for chords: either a crossing, or one of the arc's two ends,
        /// where Parede is the arc wall itself and EhPonta is true.
        /// </summary>
        private struct Marca
        {
            public double T;
            public Wall Parede;
            public XYZ Ponto;
            public XYZ Tangente;
            public bool EhPonta;
        }
    }
}
