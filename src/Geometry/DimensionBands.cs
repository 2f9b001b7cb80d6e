using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace AutoDimension.Geometry;

// Bandas de cota: o feixe mora fora do embrulho das linhas de eixo. Cada família de
// direção guarda a faixa que as linhas ocupam na perpendicular dela.
public class DimensionBands
{
    private const double Epsilon = 1e-9;
    private const double MesmaDirecaoDot = 0.9994; // ~atan(0.035) rad, alinhamento tolerado

    private readonly double _margem;
    private readonly double _passo;
    private readonly Dictionary<string, List<(double Min, double Max)>> _ocupacao;

    // Faixa de cada família de direção, como (perpendicular canônica, min da projeção,
    // max da projeção).
    private readonly List<(XYZ Direcao, double Min, double Max)> _faixas = new();

    private DimensionBands(double margemFeet, double passoFeet, Dictionary<string, List<(double Min, double Max)>>? ocupacao)
    {
        _margem = margemFeet;
        _passo = passoFeet;

        // A ocupação pode ser compartilhada entre instâncias, para que cotas de varreduras
        // diferentes não caiam na mesma corda da mesma banda.
        _ocupacao = ocupacao ?? new Dictionary<string, List<(double Min, double Max)>>();
    }

    // Nova ocupação para várias varreduras no mesmo comando: elas a passam adiante.
    public static Dictionary<string, List<(double Min, double Max)>> NovaOcupacao() => new();

    public static DimensionBands De(IEnumerable<Line>? eixos, double margemFeet, double passoFeet)
        => De(eixos, margemFeet, passoFeet, null);

    public static DimensionBands De(IEnumerable<Line>? eixos, double margemFeet, double passoFeet,
        Dictionary<string, List<(double Min, double Max)>>? ocupacaoCompartilhada)
    {
        var bandas = new DimensionBands(margemFeet, passoFeet, ocupacaoCompartilhada);
        // With no axes there are no families. Posicao and ExtensaoAoLongo then return null, and
        // ReservarNivel returns the requested level.
        if (eixos == null) return bandas;

        // Pontas achatadas de todas as linhas, e as direções já canonicalizadas para que
        // eixos paralelos caiam na mesma família.
        var pontos = new List<XYZ>();
        var direcoesDoEixo = new List<XYZ>();

        foreach (var l in eixos)
        {
            if (l == null) continue;
            var a = Achata(l.GetEndPoint(0));
            var b = Achata(l.GetEndPoint(1));
            var d = b - a;
            // Lines that collapse to a point in plan are skipped.
            if (d.GetLength() < Epsilon) continue;

            pontos.Add(a);
            pontos.Add(b);
            direcoesDoEixo.Add(Canonica(d.Normalize()));
        }

        if (pontos.Count == 0) return bandas;

        // Each family's band is measured over the end points of all axes, not only its own, so the
        // band sits outside every line.
        foreach (var f in Familias(direcoesDoEixo))
        {
            var perp = new XYZ(-f.Y, f.X, 0);

            double min = double.MaxValue, max = double.MinValue;
            foreach (var p in pontos)
            {
                double v = p.DotProduct(perp);
                if (v < min) min = v;
                if (v > max) max = v;
            }

            // The stored vector is the family's perpendicular, not its direction. Every lookup
            // compares against perpendiculars.
            bandas._faixas.Add((perp, min, max));
        }

        return bandas;
    }

    // Posição da banda, na perpendicular da direção informada, do lado paraFora. Null
    // quando a direção não é de nenhuma família conhecida.
    public double? Posicao(XYZ? direcao, XYZ? paraFora, int nivel)
    {
        if (direcao == null || paraFora == null) return null;

        var dirCanon = Canonica(new XYZ(direcao.X, direcao.Y, 0).Normalize());
        var perp = new XYZ(-dirCanon.Y, dirCanon.X, 0);

        foreach (var f in _faixas)
        {
            if (Math.Abs(f.Direcao.DotProduct(perp)) < MesmaDirecaoDot) continue;

            // Positive side goes beyond Max, the other below Min. For example, Max 10, margin 1,
            // step 0.5 and level 2 give 12. The side is read on the family's own perpendicular:
            // the query's may point the other way.
            return paraFora.DotProduct(f.Direcao) >= 0
                ? f.Max + _margem + nivel * _passo
                : f.Min - _margem - nivel * _passo;
        }

        return null;
    }

    // Perpendicular canonicalizada da direção.
    public static XYZ PerpendicularCanonica(XYZ direcao)
    {
        var dirCanon = Canonica(new XYZ(direcao.X, direcao.Y, 0).Normalize());
        return new XYZ(-dirCanon.Y, dirCanon.X, 0);
    }

