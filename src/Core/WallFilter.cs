/*
 * Holds two enums: a wall filter by exterior or interior, and four wall reference modes.
 */
using Autodesk.Revit.DB;

namespace AutoDimension.Core;

public enum WallFilter
{
    All,
    Exterior,
    Interior
}

public enum WallReferenceMode
{
    WallFaces,
    WallCenterline,
    CoreCenter,
    CoreFaces,
}
