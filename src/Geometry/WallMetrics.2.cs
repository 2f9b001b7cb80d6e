using System;
using Autodesk.Revit.DB;

namespace AutoDimension.Geometry;

/// <summary>
/// Geometria de parede. Revit guarda o eixo (Location.Curve), não a face — a cota
/// nasce do eixo, e esta classe converte o offset de face sem repetir a regra.
/// </summary>
public static class WallMetrics
{
    /// <summary>
    /// Meia espessura da parede. Face = eixo ± este valor, perpendicular à parede.
    /// Devolve 0 se a parede for inválida — o chamador trata como eixo, sem face.
    /// </summary>
    public static double HalfWidth(Wall wall)
    {
        // Zero tells the caller to treat the wall as its axis line, with no face offset.
        if (wall == null) return 0;

        try
        {
            // Wall.Width já vem em pés internos. Não recalcular por WallType:
            // Width é o valor autoritativo do elemento, incluindo paredes com layers.
            return wall.Width / 2.0;
        }
        catch (Exception)
        {
            // An unreadable Width also falls back to the axis.
            return 0;
        }
    }
}
