using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace AutoDimension.Geometry
{
    /// <summary>
    /// Faixas de cotas FIXAS em torno do conjunto de eixos — estado do passe, não de uma cadeia.
    ///
    /// Cada família de direções guarda a extensão dos eixos na sua normal; a linha de
    /// cota de um nível fica fora dessa extensão, com margem constante:
    ///
    ///     fronteira superior:  max + margem + passo * nivel
    ///     fronteira inferior:  min - margem - passo * nivel
    /// </summary>
    public class DimensionBands
    {
        private const double Epsilon = 1e-9;
        private const double MesmaDirecaoDot = 0.9994;  // ~2°, igual ao ChainPlanner

        private readonly double _margem;
        private readonly double _passo;

        /// <summary>
        /// One entry per direction family, holding the extent of all axis endpoints along that
        /// family's normal.
        /// </summary>
        private readonly List<(XYZ perp, double min, double max)> _faixas = new();

        // Ocupação compartilhável entre cômodos. Chave: ângulo da normal da faixa
        // (multiplicado por 500) e posição da fronteira (em quartos de passo); valor:
        // os intervalos já reservados naquela linha.
        private readonly Dictionary<string, List<(double de, double ate)>> _ocupacao;

        private DimensionBands(double margemFeet, double passoFeet,
            Dictionary<string, List<(double, double)>> ocupacao)
        {
            _margem = margemFeet;
            _passo = passoFeet;
            // Passing a shared dictionary lets several rooms reserve against the same lines; null
            // gives private occupancy.
            _ocupacao = ocupacao ?? new Dictionary<string, List<(double, double)>>();
        }

        public static Dictionary<string, List<(double, double)>> NovaOcupacao() => new();

        public static DimensionBands De(IEnumerable<Line> eixos, double margemFeet, double passoFeet)
            => De(eixos, margemFeet, passoFeet, null);

        public static DimensionBands De(IEnumerable<Line> eixos, double margemFeet, double passoFeet,
            Dictionary<string, List<(double, double)>> ocupacaoCompartilhada)
        {
            var bandas = new DimensionBands(margemFeet, passoFeet, ocupacaoCompartilhada);
            if (eixos == null) return bandas;

            var extremos = new List<XYZ>();
            var perps = new List<XYZ>();

            foreach (var eixo in eixos)
            {
                if (eixo == null) continue;

                var a = Achata(eixo.GetEndPoint(0));
                var b = Achata(eixo.GetEndPoint(1));
                var d = b - a;
                // Degenerate axes contribute neither endpoints nor a direction.
                if (d.GetLength() < Epsilon) continue;

                extremos.Add(a); extremos.Add(b);
                // Holds the canonical axis direction; the band normal is derived from it below.
                perps.Add(Canonica(d.Normalize()));
            }

            if (extremos.Count == 0) return bandas;

            foreach (var perp in Familias(perps))
            {
                // Rotating the direction 90 degrees gives the normal, so min and max measure the
                // spread across the family.
                var comprimento = new XYZ(-perp.Y, perp.X, 0);

                double min = double.MaxValue, max = double.MinValue;
                foreach (var p in extremos)
                {
                    var com = p.DotProduct(comprimento);
                    min = Math.Min(min, com);
                    max = Math.Max(max, com);
                }

                bandas._faixas.Add((comprimento, min, max));
            }

            return bandas;
        }

        /// <summary>
        /// Posição da FRONTEIRA da faixa no nível pedido, ou null se nenhuma família de
        /// eixos tem a direção da cadeia.
        /// </summary>
        public double? Posicao(XYZ direcao, XYZ paraFora, int nivel)
        {
            if (direcao == null || paraFora == null) return null;

            var d = Canonica(new XYZ(direcao.X, direcao.Y, 0).Normalize());
            var perp = new XYZ(-d.Y, d.X, 0);

            foreach (var faixa in _faixas)
            {
                if (Math.Abs(faixa.perp.DotProduct(perp)) < MesmaDirecaoDot) continue;

                // Level 0 already sits one margin outside the extent; each further level adds one
                // step. For example, with max 10, margin 2 and step 1, level 2 lies at 14.
                return paraFora.DotProduct(perp) >= 0
                    ? faixa.max + _margem + nivel * _passo
                    : faixa.min - _margem - nivel * _passo;
            }

            return null;
        }

        /// <summary>Normal canônica (2D) de uma direção.</summary>
        public static XYZ PerpendicularCanonica(XYZ direcao)
        {
            var d = Canonica(new XYZ(direcao.X, direcao.Y, 0).Normalize());
            return new XYZ(-d.Y, d.X, 0);
        }

        /// <summary>
        /// Escolhe o primeiro nível livre a partir do pedido para o intervalo
        /// [<paramref name="de"/>, <paramref name="ate"/>] ao longo da direção e o
        /// reserva. Sem nível livre, devolve o pedido.
        /// </summary>
        public int ReservarNivel(XYZ direcao, XYZ paraFora, int nivelDesejado, double de, double ate)
        {
            var d = Canonica(new XYZ(direcao.X, direcao.Y, 0).Normalize());
            var perp = new XYZ(-d.Y, d.X, 0);
            var direita = paraFora.DotProduct(perp) >= 0;

            var indice = IndiceDaFamilia(perp);
            if (indice < 0) return nivelDesejado;

            var min = Math.Min(de, ate);
            var max = Math.Max(de, ate);
            const int limite = 12;

            // At most 12 levels are tried above the requested one; if all are taken, the requested
            // level is returned without being reserved.
            for (int n = nivelDesejado; n < nivelDesejado + limite; n++)
            {
                var fronteira = direita
                    ? _faixas[indice].max + _margem + n * _passo
                    : _faixas[indice].min - _margem - n * _passo;

                // The key rounds the normal's angle to 1/500 rad and the line position to quarter
                // steps, so nearby lines from different rooms share a slot.
                var chave = $"{Math.Round(Math.Atan2(-perp.X, perp.Y) * 500)}|{Math.Round(fronteira / (_passo / 4))}";
                if (!_ocupacao.TryGetValue(chave, out var usados))
                {
                    usados = new List<(double, double)>();
                    _ocupacao[chave] = usados;
                }

                var folga = _passo / 2;
                // Intervals on the same line need a gap of half a step; exact touching counts as a
                // clash.
                var livre = usados.All(u => max < u.de - folga || min > u.ate + folga);
                if (!livre) continue;

                usados.Add((min, max));
                return n;
            }

            return nivelDesejado;
        }

        /// <summary>
        /// Extensão dos eixos ao longo da direção da cadeia.
        /// </summary>
        public double? ExtensaoAoLongo(XYZ direcao)
        {
            if (direcao == null) return null;

            var d = Canonica(new XYZ(direcao.X, direcao.Y, 0).Normalize());
            // This looks up the family with the direction itself, not its normal, so it matches
            // the family whose normal lies along this direction and returns that family's spread.
            var indice = IndiceDaFamilia(d);
            if (indice < 0) return null;

            return _faixas[indice].max - _faixas[indice].min;
        }

        /// <summary>
        /// Lado da faixa mais próximo da parede. Se os dois lados estiverem a distâncias
        /// que diferem menos de meio passo, fica o lado preferido.
        /// </summary>
        public XYZ LadoMaisProximo(XYZ direcao, XYZ pontoDaParede, XYZ preferido)
        {
            var d = Canonica(new XYZ(direcao.X, direcao.Y, 0).Normalize());
            var perp = new XYZ(-d.Y, d.X, 0);

            var indice = IndiceDaFamilia(perp);
            if (indice < 0) return preferido;

            var posicao = pontoDaParede.DotProduct(perp);
            var distanciaAlto = Math.Abs(_faixas[indice].max + _margem - posicao);
            var distanciaBaixo = Math.Abs(posicao - (_faixas[indice].min - _margem));

            // A difference of less than half a step counts as a tie, which avoids flipping sides
            // on near-centred walls.
            if (Math.Abs(distanciaAlto - distanciaBaixo) < _passo / 2) return preferido;
            return distanciaAlto < distanciaBaixo ? perp : perp.Negate();
        }

        private int IndiceDaFamilia(XYZ perp)
        {
            for (int k = 0; k < _faixas.Count; k++)
            {
                if (Math.Abs(_faixas[k].perp.DotProduct(perp)) >= MesmaDirecaoDot) return k;
            }
            return -1;
        }

        private static List<XYZ> Familias(List<XYZ> direcoes)
        {
            var familias = new List<XYZ>();
            foreach (var d in direcoes)
            {
                bool nova = familias.All(f => Math.Abs(f.DotProduct(d)) < MesmaDirecaoDot);
                if (nova) familias.Add(d);
            }
            return familias;
        }

        private static XYZ Achata(XYZ p) => new XYZ(p.X, p.Y, 0);

        private static XYZ Canonica(XYZ d) =>
            d.X < -Epsilon || (Math.Abs(d.X) <= Epsilon && d.Y < 0) ? d.Negate() : d;
    }
}
