using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace AutoDimension.Geometry
{
    /// <summary>
    /// Registro das linhas de medida já desenhadas, indexado por direção.
    ///
    /// A chave é o ângulo da direção mais a projecção de cada canto no eixo das medidas.
    /// Uma cota nova conta como coberta quando as projecções dela formam um trecho contíguo
    /// das projecções de uma cota já registrada com o mesmo ângulo.
    /// </summary>
    public class MedidasDesenhadas
    {
        /// <summary>
        /// A dimension counts as covered only when some earlier dimension with the same angle holds
        /// all of its projections as one contiguous run. Input with no key (vertical or null
        /// direction, or fewer than two distinct projections) is never covered.
        /// </summary>
        public bool JaCoberta(XYZ direcao, IEnumerable<XYZ> pontos)
        {
            if (!Chave(direcao, pontos, out long angulo, out long[] projecoes))
                return false;
            if (!_porAngulo.TryGetValue(angulo, out List<long[]> anteriores))
                return false;

            foreach (long[] anterior in anteriores)
                if (CobreTrechos(anterior, projecoes))
                    return true;
            return false;
        }

        /// <summary>
        /// As projecções novas (ordenadas, ver Chave) formam um trecho contíguo das projecções
        /// anteriores? Cada uma é procurada por busca binária e os índices achados têm de ser
        /// consecutivos.
        /// </summary>
        private static bool CobreTrechos(long[] anterior, long[] novos)
        {
            // BinarySearch needs `anterior` sorted, which holds because Registrar stores only
            // Chave output. Example: earlier {0,61,120,200}, new {61,120}: indices 1,2, covered.
            // New {0,120}: indices 0,2, not covered.
            int a = System.Array.BinarySearch(anterior, novos[0]);
            if (a < 0) return false;                                // a cota nasce fora de qualquer marca existente
            for (int i = 1; i < novos.Length; i++)
            {
                int b = System.Array.BinarySearch(anterior, novos[i]);
                if (b < 0) return false;                            // projecção ausente no registro — não casa
                // New projections are sorted and distinct, so a contiguous run must advance
                // exactly one index at a time.
                if (b != a + 1) return false;                       // salto no anterior — não é trecho contíguo
                a = b;
            }
            return true;
        }

        /// <summary>
        /// As medidas A→B de uma sequência: CADA par de vizinhos precisa já ter sido medido.
        /// </summary>
        public bool ParesJaMedidos(IList<string> identidades)
        {
            // Fewer than two identities means there is no pair, so the chain is reported as not
            // measured.
            if (identidades == null || identidades.Count < 2)
                return false;
            for (int i = 1; i < identidades.Count; i++)
            {
                // identidade nula nunca casa par nenhum
                if (identidades[i - 1] == null || identidades[i] == null) return false;
                if (!_paresMedidos.Contains(Par(identidades[i - 1], identidades[i])))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Apara pelas pontas da cadeia os pares já medidos. Devolve true se ainda sobra
        /// ao menos um par entre inicio e fim.
        /// </summary>
        public bool Aparar(IList<string> identidades, out int inicio, out int fim)
        {
            inicio = 0;
            // Null input gives fim -1, a single identity gives fim 0; both return false below.
            fim = identidades == null ? -1 : identidades.Count - 1;
            if (identidades == null || identidades.Count < 2) return false;

            // Trimming stops at the first unmeasured pair or null identity. fim - inicio >= 1
            // keeps inicio + 1 and fim - 1 inside [inicio, fim].
            while (fim - inicio >= 1 &&
                   identidades[inicio] != null && identidades[inicio + 1] != null &&
                   _paresMedidos.Contains(Par(identidades[inicio], identidades[inicio + 1])))
                inicio++;
            while (fim - inicio >= 1 &&
                   identidades[fim] != null && identidades[fim - 1] != null &&
                   _paresMedidos.Contains(Par(identidades[fim - 1], identidades[fim])))
                fim--;
            // Example: a,b,c,d with a-b and c-d measured gives inicio 1 and fim 2, so b-c remains.
            return fim - inicio >= 1;
        }

        /// <summary>Identidades dos extremos de cada VÃO de uma cadeia (i e i+1).</summary>
        public static List<string> ParesDe(IList<string> identidades)
        {
            var r = new List<string>();
            if (identidades == null) return r;
            for (int i = 1; i < identidades.Count; i++)
            {
                // identidade nula em qualquer ponta: não devolve par nenhum.
                if (identidades[i - 1] == null || identidades[i] == null) return null;
                r.Add(Par(identidades[i - 1], identidades[i]));
            }
            return r;
        }

        /// <summary>Guarda os pares de uma sequência medida INTEIRA.</summary>
        public void RegistrarPares(IList<string> identidades)
        {
            if (identidades == null) return;
            for (int i = 1; i < identidades.Count; i++)
            {
                // identidade nula pula só este par; os outros vãos contam.
                if (identidades[i - 1] == null || identidades[i] == null) continue;
                _paresMedidos.Add(Par(identidades[i - 1], identidades[i]));
            }
        }

        /// <summary>
        /// Ordinal ordering makes Par(a,b) equal Par(b,a), so the direction of a span does not
        /// matter.
        /// </summary>
        private static string Par(string a, string b) =>
            string.CompareOrdinal(a, b) <= 0 ? a + "\u0001" + b : b + "\u0001" + a;

        /// <summary>
        /// Registra as projecções de uma cota recém-desenhada, para a próxima não repetir.
        /// </summary>
        public void Registrar(XYZ direcao, IEnumerable<XYZ> pontos)
        {
            if (!Chave(direcao, pontos, out long angulo, out long[] projecoes))
                return;
            if (!_porAngulo.TryGetValue(angulo, out List<long[]> lista))
            {
                lista = new List<long[]>();
                _porAngulo[angulo] = lista;
            }
            // The same projections may be registered more than once. Each call adds another entry.
            lista.Add(projecoes);
        }

        /// <summary>
        /// Chave = ângulo (1 mrad) + projecção de cada canto no eixo das medidas em passos
        /// de 5 mm, sem repetidos, ordenada. O ângulo separa as direções; as projecções,
        /// os trechos medidos.
        /// </summary>
        private static bool Chave(XYZ direcao, IEnumerable<XYZ> pontos,
                                  out long angulo, out long[] projecoes)
        {
            angulo = 0;
            projecoes = null;
            if (direcao == null || pontos == null) return false;

            XYZ horizontal = new XYZ(direcao.X, direcao.Y, 0);
            if (horizontal.GetLength() < 1e-9) return false;
            XYZ unidade = horizontal.Normalize();
            // Opposite directions are flipped to one sign so they give the same angle. The angle
            // stays within about -1571..1571 mrad.
            if (unidade.X < -1e-9 || (System.Math.Abs(unidade.X) <= 1e-9 && unidade.Y < 0))
                unidade = unidade.Negate();

            angulo = (long)System.Math.Round(System.Math.Atan2(unidade.Y, unidade.X) * 1000.0);

            var set = new HashSet<long>();
            foreach (XYZ p in pontos)
            {
                if (p == null) continue;
                // 0.016404... ft is 5 mm. A projection of 1 ft (304.8 mm) becomes round(60.96) =
                // 61.
                set.Add((long)System.Math.Round((p.X * unidade.X + p.Y * unidade.Y) / 0.016404199475065617));
            }
            // Corners that fall in the same 5 mm step merge. Fewer than two distinct steps give no
            // key.
            if (set.Count < 2) return false;
            projecoes = set.ToArray();
            System.Array.Sort(projecoes);                        // Chave ordenada — CobreTrechos depende disso
            return true;
        }

        // por ÂNGULO; as projecções de cada cota registrada ficam na lista.
        private readonly Dictionary<long, List<long[]>>
            _porAngulo = new Dictionary<long, List<long[]>>();

        // pares de vizinhos já medidos — ver ParesJaMedidos acima.
        private readonly HashSet<string> _paresMedidos = new HashSet<string>();
    }
}
