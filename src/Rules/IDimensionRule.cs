/*
 * Contract for dimension rules: each exposes a display name and gathers candidate points from a
 * context.
 */
using System.Collections.Generic;
using AutoDimension.Core;

namespace AutoDimension.Rules
{
    /// <summary>
    /// 尺寸规则接口：规则只返回候选点，不关心标注方向、不关心 Revit API。
    /// </summary>
    public interface IDimensionRule
    {
        string DisplayName { get; }

        /// <summary>
        /// Returns the rule's candidate points for this context; the caller decides how to use
        /// them.
        /// </summary>
        List<PointCandidate> Collect(DimensionContext context);
    }
}
