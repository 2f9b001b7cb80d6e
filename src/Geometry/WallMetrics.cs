using System;
using Autodesk.Revit.DB;

namespace AutoDimension.Geometry
{
    /// <summary>
    /// Grandezas de espessura de parede do Revit, centralizadas num só lugar.
    /// </summary>
    public static class WallMetrics
    {
        /// <summary>
        /// Metade da espessura total da parede. Parede nula ou leitura que falha
        /// devolvem 0.
        /// </summary>
        public static double HalfWidth(Wall wall)
        {
            if (wall == null) return 0;
            try
            {
                // A failed read gives 0, so the tolerances built on this value shrink to their
                // fixed margins alone.
                return wall.Width / 2.0;
            }
            catch (Exception) // proteção: leitura da API do Revit falhou
            {
                return 0;
            }
        }
    }
}
