/*
 * Finds columns visible in the active view that stand on or beside the reference wall, and turns
 * each one into dimension anchor points. Collect reduces the wall to its axis line and a unit
 * direction, then keeps only columns whose plan center falls within the wall's length and within
 * half its width, each widened by FolgaLateralFeet. The settings' ColumnMode picks the output for
 * every kept column: in Eixos mode MarcaDeEixo returns the family's center reference planes;
 * otherwise MarcasDeFace returns the two outermost planar faces facing along the wall. Geometry or
 * API failures skip the affected column rather than abort the whole rule.
 */
using AutoDimension.Core;
using AutoDimension.Geometry;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
namespace AutoDimension.Rules
{
    /// <summary>
    /// Marca os pilares da vista que ficam junto à parede de referência.
    /// Na modalidade de faces, usa as faces paralelas extremas do pilar;
    /// na modalidade de eixos, usa a referência de eixo do pilar quando ela existe.
    /// </summary>
    public class ColumnRule : IDimensionRule
    {
        private const double ParaleloMinimo = 0.99;      // faces dentro de ~8°: faces planas
        private const double FolgaLateralFeet = 0.82;     // ~25 cm de tolerância pra fora do vão

        public string DisplayName => "Pilares";

        public List<PointCandidate> Collect(DimensionContext context)
        {
            List<PointCandidate> candidates = new List<PointCandidate>();
            // A wall that cannot be reduced to an axis line returns the empty list, so it adds no
            // column marks.
            Line reta = WallGeometryService.GetAxisLine(context.ReferenceWall);
            if (reta == null) return candidates;
            XYZ inicio = reta.GetEndPoint(0);
            // The same unit vector drives the distance tests below and is passed on to pick faces
            // or the center plane type.
            XYZ unitario = (reta.GetEndPoint(1) - inicio).Normalize();
            double comprimento = reta.Length;
            double meiaEspessura = WallMetrics.HalfWidth(context.ReferenceWall);
            bool usaEixo = context.Settings.ColumnMode == ColumnDimensionMode.Eixos;

            foreach (FamilyInstance pilar in PilaresDaVista(context))
            {
                XYZ centro = CentroEmPlanta(pilar);
                if (centro == null) continue;
                XYZ relativo = centro - inicio;
                // The XY dot product gives the distance along the wall from its start; with start
                // (0,0), unitario (1,0) and a center at (5, 0.3) it is 5, kept when the wall is at
                // least 5 - 0.82 feet long.
                double posicaoAoLongoDaParede = relativo.X * unitario.X + relativo.Y * unitario.Y;
                if (posicaoAoLongoDaParede < -FolgaLateralFeet
                    || posicaoAoLongoDaParede > comprimento + FolgaLateralFeet)
                    continue;
                // The absolute 2D cross product gives the perpendicular distance to the axis; the
                // same example gives 0.3, which passes when half the wall width plus 0.82 is at
                // least 0.3.
                double lateral = Math.Abs(relativo.X * unitario.Y - relativo.Y * unitario.X);
                if (lateral > meiaEspessura + FolgaLateralFeet)
                    continue; // pilar longe da parede

                candidates.AddRange(usaEixo
                    ? MarcaDeEixo(pilar, unitario, centro)
                    : MarcasDeFace(pilar, unitario));
            }
            return candidates;
        }

        private static IEnumerable<PointCandidate> MarcasDeFace(FamilyInstance pilar, XYZ direcao)
        {
            // ComputeReferences must be on, or the faces come back without the Reference a
            // dimension needs.
            Options regrasGeometria = new Options
            {
                ComputeReferences = true,
                IncludeNonVisibleObjects = false,
                DetailLevel = ViewDetailLevel.Fine
            };

            List<(Reference Ref, XYZ Origem)> faces = new List<(Reference, XYZ)>();
            // An exception while reading geometry just ends the iterator, so only this column
            // loses its face marks.
            try
            {
                GeometryElement geometria = pilar.get_Geometry(regrasGeometria);
                if (geometria != null)
                    ColetarFaces(geometria, direcao, faces);
            }
            catch (Exception) { yield break; }

            if (faces.Count < 2) yield break; // sólido sem duas faces paralelas: nada a marcar

            // Faces are sorted by where their origin projects on the wall direction; with
            // projections 2.0, 2.5 and 3.0 the marks go on 2.0 and 3.0, the column's outer faces.
            List<(Reference Ref, XYZ Origem)> emOrdem = faces
                .OrderBy(f => f.Origem.X * direcao.X + f.Origem.Y * direcao.Y).ToList();
            (Reference Ref, XYZ Origem)[] extremos = { emOrdem.First(), emOrdem.Last() };
            foreach ((Reference Ref, XYZ Origem) face in extremos)
                yield return new PointCandidate(face.Origem, face.Ref,
                    $"face de pilar Id {pilar.Id}");
        }

