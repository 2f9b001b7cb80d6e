/*
 * Bundles the Revit document, the active view, a reference wall and the settings into one
 * immutable object that can be passed on as a unit.
 */
using Autodesk.Revit.DB;

namespace AutoDimension.Core;

public class DimensionContext
{
    public Document Document { get; }
    public View ActiveView { get; }
    public Wall ReferenceWall { get; }
    public DimensionSettings Settings { get; }

    /// <summary>
    /// Stores each argument as given, without null checks.
    /// </summary>
    public DimensionContext(Document document, View activeView, Wall referenceWall, DimensionSettings settings)
    {
        Document = document;
        ActiveView = activeView;
        ReferenceWall = referenceWall;
        Settings = settings;
    }
}
