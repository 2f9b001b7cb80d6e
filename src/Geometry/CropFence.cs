using System;
using Autodesk.Revit.DB;

namespace AutoDimension.Geometry;

// Janela de crop da vista ativa, no plano. Fora dela, pontos e linhas não valem, e a
// extensão do feixe para na borda.
public class CropFence
{
    private readonly double _minX, _minY, _maxX, _maxY;

    public bool Ativa { get; }

    private CropFence()
    {
        Ativa = false;
    }

    private CropFence(double minX, double minY, double maxX, double maxY)
    {
        (_minX, _minY, _maxX, _maxY) = (minX, minY, maxX, maxY);
        Ativa = true;
    }

    /// <summary>
    /// A new inactive fence each time; it accepts every point and line.
    /// </summary>
    public static CropFence Nenhuma => new();

    public static CropFence De(View? view)
    {
        if (view == null) return Nenhuma;
        try
        {
            // Usa a CropBox da vista só quando o crop está ativo.
            if (!view.CropBoxActive) return Nenhuma;
            var box = view.CropBox;
            if (box == null) return Nenhuma;

            // A CropBox vem no sistema da vista; o transform leva os cantos para o modelo.
            var t = box.Transform ?? Transform.Identity;
            double minX = double.MaxValue, minY = double.MaxValue;
            double maxX = double.MinValue, maxY = double.MinValue;
            // All eight corners go through the transform so that a rotated crop box still gets
            // bounds in model X and Y. The result is the axis-aligned rectangle around the rotated
            // box, and Z is dropped.
            foreach (double x in new[] { box.Min.X, box.Max.X })
            foreach (double y in new[] { box.Min.Y, box.Max.Y })
            foreach (double z in new[] { box.Min.Z, box.Max.Z })
            {
                var p = t.OfPoint(new XYZ(x, y, z));
                minX = Math.Min(minX, p.X);
                maxX = Math.Max(maxX, p.X);
                minY = Math.Min(minY, p.Y);
                maxY = Math.Max(maxY, p.Y);
            }
            return new CropFence(minX, minY, maxX, maxY);
        }
        catch (Exception)
        {
            // Any failure while reading the crop leaves no fence, so nothing gets filtered.
            return Nenhuma;
        }
    }

    public bool Contem(XYZ? ponto)
    {
        if (!Ativa || ponto == null) return true;
        // Edges are inclusive.
        return ponto.X >= _minX && ponto.X <= _maxX && ponto.Y >= _minY && ponto.Y <= _maxY;
    }

    // Linha só é válida se as duas pontas entram.
    public bool Contem(Line? linha)
    {
        if (!Ativa || linha == null) return true;
        return Contem(linha.GetEndPoint(0)) && Contem(linha.GetEndPoint(1));
    }

    // Distância, ao longo de (dirX, dirY), de origem até a primeira borda do retângulo.
    // double.MaxValue quando a fence não está ativa ou a direção não cruza nenhuma borda.
    public double DistanciaAteABorda(XYZ? origem, XYZ? direcao)
    {
        if (!Ativa || origem == null || direcao == null) return double.MaxValue;
        double melhor = double.MaxValue;
        foreach (var (dComp, oComp, minC, maxC) in new[]
            { (direcao.X, origem.X, _minX, _maxX), (direcao.Y, origem.Y, _minY, _maxY) })
        {
            // A direction with almost no component on this axis never reaches this pair of edges.
            if (Math.Abs(dComp) < 1e-9) continue;
            // t is in multiples of the direction's length. For example, origin X 2, max X 10 and
            // direction (1, 0) give t = 8.
            double t = dComp > 0 ? (maxC - oComp) / dComp : (minC - oComp) / dComp;
            melhor = Math.Min(melhor, t);
        }
        // An origin already past an edge gives a negative t, which is clamped to 0.
        return Math.Max(0, melhor);
    }
}
