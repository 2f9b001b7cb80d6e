/*
 * Limits interactive picking to whole walls; every sub-element reference such as a face is
 * refused.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace AutoDimension.App;

public class WallSelectionFilter : ISelectionFilter
{
    public bool AllowElement(Element elem) => elem is Wall;
    public bool AllowReference(Reference reference, XYZ position) => false;
}
