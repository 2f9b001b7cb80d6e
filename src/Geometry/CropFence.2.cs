using System;
using Autodesk.Revit.DB;

namespace AutoDimension.Geometry
{
    /// <summary>
    /// A moldura da vista: o que está FORA dela não será medido.
    /// </summary>
    public class CropFence
    {
        private readonly double _minX, _minY, _maxX, _maxY;

        public bool Ativa { get; }

        /// <summary>Sem cropbox ativa: nada é excluído.</summary>
        private CropFence() { Ativa = false; }

        private CropFence(double minX, double minY, double maxX, double maxY)
        {
            _minX = minX; _minY = minY; _maxX = maxX; _maxY = maxY;
            Ativa = true;
        }

        /// <summary>
        /// A new instance on every access; an inactive fence accepts every point and line.
        /// </summary>
        public static CropFence Nenhuma => new CropFence();

        /// <summary>
        /// AABB da cropbox em coordenada de MUNDO.
        /// </summary>
        public static CropFence De(View view)
        {
            if (view == null) return Nenhuma;

            try
            {
                if (!view.CropBoxActive) return Nenhuma;

                var caixa = view.CropBox;
                if (caixa == null) return Nenhuma;

                // The crop box is stored in view coordinates; projecting all eight corners through
                // its transform gives a world-space bounding box that also holds for rotated
                // views.
                var t = caixa.Transform ?? Transform.Identity;

                double minX = double.MaxValue, minY = double.MaxValue;
                double maxX = double.MinValue, maxY = double.MinValue;

                foreach (var ex in new[] { caixa.Min.X, caixa.Max.X })
                foreach (var ey in new[] { caixa.Min.Y, caixa.Max.Y })
                foreach (var ez in new[] { caixa.Min.Z, caixa.Max.Z })
                {
                    var m = t.OfPoint(new XYZ(ex, ey, ez));
                    minX = Math.Min(minX, m.X); maxX = Math.Max(maxX, m.X);
                    minY = Math.Min(minY, m.Y); maxY = Math.Max(maxY, m.Y);
                }

                return new CropFence(minX, minY, maxX, maxY);
            }
            catch (Exception)
            {
                // Any API failure falls back to excluding nothing rather than aborting the pass.
                return Nenhuma;
            }
        }

        public bool Contem(XYZ ponto)
        {
            if (!Ativa || ponto == null) return true;
            return ponto.X >= _minX && ponto.X <= _maxX
                && ponto.Y >= _minY && ponto.Y <= _maxY;
        }

        /// <summary>
        /// Uma linha está dentro quando as duas pontas estão dentro.
        /// </summary>
        public bool Contem(Line linha)
        {
            // A line with one end outside is treated as outside even if most of it lies within.
            if (!Ativa || linha == null) return true;
            return Contem(linha.GetEndPoint(0)) && Contem(linha.GetEndPoint(1));
        }

        /// <summary>
        /// Distância de 'origem' até a fronteira da moldura, seguindo 'direcao'.
        /// </summary>
        public double DistanciaAteABorda(XYZ origem, XYZ direcao)
        {
            // double.MaxValue means unbounded, so callers must handle it rather than scale it.
            if (!Ativa || origem == null || direcao == null) return double.MaxValue;

            double melhor = double.MaxValue;

            double[] componentes =
            {
                direcao.X, origem.X, _minX, _maxX,
                direcao.Y, origem.Y, _minY, _maxY
            };

            for (int eixo = 0; eixo < 2; eixo++)
            {
                var d = componentes[eixo * 4];
                var o = componentes[eixo * 4 + 1];
                var min = componentes[eixo * 4 + 2];
                var max = componentes[eixo * 4 + 3];

                if (Math.Abs(d) < 1e-9) continue;
                // The parametric distance to the wall ahead on this axis; it is in real length
                // only when direcao is unit length.
                var t = d > 0 ? (max - o) / d : (min - o) / d;
                melhor = Math.Min(melhor, t);
            }

            // An origin already outside gives a negative t, which is clamped to 0.
            return Math.Max(0, melhor);
        }
    }
}
