/*
 * Holds wall counts in scope and after filtering, plus diagnostic text.
 */
namespace AutoDimension.Core
{
    public class WallCountInfo
    {
        public int InScope { get; set; }
        public int AfterFilters { get; set; }
        public string Diagnostic { get; set; }
    }
}
