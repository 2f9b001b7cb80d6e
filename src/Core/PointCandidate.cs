/*
 * Pairs an XYZ point with a Revit geometry Reference and a source text; all three stay settable
 * after construction and are never validated.
 */
using Autodesk.Revit.DB;

namespace AutoDimension.Core;

public class PointCandidate
{
    public XYZ Point { get; set; }
    public Reference GeometryReference { get; set; }
    public string SourceDescription { get; set; }

    public PointCandidate(XYZ point, Reference reference, string sourceDescription)
    {
        Point = point;
        GeometryReference = reference;
        SourceDescription = sourceDescription;
    }
}
