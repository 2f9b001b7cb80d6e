using System;
using System.Linq;
using Autodesk.Revit.DB;

namespace AutoDimension.Core
{
    /// <summary>
    /// Diagnostica o caso "nenhuma regra de cota funcionou" e explica ao usuario o
    /// que trocar em vez do generico "tente mandar para o dev". A causa mais comum e
    /// que as paredes do modelo NAO sao do Revit (Topografia / link DWG / familia),
    /// e por isso o Auto-Dimension, que so enxerga Wall, nao consegue cota-las.
    /// </summary>
    internal static class SemParedeDiagnostico
    {
        /// <summary>
        /// Checks run in order and the first hit wins: non-Wall wall-category elements before
        /// linked models.
        /// </summary>
        public static string Explicar(Document doc, View view)
        {
            // Any exception from the collectors is swallowed, so a failed check still returns the
            // generic no-walls message.
            try
            {
                // Paredes tipicas (por categoria) que NAO sao instancia de Wall.
                int naoNativas = new FilteredElementCollector(doc, view.Id)
                    .OfCategory(BuiltInCategory.OST_Walls)
                    .WhereElementIsNotElementType()
                    .Count(e => !(e is Wall));
                if (naoNativas > 0)
                    return Strings.Get("error.wallsNotNative", naoNativas);

                // Paredes dentro de modelo vinculado: nao cotaveis nesta vista.
                int emLink = new FilteredElementCollector(doc, view.Id)
                    .OfClass(typeof(RevitLinkInstance))
                    .WhereElementIsNotElementType().Count();
                // This counts link instances visible in the view, not the walls inside them.
                if (emLink > 0)
                    return Strings.Get("error.wallsInLink", emLink);
            }
            catch { }

            // Sem paredes nativas: quase sempre modelagem fora das paredes Revit.
            return Strings.Get("error.noWallsFound");
        }
    }
}
