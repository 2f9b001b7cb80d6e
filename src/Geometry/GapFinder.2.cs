using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace AutoDimension.Geometry
{
    /// <summary>Vão entre duas paredes paralelas: índices na lista recebida e faces ao longo da direção.</summary>
    public class Vao
    {
        public int A, B;
        public double FaceA, FaceB;
        public double Enfrentamento;

        public double Largura => FaceB - FaceA;
    }

    /// <summary>
    /// Encontra os vãos entre paredes paralelas ao longo de uma direção: só entram
    /// paredes perpendiculares à direção, os pares precisam de enfrentamento mínimo
    /// e um vão é descartado quando outra parede entre as faces enfrenta as duas.
    /// </summary>
    public static class GapFinder
    {
        const double Epsilon = 1e-9;
        /// <summary>
        /// Allows about 0.03 degrees from exact perpendicular (cos 89.97 is about 0.0006).
        /// </summary>
        const double PerpendicularDot = 0.0006;
        /// <summary>
        /// 0.30 m expressed in feet.
        /// </summary>
        const double EnfrentamentoMinimoFeet = 0.9842519685039369; // 0,30 m

        public static List<Vao> Encontrar(IList<WallSegment> paredes, XYZ direcao)
        {
            var vaos = new List<Vao>();
            if (paredes == null || direcao == null) return vaos;

            var d = new XYZ(direcao.X, direcao.Y, 0);
            if (d.GetLength() < Epsilon) return vaos;
            d = d.Normalize();
            var perp = new XYZ(-d.Y, d.X, 0);

            // (índice, posição na direção, meia-largura, início, fim no eixo perp)
            var fiadas = new List<(int n, double de, double hw, double a, double b)>();
            for (int i = 0; i < paredes.Count; i++)
            {
                var p = paredes[i];
                if (p?.Direction == null) continue;

                // só entra parede perpendicular à direção do vão
                if (Math.Abs(p.Direction.DotProduct(d)) > PerpendicularDot) continue;

                var p0 = p.Start.DotProduct(perp);
                var p1 = p.End.DotProduct(perp);
                // Position uses the Start point only; the wall is assumed perpendicular to d, so
                // Start and End project alike.
                fiadas.Add((i, p.Start.DotProduct(d), p.HalfWidth, Math.Min(p0, p1), Math.Max(p0, p1)));
            }

            // With walls sorted by position, any wall between a pair lies at an index between i
            // and j.
            fiadas.Sort((x, y) => x.de.CompareTo(y.de));

            for (int i = 0; i < fiadas.Count; i++)
            for (int j = i + 1; j < fiadas.Count; j++)
            {
                var x = fiadas[i];
                var y = fiadas[j];

                // The length over which the two walls overlap across the direction; it is negative
                // when they do not face each other.
                var enfrentamento = Math.Min(x.b, y.b) - Math.Max(x.a, y.a);
                if (enfrentamento < EnfrentamentoMinimoFeet) continue;

                var faceX = x.de + x.hw;
                var faceY = y.de - y.hw;
                // Walls whose thickness overlaps or touches leave no opening.
                if (faceY - faceX < Epsilon) continue;

                // parede bloqueante ENTRE as faces
                var bloqueada = false;
                for (int k = i + 1; k < j && !bloqueada; k++)
                {
                    var m = fiadas[k];
                    // Only a wall lying wholly between the two faces can block the gap.
                    if (m.de - m.hw <= faceX + Epsilon) continue;      // começa antes da face
                    if (m.de + m.hw >= faceY - Epsilon) continue;      // passa da outra face

                    // bloqueia quando enfrenta as duas paredes do vão
                    var eco = Math.Min(x.b, m.b) - Math.Max(x.a, m.a) >= EnfrentamentoMinimoFeet
                           && Math.Min(m.b, y.b) - Math.Max(m.a, y.a) >= EnfrentamentoMinimoFeet;
                    if (eco) bloqueada = true;
                }
                if (bloqueada) continue;

                vaos.Add(new Vao { A = x.n, B = y.n, FaceA = faceX, FaceB = faceY, Enfrentamento = enfrentamento });
            }

            return vaos;
        }
    }
}
