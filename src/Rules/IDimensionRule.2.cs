using System.Collections.Generic;
using AutoDimension.Core;

namespace AutoDimension.Rules;

/// <summary>Contract for a dimension rule: collects candidates from a context.</summary>
public interface IDimensionRule
{
    /// <summary>
    /// Name shown to the user for this rule.
    /// </summary>
    string DisplayName { get; }

    /// <summary>
    /// Collects <see cref="PointCandidate"/>s from elements in the context.
    /// Returns an empty list when nothing is found (not null).
    /// </summary>
    List<PointCandidate> Collect(DimensionContext context);
}
