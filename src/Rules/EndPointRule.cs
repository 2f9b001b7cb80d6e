using AutoDimension.Core;
using AutoDimension.Geometry;
using System.Collections.Generic;

namespace AutoDimension.Rules
{
    /// <summary>
    /// Extremos da parede de referência, obtidos via WallGeometryService
    /// conforme as referências de parede escolhidas nas configurações.
    /// </summary>
    public class EndPointRule : IDimensionRule
    {
        public string DisplayName => "Comprimento total";

        public List<PointCandidate> Collect(DimensionContext context)
        {
            // Which ends and which references are produced depends entirely on
            // Settings.WallReferences.
            return WallGeometryService.GetEndPointCandidates(
                context.ReferenceWall, context.Document, context.ActiveView,
                context.Settings.WallReferences);
        }
    }
}
