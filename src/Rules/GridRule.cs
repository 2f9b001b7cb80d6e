/*
 * Finds grids that cross a given line at close to a right angle and returns one dimension anchor
 * per crossing. The context overload takes the reference wall's axis, and the second overload
 * accepts any line, such as one traced by the user. Each grid visible in the view is read as its
 * view-specific curve, then it is kept only if that curve is straight, crosses the line at close
 * to a right angle, and meets it within its length plus a small margin. The crossing point and a
 * Reference to the grid become the candidate.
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
    /// Eixos estruturais que cruzam a parede: nomes como "F" e "F.1".
    /// </summary>
    public class GridRule : IDimensionRule
    {
        private const double PerpendicularMaxDot = 0.14;   // |cos| máximo entre eixo e parede (~8°)
        private const double ForaDoSegmentoTolFeet = 0.1;  // tolerância para fora das pontas da parede

        public string DisplayName => "Eixos";

        public List<PointCandidate> Collect(DimensionContext context)
        {
            Line reta = WallGeometryService.GetAxisLine(context.ReferenceWall);
            if (reta == null) return new List<PointCandidate>();
            return Collect(context.Document, context.ActiveView, reta);
        }

        /// <summary>Eixos que cruzam a linha: o eixo de uma parede ou um traço do usuário.</summary>
        public List<PointCandidate> Collect(Document document, View view, Line reta)
        {
            List<PointCandidate> candidates = new List<PointCandidate>();
            XYZ inicio = reta.GetEndPoint(0);
            XYZ fim = reta.GetEndPoint(1);
            XYZ unitario = (fim - inicio).Normalize();
            double comprimento = fim.DistanceTo(inicio);

            foreach (Grid grid in CollectGrids(document, view))
            {
                Curve curva = CurvaNaVista(grid, view);
                // Only straight grid curves are used; an arc grid gives no crossing.
                if (!(curva is Line reta2)) continue; // arco de eixo não entra

                XYZ direcao2 = (reta2.GetEndPoint(1) - reta2.GetEndPoint(0)).Normalize();
                // With the line along (1,0), a grid along (0,1) has dot 0 and is kept; one along
                // (0.2,0.98) has dot 0.2 and is skipped.
                if (Math.Abs(direcao2.DotProduct(unitario)) > PerpendicularMaxDot)
                    continue; // eixos longitudinais não cruzam a parede

                // Intersecao solves p + t·dirP = q + s·dirQ in XY; for p (0,0), dirP (1,0), q
                // (3,-5), dirQ (0,1) the denominator is 1 and t is 3, giving (3,0) at p's height.
                XYZ ponto = Intersecao(inicio, unitario, reta2.GetEndPoint(0), direcao2);
                if (ponto == null) continue;

                // The offset along the line must fall within its length widened by 0.1 feet at
                // both ends; a crossing at -0.2 is dropped.
                double desl = (ponto - inicio).DotProduct(unitario);
                if (desl < -ForaDoSegmentoTolFeet || desl > comprimento + ForaDoSegmentoTolFeet)
                    continue;

                candidates.Add(new PointCandidate(ponto, new Reference(grid),
                    $"eixo {grid.Name} (Id {grid.Id})"));
            }
            return candidates;
        }

        private static IEnumerable<Grid> CollectGrids(Document doc, View view)
        {
            return new FilteredElementCollector(doc, view.Id)
                .OfClass(typeof(Grid))
                .WhereElementIsNotElementType()
                .Cast<Grid>();
        }

        private static Curve CurvaNaVista(Grid grid, View view)
        {
            try
            {
                IList<Curve> curvas = grid.GetCurvesInView(DatumExtentType.ViewSpecific, view);
                if (curvas != null && curvas.Count > 0) return curvas[0];
            }
            catch (Autodesk.Revit.Exceptions.ApplicationException) { }
            // If the view-specific query throws or returns no curve, the grid's model curve is
            // used instead.
            return grid.Curve; // sem curva na vista: usa a curva do modelo
        }

        private static XYZ Intersecao(XYZ p, XYZ dirP, XYZ q, XYZ dirQ)
        {
            double denominador = dirP.X * dirQ.Y - dirP.Y * dirQ.X;
            if (Math.Abs(denominador) < 1e-9) return null; // paralelas
            double t = ((q.X - p.X) * dirQ.Y - (q.Y - p.Y) * dirQ.X) / denominador;
            return new XYZ(p.X + dirP.X * t, p.Y + dirP.Y * t, p.Z);
        }
    }
}
