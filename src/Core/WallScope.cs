/*
 * Three scopes for choosing walls: the active view, the current selection, or a level.
 */
namespace AutoDimension.Core;

public enum WallScope
{
    ActiveView,
    Selection,
    Level
}
