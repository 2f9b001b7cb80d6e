namespace AutoDimension.Core;

/// <summary>
/// Each value defines what happens to auto-dimensions that are already placed when a run starts.
/// </summary>
public enum ExistingDimensionPolicy
{
    /// <summary>Delete all auto-dimensions before creating new ones.</summary>
    Replace,
    /// <summary>Skip elements that already have an auto-dimension.</summary>
    SkipIfDimensioned,
    /// <summary>Always add new dimensions without touching existing ones.</summary>
    AlwaysAdd
}
