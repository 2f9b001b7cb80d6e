using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace AutoDimension.Geometry
{
    /// <summary>
    /// Uma unidade de medida candidata a entrar numa cadeia.
    /// </summary>
    public class ChainCandidate
    {
        public XYZ Direction;   // direção da unidade
        public XYZ Outward;     // lado em que a face fica
        public XYZ Point;       // ponto de ancoragem da face
        public double De;       // início
        public double Ate;      // fim
    }

    /// <summary>Uma parede paralela à unidade, projetada na normal da cota (pés). Alimenta o caminho livre.</summary>
    public class ParedeNoCaminho
    {
        public double Posicao;  // localização ao longo da normal da cota
        public double De;       // extensão da parede ao longo da unidade (mín.)
        public double Ate;      // (máx.)
    }

    /// <summary>
    /// Agrupa as medidas do cômodo em cadeias: medidas com a mesma direção (±2°) e
    /// a face voltada para o mesmo lado entram na mesma cadeia.
    /// </summary>
    public static class ChainPlanner
    {
        private const double Epsilon = 1e-9;
        /// <summary>
        /// A dot of 0.9994 is the cosine of roughly 2 degrees; comparisons use the absolute dot, so
        /// opposite directions also match.
        /// </summary>
        private const double MesmaDirecaoDot = 0.9994;   // ~2°
        /// <summary>
        /// 50 mm expressed in feet (0.05 / 0.3048); walls this close to either the face or the line
        /// do not count as between them.
        /// </summary>
        private const double Tolerancia = 0.16404199475065617;     // pés = 50 mm

        /// <summary>
        /// O caminho entre a face e a linha de cota está livre? Uma parede paralela
        /// estritamente entre as duas (além da tolerância) que toque a faixa
        /// [<paramref name="de"/>, <paramref name="ate"/>] bloqueia a unidade.
        /// </summary>
        /// <returns>false: alguma parede paralela bloqueia o caminho.</returns>
        public static bool CaminhoLivre(
            double posicaoDaFace,
            double posicaoDaLinha,
            double de,
            double ate,
            IEnumerable<ParedeNoCaminho> paralelas)
        {
            if (paralelas == null) return true;

            // Sorting both ends lets the face lie on either side of the dimension line.
            var entre0 = Math.Min(posicaoDaFace, posicaoDaLinha);
            var entre1 = Math.Max(posicaoDaFace, posicaoDaLinha);
            var trecho0 = Math.Min(de, ate);
            var trecho1 = Math.Max(de, ate);

            foreach (var parede in paralelas)
            {
                if (parede == null) continue;

                // Só bloqueia o que está entre a face e a linha de cota.
                if (parede.Posicao <= entre0 + Tolerancia) continue;
                // Both bounds are strict after the tolerance, so a wall lying on the face itself
                // never blocks its own measurement.
                if (parede.Posicao >= entre1 - Tolerancia) continue;

                var run0 = Math.Min(parede.De, parede.Ate);
                var run1 = Math.Max(parede.De, parede.Ate);

                // Não toca a faixa da cota.
                if (run1 < trecho0 || run0 > trecho1) continue;

                return false;
            }

            return true;
        }

        /// <summary>
        /// 2D puro (z=0). Candidatos com direção/saída nula vão sozinhos — nunca se
        /// agrupam por acaso. Cada cadeia é uma lista de índices na ordem de entrada.
        /// </summary>
        public static List<List<int>> Planejar(IList<ChainCandidate> candidatos)
        {
            var cadeias = new List<List<int>>();
            if (candidatos == null) return cadeias;

            // One head per chain, kept at the same index as its chain; a null head marks a chain
            // that must stay single.
            var cabecas = new List<(XYZ dir, bool fora)>();

            for (int i = 0; i < candidatos.Count; i++)
            {
                var c = candidatos[i];
                if (c?.Direction == null || c.Outward == null)
                {
                    cadeias.Add(new List<int> { i });
                    cabecas.Add((null, false));
                    continue;
                }

                // Canonical sense makes d and -d give the same key, so a wall drawn in reverse
                // still joins the chain.
                var d = Canonica(Achata(c.Direction).Normalize());
                var perp = new XYZ(-d.Y, d.X, 0);
                // The side flag is taken against the canonical normal, so it stays consistent
                // whichever way the source direction pointed.
                var fora = c.Outward.DotProduct(perp) >= 0;

                int alvo = -1;
                // The first matching head wins, so membership depends on input order, and the
                // comparison is against the head only, not against every member.
                for (int k = 0; k < cabecas.Count; k++)
                {
                    if (cabecas[k].dir == null) continue;
                    if (cabecas[k].fora != fora) continue;                 // mesmo lado
                    if (Math.Abs(cabecas[k].dir.DotProduct(d)) < MesmaDirecaoDot) continue; // mesma direção
                    alvo = k; break;
                }

                if (alvo >= 0)
                {
                    cadeias[alvo].Add(i);
                }
                else
                {
                    cadeias.Add(new List<int> { i });
                    cabecas.Add((d, fora));
                }
            }
            return cadeias;
        }

        private static XYZ Achata(XYZ p) => new XYZ(p.X, p.Y, 0);

        private static XYZ Canonica(XYZ d) =>
            d.X < -Epsilon || (Math.Abs(d.X) <= Epsilon && d.Y < 0) ? d.Negate() : d;
    }
}
