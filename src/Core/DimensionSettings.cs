using Autodesk.Revit.DB;

namespace AutoDimension.Core;

public class DimensionSettings
{
    public bool IncludeWallIntersections { get; set; } = true;
    public bool IncludeArcLengths { get; set; } = true;
    public bool IncludeRadii { get; set; } = true;
    public bool IncludeChords { get; set; } = true;
    public bool IncludeUncoveredWalls { get; set; } = false;

    public bool IncludeAngles { get; set; } = true;

    public WallReferenceMode WallReferences { get; set; } = WallReferenceMode.WallFaces;

    /// <summary>
    /// Eixos de grelha — por padrão fora.
    /// </summary>
    public bool IncludeGrids { get; set; } = false;

    /// <summary>
    /// Pilares — por padrão fora. O modo de cota vem de <see cref="ColumnMode"/>.
    /// </summary>
    public bool IncludeColumns { get; set; } = false;
    public bool FacadeOutsideEnvelope { get; set; } = false;

    /// <summary>
    /// Lengths are in Revit's internal feet: 50 ft is about 15.24 m, and 0.15 ft is about 45.7 mm.
    /// </summary>
    public double SearchRadiusFeet { get; set; } = 50.0;
    public double MergeTolFeetForClosePoints { get; set; } = 0.15;
    /// <summary>
    /// 1000 mm / 304.8 mm per foot is about 3.28 ft. TierSpacingFeet below works the same way: 500
    /// / 304.8 is about 1.64 ft.
    /// </summary>
    public double DimensionOffsetFeet { get; set; } = 1000 / 304.8;      // 1 m
    public OffsetSide OffsetSide { get; set; } = OffsetSide.ExteriorFace;
    public bool AllowFallbackMode { get; set; } = true;

    /// <summary>
    /// O que fazer com cotas que já existem na vista.
    /// <see cref="ExistingDimensionPolicy.Replace"/> é o padrão.
    /// </summary>
    public ExistingDimensionPolicy ExistingDimensions { get; set; } = ExistingDimensionPolicy.Replace;

    /// <summary>
    /// Fachada como UMA cota contínua.
    /// </summary>
    public bool ConsolidateByFacade { get; set; } = true;

    /// <summary>
    /// Afastamento entre os níveis de cota.
    /// </summary>
    public double TierSpacingFeet { get; set; } = 500 / 304.8;

    /// <summary>
    /// Distribuir os níveis de cota automaticamente.
    /// </summary>
    public bool AutoSpacing { get; set; } = true;

    /// <summary>Tipo de cota a usar — InvalidElementId quando nenhum foi escolhido.</summary>
    public ElementId DimensionTypeId { get; set; } = ElementId.InvalidElementId;

    // Aberturas e larguras dos vãos.
    public bool IncludeOpenings { get; set; } = false;
    public OpeningDimensionMode OpeningMode { get; set; } = OpeningDimensionMode.Widths;

    // Perímetro dos pilares. O padrão é a face, não o eixo.
    public ColumnDimensionMode ColumnMode { get; set; } = ColumnDimensionMode.Faces;

    /// <summary>
    /// Returns a copy for interior walls and leaves this instance unchanged. Dimensions go toward
    /// the centre, facade consolidation is off, and the offset is halved, so the default 1 m
    /// becomes 0.5 m.
    /// </summary>
    public DimensionSettings ForInteriorWalls()
    {
        DimensionSettings s = WithWallReferences(WallReferences);
        s.OffsetSide = OffsetSide.TowardCenter;
        s.ConsolidateByFacade = false; // fachada é conceito de envelope
        s.DimensionOffsetFeet = DimensionOffsetFeet / 2; // metade do afastamento
        return s;
    }

    /// <summary>
    /// Copies every setting into a new instance and replaces only the wall reference mode. Any
    /// property added to the class must be listed here too, or copies fall back to its default.
    /// </summary>
    public DimensionSettings WithWallReferences(WallReferenceMode mode)
    {
        return new DimensionSettings
        {
            IncludeWallIntersections = IncludeWallIntersections,
            IncludeArcLengths = IncludeArcLengths,
            IncludeRadii = IncludeRadii,
            IncludeChords = IncludeChords,
            IncludeUncoveredWalls = IncludeUncoveredWalls,
            IncludeAngles = IncludeAngles,
            IncludeGrids = IncludeGrids,
            FacadeOutsideEnvelope = FacadeOutsideEnvelope,
            WallReferences = mode,
            SearchRadiusFeet = SearchRadiusFeet,
            MergeTolFeetForClosePoints = MergeTolFeetForClosePoints,
            DimensionOffsetFeet = DimensionOffsetFeet,
            OffsetSide = OffsetSide,
            AllowFallbackMode = AllowFallbackMode,
            ExistingDimensions = ExistingDimensions,
            ConsolidateByFacade = ConsolidateByFacade,
            TierSpacingFeet = TierSpacingFeet,
            AutoSpacing = AutoSpacing,
            IncludeOpenings = IncludeOpenings,
            OpeningMode = OpeningMode,
            IncludeColumns = IncludeColumns,
            ColumnMode = ColumnMode,
            DimensionTypeId = DimensionTypeId
        };
    }
}
