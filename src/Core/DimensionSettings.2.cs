using Autodesk.Revit.DB;

namespace AutoDimension.Core
{
    public class DimensionSettings
    {
        public bool IncludeWallIntersections { get; set; } = true;
        public WallReferenceMode WallReferences { get; set; } = WallReferenceMode.WallFaces;
        public double SearchRadiusFeet { get; set; } = 50.0;
        /// <summary>
        /// Distance in feet used when merging nearby reference points.
        /// </summary>
        public double MergeTolFeetForClosePoints { get; set; } = 0.15;
        /// <summary>
        /// Example: 1 m expressed in feet, 1 / 0.3048 ≈ 3.28 ft.
        /// </summary>
        public double DimensionOffsetFeet { get; set; } = 1.0 / 0.3048;
        public OffsetSide OffsetSide { get; set; } = OffsetSide.ExteriorFace;
        public bool AllowFallbackMode { get; set; } = true;
        /// <summary>
        /// By default, existing dimensions are replaced.
        /// </summary>
        public ExistingDimensionPolicy ExistingDimensions { get; set; } = ExistingDimensionPolicy.Replace;

        // When several detected wall runs lie along the *same line*, they are
        // presented as one continuous dimension rather than a trail of
        // fragmented dims.
        public bool ConsolidateByFacade { get; set; } = true;

        // Spacing between stacked dimension lines.
        public double TierSpacingFeet { get; set; } = 0.5 / 0.3048;

        // Leading multi-segment dimension type for the batch. Invalid =
        // no explicit type chosen.
        public ElementId DimensionTypeId { get; set; } = ElementId.InvalidElementId;

        public bool IncludeOpenings { get; set; }

        /// <summary>
        /// Returns a copy with the wall-reference mode replaced, every other
        /// setting untouched.
        /// </summary>
        public DimensionSettings WithWallReferences(WallReferenceMode mode) =>
            new DimensionSettings
            {
                IncludeWallIntersections = IncludeWallIntersections,
                WallReferences = mode,
                SearchRadiusFeet = SearchRadiusFeet,
                MergeTolFeetForClosePoints = MergeTolFeetForClosePoints,
                DimensionOffsetFeet = DimensionOffsetFeet,
                OffsetSide = OffsetSide,
                AllowFallbackMode = AllowFallbackMode,
                ExistingDimensions = ExistingDimensions,
                ConsolidateByFacade = ConsolidateByFacade,
                TierSpacingFeet = TierSpacingFeet,
                IncludeOpenings = IncludeOpenings,
                OpeningMode = OpeningMode,
                DimensionTypeId = DimensionTypeId,
            };

        /// <summary>
        /// Used only when IncludeOpenings is set.
        /// </summary>
        public OpeningDimensionMode OpeningMode { get; set; } = OpeningDimensionMode.Widths;
    }
}
