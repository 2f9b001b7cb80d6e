using Autodesk.Revit.DB;

namespace AutoDimension.Core;

/// <summary>
/// Marca de autoria das cotas: o plugin grava <see cref="DimensionEngine.OwnershipTag"/> nos
/// comentários da cota que cria, e uma execução seguinte reconhece as suas por essa marca. Cota
/// feita à mão não tem a marca e nunca é tratada como do plugin.
/// </summary>
public static class DimensionOwnership
{
    public static void Mark(Dimension dimension) =>
        dimension.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS)?.Set(DimensionEngine.OwnershipTag);

    public static bool IsOurs(Dimension dimension) => DescribeMark(dimension) == DimensionEngine.OwnershipTag;

    /// <summary>O texto da marca, ou "(sem marca)".</summary>
    public static string DescribeMark(Dimension dimension)
    {
        var texto = dimension?.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS)?.AsString();
        return string.IsNullOrEmpty(texto) ? "(sem marca)" : texto;
    }
}
