using Autodesk.Revit.DB;

namespace AutoDimension.Core;

/// <summary>
/// Tipo de cota disponível no projeto. <see cref="Label"/> é o nome
/// do TIPO; <see cref="Style"/> é o DimensionStyleType, quando o tipo o
/// possui — a dica mostra os dois.
/// </summary>
public class DimensionTypeOption
{
    public ElementId Id { get; }
    public string Label { get; }
    public string Style { get; }

    public DimensionTypeOption(ElementId id, string label, string style = null)
    {
        Id = id;
        Label = label;
        Style = style;
    }

    /// <summary>
    /// With a style, the label and style are joined by "  —  StyleType: ". Without one, only the
    /// label is shown.
    /// </summary>
    public string Tooltip => Style == null ? Label : Label + "  —  StyleType: " + Style;
}

/// <summary>
/// Opções de escopo da tela: onde buscar as paredes e como filtrá-las.
/// </summary>
public class ScopeOptions
{
    public WallScope Scope { get; set; } = WallScope.ActiveView;
    public WallFilter Filter { get; set; } = WallFilter.All;
    public double MinLengthMm { get; set; }
    public bool MainBlockOnly { get; set; }
}

/// <summary>Previsão de quantas paredes o escopo escolhido apanha.</summary>
public class WallCountInfo
{
    /// <summary>
    /// InScope counts walls before the filters, and AfterFilters counts them after.
    /// </summary>
    public int InScope { get; set; }
    public int AfterFilters { get; set; }
    public string Diagnostic { get; set; }
}
