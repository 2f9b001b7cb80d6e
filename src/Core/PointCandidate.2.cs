using Autodesk.Revit.DB;

namespace AutoDimension.Core
{
    /// <summary>
    /// A candidate dimension point together with the geometry reference it came from.
    /// </summary>
    public class PointCandidate
    {
        public XYZ Point { get; set; }
        public Reference GeometryReference { get; set; }
        /// <summary>
        /// Free text describing where the point originated.
        /// </summary>
        public string SourceDescription { get; set; }

        public PointCandidate(XYZ point, Reference reference, string sourceDescription)
        {
            Point = point;
            GeometryReference = reference;
            SourceDescription = sourceDescription;
        }
    }
}
