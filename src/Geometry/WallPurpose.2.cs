using System;
using Autodesk.Revit.DB;

namespace AutoDimension.Geometry;

/// <summary>
/// Classifica paredes para escolha de ponto de cota. Não é regra de negócio
/// arquitetônica; é filtro objetivo: revestimento não é estrutura.
/// </summary>
public static class WallPurpose
{
    /// <summary>
    /// False apenas para forros (Soffit). Uso deliberadamente permissivo: sem tipo
    /// ou com erro de leitura, a parede é cotável.
    /// </summary>
    public static bool IsDimensionable(Wall wall)
    {
        // A missing wall is the one case that counts as not dimensionable by default.
        if (wall == null) return false;
        try
        {
            var type = wall.WallType;
            // A wall with no type counts as dimensionable. Only Soffit is excluded.
            return type == null || type.Function != WallFunction.Soffit;
        }
        catch (Exception)
        {
            // A read error keeps the wall rather than losing it.
            return true;
        }
    }
}
