using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;

namespace AutoDimension.Geometry;

public class ChainCandidate
{
    public XYZ Point;

    // Faixa ocupada pelo candidato, como (De, Ate).
    public double De;
    public double Ate;

    // Direção ao longo da linha de cotas; null deixa o candidato sozinho no próprio grupo.
    public XYZ Direction;

    // Lado de fora da parede, achatado no plano; decide em qual grupo o candidato cai.
    public XYZ Outward;
}

// Outra parede paralela ao feixe, no caminho da linha de cotas. Posição em feet sobre a
// linha perpendicular à direção, e o intervalo (De, Ate) que ela ocupa nessa linha.
public class ParedeNoCaminho
{
    public double Posicao;
    public double De;
    public double Ate;
}

// Planejador puro da corrente de cotas, sem nada do Revit em volta. Recebe os candidatos
// e os agrupa por direção e lado da parede.
public static class ChainPlanner
{
    private const double Epsilon = 1e-9;
    private const double MesmaDirecaoDot = 0.9994; // ~atan(0.035) rad, alinhamento tolerado

    // Distância de decisão para "a outra parede está no caminho": 0,05 m em feet.
    private const double Tolerancia = 0.16404199475065617;

    // Uma parede paralela estritamente entre a face e a linha de cotas, e cujo vão cobre o
    // trecho, bloqueia o caminho.
    public static bool CaminhoLivre(double posicaoDaFace, double posicaoDaLinha,
        double de, double ate, IEnumerable<ParedeNoCaminho>? paralelas)
    {
        // A null list means nothing stands in the way.
        if (paralelas == null) return true;

        double entreFace = Math.Min(posicaoDaFace, posicaoDaLinha);
        double entreLinha = Math.Max(posicaoDaFace, posicaoDaLinha);
        double trechoMin = Math.Min(de, ate);
        double trechoMax = Math.Max(de, ate);

        foreach (var p in paralelas)
        {
            if (p == null) continue;
            // Walls within 0.05 m of the face or of the dimension line do not count; only walls
            // clearly between the two can block.
            if (p.Posicao <= entreFace + Tolerancia) continue;
            if (p.Posicao >= entreLinha - Tolerancia) continue;

            // Só corta o trecho se o vão dela cobrir de fato a borda.
            double delaMin = Math.Min(p.De, p.Ate);
            double delaMax = Math.Max(p.De, p.Ate);
            // The spans only need to overlap, and touching ends count as a block. For example, a
            // trecho of (2, 5) is blocked by a wall spanning (5, 9).
            if (delaMax < trechoMin || delaMin > trechoMax) continue;

            return false;
        }

        return true;
    }

    public static List<List<int>> Planejar(IList<ChainCandidate> candidatos)
    {
        var grupos = new List<List<int>>();
        if (candidatos == null) return grupos;

        // Cada grupo: direção dele e o lado da parede. Candidato entra no grupo da mesma
        // direção (módulo 180) e do mesmo lado; o resto abre grupo novo.
        var direcoes = new List<(XYZ Direcao, bool Lado)>();

        for (int i = 0; i < candidatos.Count; i++)
        {
            var c = candidatos[i];
            if (c?.Direction == null || c.Outward == null)
            {
                grupos.Add(new List<int> { i });
                direcoes.Add((null, false));
                continue;
            }

            // Dropping Z and canonicalizing makes a direction and its reverse identical, so the
            // side test below is measured against the same perpendicular for both.
            var dir = Canonica(Achata(c.Direction).Normalize());
            var perp = new XYZ(-dir.Y, dir.X, 0);
            // Side is judged against the left perpendicular of the canonical direction. An outward
            // vector exactly along the line (dot 0) counts as the true side.
            bool lado = c.Outward.DotProduct(perp) >= 0;

            int grupo = -1;
            for (int g = 0; g < direcoes.Count; g++)
            {
                if (direcoes[g].Direcao == null) continue;
                // The side is read on the group's own perpendicular: this candidate's may point
                // the other way.
                if (direcoes[g].Lado != (c.Outward.DotProduct(new XYZ(-direcoes[g].Direcao.Y, direcoes[g].Direcao.X, 0)) >= 0)) continue;
                // The first group within tolerance wins, so the order of the candidates decides
                // which group a borderline direction joins.
                if (Math.Abs(direcoes[g].Direcao.DotProduct(dir)) < MesmaDirecaoDot) continue;
                grupo = g;
                break;
            }

            if (grupo >= 0)
            {
                grupos[grupo].Add(i);
            }
            else
            {
                grupos.Add(new List<int> { i });
                direcoes.Add((dir, lado));
            }
        }

        // Every index appears in exactly one group. Groups come out in order of their first
        // member.
        return grupos;
    }

    private static XYZ Achata(XYZ p) => new(p.X, p.Y, 0);

    private static XYZ Canonica(XYZ d) =>
        d.X < -Epsilon || (Math.Abs(d.X) <= Epsilon && d.Y < 0) ? d.Negate() : d;
}
