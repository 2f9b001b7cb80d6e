using Autodesk.Revit.DB;

namespace AutoDimension.Rules;

public partial class OpeningRule
{
    // Parâmetros de largura, na ordem em que são procurados: na instância, depois no tipo.
    private static readonly BuiltInParameter[] ParametrosDeLargura =
    {
        BuiltInParameter.DOOR_WIDTH, BuiltInParameter.WINDOW_WIDTH, BuiltInParameter.FAMILY_WIDTH_PARAM,
    };

    /// <summary>
    /// Largura da abertura: o primeiro parâmetro de largura da instância ou do tipo; sem nenhum,
    /// a caixa envolvente.
    /// </summary>
    private static double GetWidth(FamilyInstance instance)
    {
        foreach (var bip in ParametrosDeLargura)
        {
            var largura = ReadLength(instance, bip) ?? ReadLength(instance.Symbol, bip);
            if (largura > 0) return largura.Value;
        }
        return WidthFromBoundingBox(instance);
    }
}
