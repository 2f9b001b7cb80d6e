using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using AutoDimension.Geometry;

namespace AutoDimension.Geometry
{
    /// <summary>
    /// Contadores de diagnóstico do tratamento de curvas.
    /// </summary>
    public static class EstatisticaDeCurvas
    {
        /// <summary>Pares de curvas de vista em interseção geométrica real.</summary>
        public static int Encontros;
        /// <summary>Dos encontros acima, os que carregam marca de corte.</summary>
        public static int ComMarcas;
        /// <summary>Casos sem arestas.</summary>
        public static int SemArestas;
        /// <summary>Casos em que as curvas estão na mesma face.</summary>
        public static int MesmaFace;

        /// <summary>
        /// All four counters go back to zero in one statement.
        /// </summary>
        public static void Zerar() => Encontros = ComMarcas = SemArestas = MesmaFace = 0;
    }

    /// <summary>
    /// Assinatura de uma cotagem: direção (ângulo quantizado em 1 mrad) +
    /// vértices do caminho (projeção em passos de 5 mm).
    ///
    /// Os vértices entram projetados na direção da cota, não como x/y cru.
    /// </summary>
    public static class DimensionSignature
    {
        // Passo da quantização em pés: 5 mm.
        private const double ToleranciaFeet = 0.016404199475065617;
        private const double Epsilon = 1e-9;

        /// <summary>Chave da cota; null se a geometria não permite (path vazio).</summary>
        public static string For(XYZ direction, IEnumerable<XYZ> points)
        {
            if (direction == null || points == null) return null;

            // Direção em 2D, normalizada com sinal fixo (X positivo, ou Y se X for nulo).
            var h = new XYZ(direction.X, direction.Y, 0);
            if (h.GetLength() < Epsilon) return null;  // direção vertical ou nula
            XYZ unit = h.Normalize();
            // This is the same sign and quantization rule as MedidasDesenhadas.Chave, so opposite
            // directions give the same signature.
            if (unit.X < -Epsilon || (Math.Abs(unit.X) <= Epsilon && unit.Y < 0))
                unit = unit.Negate();

            // Distinct runs after quantization, so points in the same 5 mm step collapse to one
            // value.
            var projecoes = points
                .Where(p => p != null)
                .Select(p => Quantiza(p.X * unit.X + p.Y * unit.Y))
                .Distinct()
                .OrderBy(v => v)
                .ToList();
            if (projecoes.Count < 2)
                return null;

            // ângulo a 1 mrad, índice de projeção INTEIRO (Quantiza).
            return ((long)Math.Round(Math.Atan2(unit.Y, unit.X) * 1000.0))
                   .ToString(CultureInfo.InvariantCulture)
                   + "|" + string.Join(",",
                       projecoes.Select(v => v.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>Quantiza a projeção em passos de 5 mm.</summary>
        private static long Quantiza(double valor) =>
            (long)Math.Round(valor / ToleranciaFeet);
    }
}
