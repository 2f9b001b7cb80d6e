namespace AutoDimension.Core;

/// <summary>
/// Selects whether openings are measured by their widths or by their centers.
/// </summary>
public enum OpeningDimensionMode
{
    /// <summary>Widths only — each opening dimensioned on its own.</summary>
    Widths,
    /// <summary>Centers — first/last dimension ref to the wall face, composite continuous.</summary>
    Centers,
}
