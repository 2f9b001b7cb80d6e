using AutoDimension.Core;
using AutoDimension.Geometry;
using System.Collections.Generic;

namespace AutoDimension.Rules
{
    public class EndPointRule : IDimensionRule
    {
        /// <summary>
        /// Collects the reference wall's end points, using the wall reference setting for which
        /// faces or lines to dimension.
        /// </summary>
        public string DisplayName => "Comprimento total";

        public List<PointCandidate> Collect(DimensionContext context)
        {
            return WallGeometryService.GetEndPointCandidates(context.ReferenceWall, context.Document, context.ActiveView, context.Settings.WallReferences);
        }
    }
}
