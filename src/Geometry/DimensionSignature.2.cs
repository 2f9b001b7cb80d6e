using System;
using System.Linq;
using Autodesk.Revit.DB;

namespace AutoDimension.Geometry
{
    /// <summary>
    /// Assinatura geométrica de uma cota que medimos: direção canônica + conjunto
    /// ordenado de projeções dos pontos de medida. Comparar GEOMETRIA é
    /// determinístico e não depende de id alocado.
    /// </summary>
    public static class DimensionSignature
    {
        /// <summary>
        /// 5 mm expressed in feet (0.005 / 0.3048).
        /// </summary>
        const double ToleranciaFeet = 0.016404199475065617;   // 5 mm
        const double Epsilon = 1e-9;

        public static string For(XYZ direction, System.Collections.Generic.IEnumerable<XYZ> points)
        {
            if (direction == null || points == null) return null;

            var d = new XYZ(direction.X, direction.Y, 0);
            if (d.GetLength() < Epsilon) return null;
            d = d.Normalize();
            // canonicaliza sentido (d e -d são a mesma faixa de cota)
            if (d.X < -Epsilon || (Math.Abs(d.X) <= Epsilon && d.Y < 0)) d = d.Negate();

            // Distinct plus sort makes the signature independent of point order and duplicates.
            var projs = points
                .Where(p => p != null)
                .Select(p => Quantiza(p.X * d.X + p.Y * d.Y))
                .Distinct()
                .OrderBy(v => v)
                .ToList();

            // Fewer than two distinct projections measure nothing, so null is returned.
            if (projs.Count < 2) return null;

            // The milliradian angle matches the key used by MedidasDesenhadas, so the two agree on
            // direction.
            var angulo = (long)Math.Round(Math.Atan2(d.Y, d.X) * 1000.0);
            return angulo.ToString(System.Globalization.CultureInfo.InvariantCulture) + "|"
                + string.Join(",", projs.Select(v => v.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }

        static long Quantiza(double valor) => (long)Math.Round(valor / ToleranciaFeet);
    }
}
