namespace AutoDimension.Core;

/// <summary>
/// Selects whether columns are dimensioned by their faces or by their axes.
/// </summary>
public enum ColumnDimensionMode
{
    Faces,
    Eixos,
}
