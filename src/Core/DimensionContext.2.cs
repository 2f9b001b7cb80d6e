using Autodesk.Revit.DB;

namespace AutoDimension.Core
{
    /// <summary>
    /// Bundles the document, view, reference wall and settings for one dimensioning pass.
    /// </summary>
    public class DimensionContext
    {
        public Document Document { get; }
        public View ActiveView { get; }
        /// <summary>
        /// The wall the dimensioning is anchored to in this context.
        /// </summary>
        public Wall ReferenceWall { get; }
        public DimensionSettings Settings { get; }

        public DimensionContext(Document document, View activeView, Wall referenceWall, DimensionSettings settings)
        {
            Document = document;
            ActiveView = activeView;
            ReferenceWall = referenceWall;
            Settings = settings;
        }
    }
}
