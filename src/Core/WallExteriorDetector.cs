using Autodesk.Revit.DB;

namespace AutoDimension.Core;

/// <summary>
/// Classifica as paredes de um conjunto em externas e internas pela geometria do próprio conjunto:
/// uma parede é externa quando, do meio dela, a perpendicular para um lado sai do conjunto sem
/// cruzar outra parede e a do outro lado encontra parede do conjunto (ela fecha o contorno). As
/// demais são internas: com parede dos dois lados, ou soltas, sem contorno a fechar. Por isso a
/// classificação só faz sentido num conjunto definido (seleção ou construção principal).
/// </summary>
public static class WallExteriorDetector
{
    /// <summary>Ids das paredes externas do conjunto.</summary>
    public static HashSet<ElementId> FindExterior(IList<Wall> walls)
    {
        var tracados = walls.Select(w => (w.Id, Pontos: Tracado(w))).Where(t => t.Pontos != null).ToList();
        var externas = new HashSet<ElementId>();
        foreach (var parede in walls)
        {
            if (parede.Location is not LocationCurve lc || lc.Curve == null) continue;
            var meio = lc.Curve.Evaluate(0.5, true);
            var tangente = lc.Curve is Line l ? l.Direction : lc.Curve.ComputeDerivatives(0.5, true).BasisX.Normalize();
            var normal = new XYZ(-tangente.Y, tangente.X, 0).Normalize();
            var outras = tracados.Where(t => t.Id != parede.Id).Select(t => t.Pontos).ToList();
            if (Cruza(meio, normal, outras) != Cruza(meio, normal.Negate(), outras))
                externas.Add(parede.Id);
        }
        return externas;
    }

    /// <summary>O eixo da parede em planta como polilinha (arcos em 16 trechos).</summary>
    private static List<XYZ> Tracado(Wall wall)
    {
        if (wall.Location is not LocationCurve lc || lc.Curve == null) return null;
        int trechos = lc.Curve is Line ? 1 : 16;
        return Enumerable.Range(0, trechos + 1).Select(i => lc.Curve.Evaluate((double)i / trechos, true)).ToList();
    }

    /// <summary>Se a semirreta que parte de <paramref name="origem"/> cruza alguma das polilinhas.</summary>
    private static bool Cruza(XYZ origem, XYZ direcao, List<List<XYZ>> polilinhas)
    {
        foreach (var pontos in polilinhas)
            for (int i = 0; i + 1 < pontos.Count; i++)
            {
                var a = pontos[i];
                var b = pontos[i + 1];
                double ex = b.X - a.X, ey = b.Y - a.Y;
                double den = direcao.X * ey - direcao.Y * ex;
                if (Math.Abs(den) < 1e-12) continue;
                double qx = a.X - origem.X, qy = a.Y - origem.Y;
                double t = (qx * ey - qy * ex) / den;       // along the ray
                double s = (qx * direcao.Y - qy * direcao.X) / den; // along the segment
                if (t > 1e-6 && s >= -1e-9 && s <= 1 + 1e-9) return true;
            }
        return false;
    }
}
