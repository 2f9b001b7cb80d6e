using Autodesk.Revit.DB;

namespace AutoDimension.Geometry;

/// <summary>
/// Segmento de parede do modelo: eixo, direção e meia espessura.
/// </summary>
public class WallSegment
{
    /// <summary>
    /// This is the Revit element id value, the same key used by RoomBoundaryIndex.
    /// </summary>
    public long WallId;
    public XYZ Start, End;
    /// <summary>
    /// Unit length is assumed by any face computation as Start + Direction-normal * HalfWidth.
    /// </summary>
    public XYZ Direction;   // normalizada
    /// <summary>
    /// Zero means no face and the axis is used.
    /// </summary>
    public double HalfWidth; // pés — meia espessura da face
}
