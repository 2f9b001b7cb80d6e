using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace AutoDimension.Geometry
{
    /// <summary>
    /// Vão livre entre duas paredes paralelas enfrentadas: A fica antes de B na direção da cota.
    /// </summary>
    public class Vao
    {
        public int A;               // índice da parede A na lista de entrada
        public int B;               // índice da parede B na lista de entrada
        public double FaceA;        // face de A voltada para o vão = centro de A + meia largura
        public double FaceB;        // face de B voltada para o vão = centro de B - meia largura
        public double Largura { get => FaceB - FaceA; }   // largura livre do vão, em pés
        public double Enfrentamento;   // Min(fim) - Max(início) das duas paredes na perpendicular à cota
    }

    /// <summary>
    /// Busca vãos livres entre pares de paredes paralelas, perpendiculares à direção da cota.
    ///
    /// Convenção de um vão:
    ///   FaceA         = centro de A + meia largura de A
    ///   FaceB         = centro de B - meia largura de B
    ///   Largura       = FaceB - FaceA
    ///   Enfrentamento = Min(fim_i) - Max(início_i)                   (sobreposição no eixo perpendicular)
    /// </summary>
    public static class GapFinder
    {
        private const double Epsilon = 1e-9;              // tolerância numérica (em pés)
        private const double PerpendicularDot = 0.0006;   // |dot(parede, cota)| acima disto: a parede não é perpendicular à cota
        private const double EnfrentamentoMinimoFeet = 0.9842519685039369;  // sobreposição mínima em pés = 300 mm

        /// <summary>
        /// Acha vãos entre pares de paredes paralelas. Cada par só gera vão se as paredes
        /// se enfrentam ao menos 300 mm no eixo perpendicular, se o vão tem largura positiva e
        /// se nenhuma parede intermediária dentro do vão enfrenta as duas ao menos 300 mm.
        /// </summary>
        public static List<Vao> Encontrar(
                IList<WallSegment> paredes,
                XYZ direcao)
        {
            var resultado = new List<Vao>();

            if (paredes == null || direcao == null) return resultado;

            // The Z component of the direction is ignored. A vertical direction yields no gaps.
            XYZ horizontal = new XYZ(direcao.X, direcao.Y, 0);
            if (horizontal.GetLength() < Epsilon) return resultado;
            XYZ unidade = horizontal.Normalize();
            XYZ perp = new XYZ(-unidade.Y, unidade.X, 0);  // perpendicular à direção da cota, no plano

            // Posição de cada parede ao longo da cota e extensão dela na perpendicular,
            // calculadas UMA VEZ por parede.
            var lista = new List<(int idx, double alongB, double halfWB, double startB, double endB)>();
            // idx keeps the position in the input list, so Vao.A and Vao.B still point into
            // `paredes` after walls are skipped and the list is sorted.
            for (int i = 0; i < paredes.Count; i++)
            {
                var p = paredes[i];
                // parede sem direção fica de fora
                if (p?.Direction == null) continue;
                // só paredes perpendiculares à direção da cota (dot ≈ 0)
                if (Math.Abs(p.Direction.DotProduct(unidade)) > PerpendicularDot) continue;
                // Start alone gives the position along the dimension because the wall is
                // perpendicular within the dot tolerance.
                double via = p.Start.DotProduct(unidade);
                double ext1 = p.Start.DotProduct(perp);
                double ext2 = p.End.DotProduct(perp);
                lista.Add((i, alongB: via, halfWB: p.HalfWidth, startB: Math.Min(ext1, ext2), endB: Math.Max(ext1, ext2)));
            }

            // After sorting, A is always before B, which is why faceA adds the half width and
            // faceB subtracts it.
            lista.Sort((x, y) => x.alongB.CompareTo(y.alongB));

            var vaos = new List<Vao>();
            for (int i = 0; i < lista.Count; i++)
            {
                // Every pair is tested, and each pair also scans the walls between them, so the
                // cost grows roughly with the cube of the wall count.
                for (int j = i + 1; j < lista.Count; j++)
                {
                    var A = lista[i];
                    var B = lista[j];

                    // Enfrentamento: Min(fim) - Max(início); abaixo de 300 mm o par não conta.
                    double minEnd = Math.Min(A.endB, B.endB);
                    double maxStart = Math.Max(A.startB, B.startB);
                    double enfrentamento = minEnd - maxStart;
                    // Example: A spans 0..10 ft across and B spans 9..20 ft, giving an overlap of
                    // 1 ft, which is at least 0.984 ft and counts.
                    if (enfrentamento < EnfrentamentoMinimoFeet)
                        continue;

                    // Faces das duas paredes voltadas para o vão.
                    double faceA = A.alongB + A.halfWB;
                    double faceB = B.alongB - B.halfWB;

                    // Largura nula ou negativa: paredes encostadas ou sobrepostas, não é vão.
                    if (faceB - faceA < Epsilon)
                        continue;

                    // Parede intermediária dentro do vão que enfrenta as duas: o par não é vão.
                    {
                        bool comida = false;
                        // Only walls between i and j in sorted order can lie inside the gap. A
                        // wall touching either face, within Epsilon, does not split it.
                        for (int k = i + 1; k < j; k++)
                        {
                            var C = lista[k];
                            if ((C.alongB - C.halfWB) <= faceA + Epsilon) continue;
                            if ((C.alongB + C.halfWB) >= faceB - Epsilon) continue;

                            double sobrepA = Math.Min(A.endB, C.endB) - Math.Max(A.startB, C.startB);
                            double sobrepB = Math.Min(B.endB, C.endB) - Math.Max(B.startB, C.startB);
                            // A wall inside the gap that faces only one of the two does not block
                            // the pair.
                            if (sobrepA >= EnfrentamentoMinimoFeet && sobrepB >= EnfrentamentoMinimoFeet)
                            { comida = true; break; }
                        }
                        if (comida) continue;
                    }

                    vaos.Add(new Vao
                    {
                        A = A.idx,
                        B = B.idx,
                        FaceA = faceA,
                        FaceB = faceB,
                        Enfrentamento = enfrentamento
                    });
                }
            }

            return vaos;
        }
    }
}