    // Cada corda (ângulo quantizado, offset quantizado) guarda os intervalos já marcados;
    // devolve o primeiro nível a partir do desejado em que o intervalo cabe.
    public int ReservarNivel(XYZ direcao, XYZ paraFora, int nivelDesejado, double de, double ate)
    {
        var dirCanon = Canonica(new XYZ(direcao.X, direcao.Y, 0).Normalize());
        var perp = new XYZ(-dirCanon.Y, dirCanon.X, 0);
        int fam = IndiceDaFamilia(perp);
        if (fam < 0) return nivelDesejado;
        perp = _faixas[fam].Direcao; // a da família: a da consulta pode apontar ao contrário
        bool lado = paraFora.DotProduct(perp) >= 0;

        double min = Math.Min(de, ate), max = Math.Max(de, ate);

        // At most 12 levels are tried. If all are taken, the requested level comes back and
        // nothing is reserved.
        for (int n = nivelDesejado; n < nivelDesejado + 12; n++)
        {
            double offset = lado
                ? _faixas[fam].Max + _margem + n * _passo
                : _faixas[fam].Min - _margem - n * _passo;

            // Offset quantizado em quartos de passo.
            string chave = $"{Math.Round(Math.Atan2(-perp.X, perp.Y) * 500)}|" +
                           $"{Math.Round(offset / (_passo / 4))}";
            if (!_ocupacao.TryGetValue(chave, out var ocupados))
            {
                ocupados = new List<(double, double)>();
                _ocupacao[chave] = ocupados;
            }

            // Folga de meio passo entre intervalos na mesma corda.
            double folga = _passo / 2;
            // Free means clear of every stored interval by more than half a step. For example,
            // step 1 and stored (0, 5): (5.4, 8) is taken because 5.4 is not above 5.5.
            bool livre = ocupados.All(o => max < o.Min - folga || min > o.Max + folga);

            if (livre)
            {
                // The reservation stays in the shared dictionary, so calling order decides who
                // gets the lower levels.
                ocupados.Add((min, max));
                return n;
            }
        }

        return nivelDesejado;
    }

    // Extensão, ao longo da direção, da faixa que o feixe inteiro ocupa. Null quando a
    // direção não é de nenhuma família conhecida.
    public double? ExtensaoAoLongo(XYZ? direcao)
    {
        if (direcao == null) return null;
        var dirCanon = Canonica(new XYZ(direcao.X, direcao.Y, 0).Normalize());
        // Direction is matched against the stored perpendiculars. So this needs a family running
        // across the given direction, whose Max − Min is then the span measured along it.
        int fam = IndiceDaFamilia(dirCanon);
        if (fam < 0) return null;
        return _faixas[fam].Max - _faixas[fam].Min;
    }

    // Lado em que a banda cai: o da borda mais perto do ponto da parede. Em empate
    // (diferença menor que meio passo) fica o preferido.
    public XYZ LadoMaisProximo(XYZ direcao, XYZ pontoDaParede, XYZ preferido)
    {
        var dirCanon = Canonica(new XYZ(direcao.X, direcao.Y, 0).Normalize());
        var perp = new XYZ(-dirCanon.Y, dirCanon.X, 0);

        int fam = IndiceDaFamilia(perp);
        if (fam < 0) return preferido;
        perp = _faixas[fam].Direcao; // a da família: a da consulta pode apontar ao contrário

        double projParede = pontoDaParede.DotProduct(perp);
        // Distances from the wall point to the level-0 band on each side.
        double dMax = Math.Abs(_faixas[fam].Max + _margem - projParede);
        double dMin = Math.Abs(projParede - (_faixas[fam].Min - _margem));

        if (Math.Abs(dMax - dMin) < _passo / 2) return preferido;
        // Returns a unit perpendicular of the canonical direction, suitable as paraFora for
        // Posicao and ReservarNivel.
        return dMax < dMin ? perp : perp.Negate();
    }

    private int IndiceDaFamilia(XYZ perp)
    {
        for (int i = 0; i < _faixas.Count; i++)
        {
            if (Math.Abs(_faixas[i].Direcao.DotProduct(perp)) >= MesmaDirecaoDot)
                return i;
        }
        return -1;
    }

    // Direções que não se alinham com nenhuma família já vista abrem família própria.
    private static List<XYZ> Familias(List<XYZ> direcoes)
    {
        var familias = new List<XYZ>();
        foreach (var d in direcoes)
        {
            // The first direction of a family is its representative, and later directions are
            // compared only with representatives. This stops small differences from chaining one
            // family into the next.
            bool nova = familias.All(f => Math.Abs(f.DotProduct(d)) < MesmaDirecaoDot);
            if (nova) familias.Add(d);
        }
        return familias;
    }

    private static XYZ Achata(XYZ p) => new(p.X, p.Y, 0);

    // Direção módulo 180: o sinal do eixo da parede varia, então a forma canônica tem X
    // positivo (ou Y positivo quando X é zero).
    private static XYZ Canonica(XYZ d) =>
        d.X < -Epsilon || (Math.Abs(d.X) <= Epsilon && d.Y < 0) ? d.Negate() : d;
}
