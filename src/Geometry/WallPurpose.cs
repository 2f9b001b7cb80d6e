using Autodesk.Revit.DB;

namespace AutoDimension.Geometry
{
    /// <summary>
    /// Decide que paredes são medidas a partir da função do tipo de parede.
    /// </summary>
    public static class WallPurpose
    {
        /// <summary>
        /// <c>True</c> quando a parede é dimensionável: tipo ausente ou com função
        /// diferente de <c>Soffit</c>. Parede nula não é dimensionável.
        /// </summary>
        public static bool IsDimensionable(Wall wall)
        {
            if (wall == null) return false;
            try
            {
                WallType wt = wall.WallType;
                // Only the Soffit function is excluded. A wall whose type comes back null is still
                // dimensioned.
                return wt == null || wt.Function != WallFunction.Soffit;
            }
            catch (System.Exception)
            {
                return true; // sem tipo determinável, a parede é medida
            }
        }
    }
}
