using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace AutoDimension.Geometry
{
    /// <summary>
    /// Registro das medidas já desenhadas na sessão: por ângulo e conjunto de
    /// projeções dos pontos, e por pares consecutivos de identidades de faces.
    /// Uma medida contida numa já registrada é considerada coberta.
    /// </summary>
    public class MedidasDesenhadas
    {
        public bool JaCoberta(XYZ direcao, IEnumerable<XYZ> pontos)
        {
            // Quantised points are compared at a fixed angle key; a direction off by more than
            // rounding lands in a different bucket.
            if (!Chave(direcao, pontos, out var angulo, out var projecoes)) return false;
            if (!_porAngulo.TryGetValue(angulo, out var medidas)) return false;

            // Embutida em alguma já medida = coberta (não desenha).
            foreach (var medida in medidas)
                if (projecoes.IsSubsetOf(medida)) return true;

            return false;
        }

        /// <summary>
        /// Os PARES consecutivos de uma cadeia, cada um com as duas identidades em
        /// ordem ordinal.
        ///
        /// null = a cadeia tem face sem identidade entre as faces medidas.
        /// </summary>
        public static List<string> ParesDe(IList<string> identidades)
        {
            var pares = new List<string>();
            if (identidades == null) return pares;

            for (int i = 1; i < identidades.Count; i++)
            {
                // A single face without identity makes the whole chain unpairable, which is
                // signalled by null rather than a partial list.
                if (identidades[i - 1] == null || identidades[i] == null) return null;
                pares.Add(Par(identidades[i - 1], identidades[i]));
            }
            return pares;
        }

        /// <summary>Todos os pares consecutivos da cadeia já foram medidos?</summary>
        public bool ParesJaMedidos(IList<string> identidades)
        {
            if (identidades == null || identidades.Count < 2) return false;
            for (int i = 1; i < identidades.Count; i++)
            {
                if (identidades[i - 1] == null || identidades[i] == null) return false;
                if (!_paresMedidos.Contains(Par(identidades[i - 1], identidades[i]))) return false;
            }
            return true;
        }

        /// <summary>
        /// Remove do INÍCIO e do FIM da cadeia cada medida cujo par já foi medido,
        /// avançando o extremo. false quando não sobra nenhum par.
        /// </summary>
        public bool Aparar(IList<string> identidades, out int inicio, out int fim)
        {
            inicio = 0;
            fim = identidades == null ? -1 : identidades.Count - 1;
            if (identidades == null || identidades.Count < 2)
                return identidades != null && identidades.Count >= 2;

            // Trimming stops at the first unmeasured or identity-less pair, so gaps in the middle
            // are kept.
            while (fim - inicio >= 1 && identidades[inicio] != null && identidades[inicio + 1] != null
                   && _paresMedidos.Contains(Par(identidades[inicio], identidades[inicio + 1])))
                inicio++;
            while (fim - inicio >= 1 && identidades[fim] != null && identidades[fim - 1] != null
                   && _paresMedidos.Contains(Par(identidades[fim - 1], identidades[fim])))
                fim--;

            return fim - inicio >= 1;
        }

        public void RegistrarPares(IList<string> identidades)
        {
            if (identidades == null) return;
            for (int i = 1; i < identidades.Count; i++)
            {
                if (identidades[i - 1] == null || identidades[i] == null) continue;
                _paresMedidos.Add(Par(identidades[i - 1], identidades[i]));
            }
        }

        private static string Par(string a, string b)
            => string.CompareOrdinal(a, b) <= 0 ? a + "\x1" + b : b + "\x1" + a;

        public void Registrar(XYZ direcao, IEnumerable<XYZ> pontos)
        {
            if (!Chave(direcao, pontos, out var angulo, out var projecoes)) return;

            if (!_porAngulo.TryGetValue(angulo, out var medidas))
            {
                medidas = new List<HashSet<long>>();
                _porAngulo[angulo] = medidas;
            }
            medidas.Add(projecoes);
        }

        private static bool Chave(XYZ direcao, IEnumerable<XYZ> pontos,
            out long angulo, out HashSet<long> projecoes)
        {
            angulo = 0;
            projecoes = null;
            if (direcao == null || pontos == null) return false;

            var d = new XYZ(direcao.X, direcao.Y, 0);
            if (d.GetLength() < 1e-9) return false;
            d = d.Normalize();
            if (d.X < -1e-9 || (Math.Abs(d.X) <= 1e-9 && d.Y < 0)) d = d.Negate();

            // The angle is stored in milliradians after canonicalisation, so opposite directions
            // share a key.
            angulo = (long)Math.Round(Math.Atan2(d.Y, d.X) * 1000.0);

            projecoes = new HashSet<long>();
            foreach (var p in pontos)
            {
                if (p == null) continue;
                // Projections are quantised to 5 mm (0.0164 ft); points closer than that along d
                // merge.
                projecoes.Add((long)Math.Round((p.X * d.X + p.Y * d.Y) / 0.016404199475065617));
            }

            // Uma medida só existe com dois pontos distintos.
            return projecoes.Count >= 2;
        }

        private readonly Dictionary<long, List<HashSet<long>>> _porAngulo = new();
        private readonly HashSet<string> _paresMedidos = new();
    }
}
