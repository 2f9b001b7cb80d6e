/*
 * Creates angular dimensions in a Revit view for pairs of straight walls that meet at an oblique
 * angle. Create turns each straight wall into a Reta, tests every pair with Encontro, and keeps
 * pairs whose axes cross near both walls at an angle that is neither near square nor near
 * parallel. Inside one transaction it may first delete earlier marked angular dimensions on these
 * walls, then calls Criar for each pair. Criar draws an arc at the crossing, asks Revit for the
 * dimension and keeps it only if the measured value matches the computed angle. Counts and
 * messages go into the BatchDimensionResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace AutoDimension.Core
{
    /// <summary>
    /// Cota angular entre paredes que se encontram fora de esquadria.
    /// </summary>
    public sealed class AngularDimensionService
    {
        /// <summary>
        /// Angles within 8 degrees of 90 count as square and get no dimension.
        /// </summary>
        private const double OrtogonalFolgaGraus = 8.0;
        /// <summary>
        /// Angles under 5 or over 175 degrees are treated as parallel.
        /// </summary>
        private const double ParaleloGraus = 5.0;
        /// <summary>
        /// 0.15 m in feet, the internal unit; added to both half widths as extra reach past the
        /// wall ends.
        /// </summary>
        private const double FolgaPes = 0.15 / 0.3048;

        private readonly Document _doc;
        private readonly View _view;
        private readonly DimensionSettings _settings;

        public AngularDimensionService(Document doc, View view, DimensionSettings settings)
        {
            _doc = doc;
            _view = view;
            _settings = settings;
        }

        /// <summary>
        /// Returns an empty result when IncludeAngles is off, fewer than two walls are usable, no
        /// angular type exists or no pair qualifies.
        /// </summary>
        public BatchDimensionResult Create(IEnumerable<Wall> paredes)
        {
            var result = new BatchDimensionResult();
            if (!_settings.IncludeAngles)
                return result;

            var retas = new List<Reta>();
            foreach (var w in paredes ?? Enumerable.Empty<Wall>())
            {
                if (w?.Location is not LocationCurve lc || lc.Curve is not Line line)
                    continue;
                var p0 = line.GetEndPoint(0);
                var p1 = line.GetEndPoint(1);
                // The direction is flattened to XY, so length and angles are measured in plan.
                var d = new XYZ(p1.X - p0.X, p1.Y - p0.Y, 0);
                double comp = d.GetLength();
                // Skips walls with no plan length, which would otherwise need a zero vector
                // normalized.
                if (comp < 1e-6)
                    continue;
                retas.Add(new Reta
                {
                    Parede = w,
                    P0 = p0,
                    P1 = p1,
                    Dir = d.Normalize(),
                    Comprimento = comp,
                    MeiaEspessura = Geometry.WallMetrics.HalfWidth(w)
                });
            }
            if (retas.Count < 2)
                return result;

            // Uses the first angular type the collector returns.
            var tipo = new FilteredElementCollector(_doc)
                .OfClass(typeof(DimensionType))
                .Cast<DimensionType>()
                .FirstOrDefault(t => t.StyleType == DimensionStyleType.Angular);
            if (tipo == null)
            {
                result.Diagnostics.Add("cota angular: o projeto não tem tipo de cota angular, encontros oblíquos sem ângulo.");
                return result;
            }

            // todos os pares, não só adjacentes — parede solta no canto também
            var candidatos = new List<(Reta A, Reta B, XYZ Int, XYZ DirA, XYZ DirB, double Angulo, double Raio)>();
            // Every unordered pair is tested once: 10 walls give 45 tests.
            for (int i = 0; i < retas.Count; i++)
            {
                for (int j = i + 1; j < retas.Count; j++)
                {
                    var c = Encontro(retas[i], retas[j]);
                    if (c != null)
                        candidatos.Add(c.Value);
                }
            }
            if (candidatos.Count == 0)
                return result;

            // Deletions and creations commit together; failures in the loop are counted, not
            // rethrown, so the commit still runs.
            using var tx = new Transaction(_doc, "Nivela - Cotar angulos");
            tx.Start();

            if (_settings.ExistingDimensions == ExistingDimensionPolicy.Replace)
                ApagarAngularesNossas(retas.Select(r => r.Parede.Id.Value), result);

            int feitas = 0, recusadas = 0;
            foreach (var c in candidatos)
            {
                try
                {
                    if (Criar(c, tipo))
                    {
                        feitas++;
                        result.Created++;
                    }
                    else
                        recusadas++;
                }
                catch (Exception)
                {
                    recusadas++;
                }
            }
            tx.Commit();
            result.Diagnostics.Add($"cota angular: {candidatos.Count} encontro(s) oblíquo(s), {feitas} cota(s) criada(s), {recusadas} recusada(s) ou sem valor válido.");
            return result;
        }

        private static (Reta A, Reta B, XYZ Int, XYZ DirA, XYZ DirB, double Angulo, double Raio)?
            Encontro(Reta a, Reta b)
        {
            // The 2D cross product of the unit directions; near zero means the axes are parallel
            // with no single crossing.
            double cross = a.Dir.X * b.Dir.Y - a.Dir.Y * b.Dir.X;
            if (Math.Abs(cross) < 1e-9)
                return null;
            double dx = b.P0.X - a.P0.X, dy = b.P0.Y - a.P0.Y;
            // Solves a.P0 + s·a.Dir = b.P0 + t·b.Dir; with unit directions s and t are distances
            // in feet along each axis.
            double s = (dx * b.Dir.Y - dy * b.Dir.X) / cross;
            double t = (dx * a.Dir.Y - dy * a.Dir.X) / cross;
            double folga = a.MeiaEspessura + b.MeiaEspessura + FolgaPes;
            // How far the crossing lies beyond the segment: length 10, s = 10.3 gives 0.3. With
            // half widths of 0.5 each, folga is about 1.49, so that pair passes.
            double foraA = s < 0 ? -s : s > a.Comprimento ? s - a.Comprimento : 0;
            double foraB = t < 0 ? -t : t > b.Comprimento ? t - b.Comprimento : 0;
            if (foraA > folga || foraB > folga) return null;

            // Z is taken from wall a's start point.
            var ponto = new XYZ(a.P0.X + a.Dir.X * s, a.P0.Y + a.Dir.Y * s, a.P0.Z);
            // A wall ending at the crossing gives one ray; a T or X junction gives two, so up to
            // four ray pairs are compared.
            var raiosA = Raios(a, s, folga);
            var raiosB = Raios(b, t, folga);
            double melhorErro = double.MaxValue;
            (XYZ Dir, double Comp) melhorA = default, melhorB = default;
            foreach (var ra in raiosA)
                foreach (var rb in raiosB)
                {
                    double g = Graus(ra.Dir, rb.Dir);
                    // Keeps the pair of rays with the smallest angle: rays at 60 and 120 degrees
                    // keep 60.
                    if (g < melhorErro)
                    {
                        melhorErro = g;
                        melhorA = ra;
                        melhorB = rb;
                    }
                }
            // Happens when either wall has no ray longer than folga.
            if (melhorErro == double.MaxValue) return null;
            double ortogonal = Math.Abs(melhorErro - 90.0);
            if (ortogonal <= OrtogonalFolgaGraus) return null;
            if (melhorErro < ParaleloGraus || melhorErro > 180 - ParaleloGraus) return null;
            // Raio is the shorter chosen ray and later sizes the arc.
            return (a, b, ponto, melhorA.Dir, melhorB.Dir, melhorErro, Math.Min(melhorA.Comp, melhorB.Comp));
        }

        // raios do encontro até o fim e até o início, cada um considerado se passar da folga
        private static List<(XYZ Dir, double Comp)> Raios(Reta r, double t, double tol)
        {
            var raios = new List<(XYZ, double)>();
            double paraFim = r.Comprimento - t;
            double paraIni = t;
            if (paraFim > tol)
                raios.Add((r.Dir, paraFim));
            if (paraIni > tol)
                raios.Add((r.Dir.Negate(), paraIni));
            return raios;
        }

        private static double Graus(XYZ a, XYZ b)
        {
            // Clamping stops rounding from pushing the dot product past ±1, where Acos returns
            // NaN.
            double c = Math.Max(-1, Math.Min(1, a.DotProduct(b)));
            return Math.Acos(c) * 180.0 / Math.PI;
        }

        private bool Criar((Reta A, Reta B, XYZ Int, XYZ DirA, XYZ DirB, double Angulo, double Raio) e, DimensionType tipo)
        {
            var refA = PlanoEixo(e.A.Parede);
            var refB = PlanoEixo(e.B.Parede);
            // Without a resolved reference on both walls the pair is refused.
            if (refA == null || refB == null) return false;

            // 35% of the shorter ray, clamped to 0.9–2.1 m in feet: a 10 ft ray gives 3.5 ft.
            double raio = Math.Max(0.9 / 0.3048, Math.Min(2.1 / 0.3048, e.Raio * 0.35));
            XYZ P1(XYZ dir) => new XYZ(e.Int.X + dir.X * raio, e.Int.Y + dir.Y * raio, e.Int.Z);
            // The sum of two unit rays points along their bisector, so the third arc point lies
            // inside the chosen angle; it vanishes when the rays are opposite.
            var dirArco = (e.DirA + e.DirB);
            if (dirArco.GetLength() < 1e-9) return false;
            dirArco = dirArco.Normalize();
            Arc arco;
            try
            {
                arco = Arc.Create(P1(e.DirA), P1(e.DirB), P1(dirArco));
            }
            catch (Exception)
            {
                return false;
            }
            AngularDimension dim = null;
            try
            {
                dim = AngularDimension.Create(_doc, _view, arco, new List<Reference> { refA, refB }, tipo);
            }
            catch (Exception)
            {
                return false;
            }
            if (dim == null) return false;

            // Revit pode criar a cota com outro ângulo; garante o ângulo pedido.
            bool certo = false;
            try
            {
                double? v = dim.Value;
                if (dim.AreReferencesAvailable && v.HasValue)
                {
                    double graus = v.Value * 180.0 / Math.PI;
                    // Accepts the computed angle or its supplement within 1 degree: computed 60,
                    // measured 120 passes.
                    certo = Math.Abs(graus - e.Angulo) <= 1.0 ||
                            Math.Abs(graus - (180.0 - e.Angulo)) <= 1.0;
                }
            }
            catch (Exception) { /* sem valor = sem cota */ }

            if (!certo)
            {
                // A failed delete is ignored and the pair still counts as refused.
                try { _doc.Delete(dim.Id); } catch (Exception) { }
                return false;
            }
            // The mark is what lets ApagarAngularesNossas recognise this dimension later.
            DimensionOwnership.Mark(dim);
            return true;
        }

        // reference string estável e checada contra a parede.
        private Reference PlanoEixo(Wall parede)
        {
            try
            {
                string sr = parede.UniqueId + ":1:SURFACE";
                // The reference is used only if it resolves to this same wall; otherwise null,
                // which makes Criar refuse the pair.
                var r = Reference.ParseFromStableRepresentation(_doc, sr);
                return r != null && r.ElementId == parede.Id ? r : null;
            }
            catch (Exception)
            { return null; }
        }

        private void ApagarAngularesNossas(IEnumerable<long> idsParedes, BatchDimensionResult result)
        {
            var set = new HashSet<long>(idsParedes);
            // ToList fixes the list before deletions begin inside the loop.
            foreach (var d in new FilteredElementCollector(_doc, _view.Id).OfClass(typeof(Dimension)).Cast<Dimension>().ToList())
            {
                try
                {
                    if (d.DimensionShape != DimensionShape.Angular) continue;
                    // Only angular dimensions carrying the mark and referencing at least one given
                    // wall are deleted; errors on one dimension skip just that one.
                    if (!DimensionOwnership.IsOurs(d)) continue;
                    bool ligada = false;
                    foreach (Reference r in d.References)
                        if (r.ElementId != null && set.Contains(r.ElementId.Value)) { ligada = true; break; }
                    if (!ligada) continue;
                    _doc.Delete(d.Id);
                    result.Deleted++;
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Plan data for one straight wall: endpoints, unit XY direction, plan length and half
        /// thickness, all in feet.
        /// </summary>
        private sealed class Reta
        {
            public Wall Parede;
            public XYZ P0, P1, Dir;
            public double Comprimento, MeiaEspessura;
        }
    }
}
