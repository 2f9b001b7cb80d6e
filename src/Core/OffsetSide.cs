/*
 * Three side choices for an offset: exterior face, away from center, or toward center.
 */
namespace AutoDimension.Core;

public enum OffsetSide
{
    ExteriorFace,
    AwayFromCenter,
    TowardCenter,
}
