/*
 * Carries wall selection settings; defaults are the active view, the All filter and no minimum
 * length.
 */
namespace AutoDimension.Core
{
    public class ScopeOptions
    {
        public WallScope Scope { get; set; } = WallScope.ActiveView;
        public WallFilter Filter { get; set; } = WallFilter.All;
        public double MinLengthMm { get; set; } = 0.0;
        public bool MainBlockOnly { get; set; }
    }
}
