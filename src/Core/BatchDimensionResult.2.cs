using System.Collections.Generic;
using System.Linq;

namespace AutoDimension.Core
{
    public class BatchDimensionResult
    {
        public int Created { get; set; }
        public int Deleted { get; set; }
        /// <summary>
        /// Not part of Total, so Total counts only attempts that created a dimension or failed.
        /// </summary>
        public int SkippedAlreadyDimensioned { get; set; }
        public int Runs { get; set; }
        public List<string> Failures { get; } = new List<string>();

        /// <summary>Per-source-dimension supersession summary for the Replace policy (or empty).</summary>
        public string ReplaceReport { get; set; }

        /// <summary>Runs that used a partial (non-full) wall-chain overlap dimension.</summary>
        public int PartialCount { get; set; }

        /// <summary>One-line breakdown of dims created per wall-reference mode for this batch.</summary>
        public string ModeSummary { get; set; }

        /// <summary>
        /// Deleted and skipped counts do not contribute to Total.
        /// </summary>
        public int Total => Created + Failures.Count;

        // For multi-scope aggregation.
        public static BatchDimensionResult Combine(BatchDimensionResult a, BatchDimensionResult b)
        {
            var result = new BatchDimensionResult
            {
                Created = a.Created + b.Created,
                Deleted = a.Deleted + b.Deleted,
                SkippedAlreadyDimensioned = a.SkippedAlreadyDimensioned + b.SkippedAlreadyDimensioned,
                Runs = a.Runs + b.Runs,
                PartialCount = a.PartialCount + b.PartialCount,
                ReplaceReport = string.Join(" | ", new[] { a.ReplaceReport, b.ReplaceReport }.Where(r => !string.IsNullOrEmpty(r))),
                ModeSummary = string.Join(" | ", new[] { a.ModeSummary, b.ModeSummary }.Where(m => !string.IsNullOrEmpty(m))),
            };
            result.Failures.AddRange(a.Failures);
            result.Failures.AddRange(b.Failures);
            return result;
        }
    }
}