        private static void ColetarFaces(GeometryElement geometria, XYZ direcao,
            List<(Reference, XYZ)> saida)
        {
            foreach (GeometryObject objeto in geometria)
            {
                // Family geometry often sits inside a GeometryInstance, so the method recurses
                // into the instance geometry; if reading it fails, that branch is skipped.
                if (objeto is GeometryInstance instancia)
                {
                    GeometryElement interna = null;
                    try { interna = instancia.GetInstanceGeometry(); } catch (Exception) { }
                    if (interna != null) ColetarFaces(interna, direcao, saida);
                    continue;
                }
                if (!(objeto is Solid solido) || solido.Faces.Size == 0) continue;
                foreach (Face face in solido.Faces)
                {
                    if (!(face is PlanarFace plana) || plana.Reference == null) continue;
                    XYZ normal = plana.FaceNormal;
                    // Only the XY part of the normal counts, so a top or bottom face with normal
                    // (0,0,1) scores 0 and is dropped, while a face with normal (-1,0,0) against a
                    // wall along (1,0) scores 1 and is kept.
                    double paralelismo = Math.Abs(normal.X * direcao.X + normal.Y * direcao.Y);
                    if (paralelismo < ParaleloMinimo) continue; // lateral ou tampo
                    saida.Add((plana.Reference, plana.Origin));
                }
            }
        }

        private static IEnumerable<PointCandidate> MarcaDeEixo(FamilyInstance pilar,
            XYZ direcao, XYZ centro)
        {
            FamilyInstanceReferenceType qual;
            try
            {
                XYZ mao = pilar.HandOrientation;
                double alinhamento = Math.Abs(mao.X * direcao.X + mao.Y * direcao.Y);
                // The absolute dot product of hand orientation and wall direction picks the center
                // plane type: above 0.7 CenterLeftRight, otherwise CenterFrontBack.
                qual = alinhamento > 0.7
                    ? FamilyInstanceReferenceType.CenterLeftRight
                    : FamilyInstanceReferenceType.CenterFrontBack;
            }
            catch (Exception) { yield break; }

            IList<Reference> referencias;
            try { referencias = pilar.GetReferences(qual); }
            catch (Exception) { yield break; }
            if (referencias == null) yield break;

            // Every returned reference is anchored at the column's plan center, so a family with
            // no such plane gives no marks.
            foreach (Reference referencia in referencias)
                yield return new PointCandidate(centro, referencia,
                    $"eixo de pilar Id {pilar.Id}");
        }

        private static IEnumerable<FamilyInstance> PilaresDaVista(DimensionContext context)
        {
            ElementFilter[] categorias =
            {
                new ElementCategoryFilter(BuiltInCategory.OST_StructuralColumns),
                new ElementCategoryFilter(BuiltInCategory.OST_Columns)
            };
            // Collecting with the view id keeps only instances visible in the active view, from
            // either the structural or the architectural column category.
            return new FilteredElementCollector(context.Document, context.ActiveView.Id)
                .WherePasses(new LogicalOrFilter(categorias))
                .OfClass(typeof(FamilyInstance))
                .Cast<FamilyInstance>()
                .ToList();
        }

        private static XYZ CentroEmPlanta(FamilyInstance pilar)
        {
            try
            {
                // Point-based columns use their insertion point flattened to Z = 0.
                if (pilar.Location is LocationPoint ponto)
                    return new XYZ(ponto.Point.X, ponto.Point.Y, 0);
                if (pilar.Location is LocationCurve trecho && trecho.Curve != null)
                {
                    // Curve-based columns use the midpoint at normalized parameter 0.5, flattened
                    // to Z = 0; any other location or an exception gives null, which Collect
                    // skips.
                    XYZ meio = trecho.Curve.Evaluate(0.5, true);
                    return new XYZ(meio.X, meio.Y, 0);
                }
            }
            catch (Exception) { }
            return null;
        }
    }
}
