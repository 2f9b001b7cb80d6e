using Autodesk.Revit.DB;

namespace AutoDimension.Core
{
    /// <summary>
    /// One selectable dimension type in the Settings dropdown. The tooltip
    /// adds the style, when known, to the label.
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
        /// Without a style, the tooltip is just the label.
        /// </summary>
        public string Tooltip => Style == null ? Label : $"{Label}  —  StyleType: {Style}";
    }
}
