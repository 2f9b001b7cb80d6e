/*
 * Turns the points where other walls meet the reference wall into dimension candidates. The
 * reference wall's axis gives a unit direction. Nearby walls within the configured search radius
 * are gathered, and their crossing points with the reference wall are found. Each point goes, with
 * the wall that produced it, to the geometry service, which yields the candidates.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using AutoDimension.Core;
using AutoDimension.Geometry;

namespace AutoDimension.Rules
{
    public class IntersectionRule : IDimensionRule
    {
        public string DisplayName => "Interseções";

        public List<PointCandidate> Collect(DimensionContext context)
        {
            var results = new List<PointCandidate>();

            Line axis = WallGeometryService.GetAxisLine(context.ReferenceWall);
            XYZ dimAxis = (axis.GetEndPoint(1) - axis.GetEndPoint(0)).Normalize();

            List<Wall> candidates = WallIntersectionFinder.CollectCandidateWalls(context.Document, context.ReferenceWall, context.Settings.SearchRadiusFeet);
            List<XYZ> intersections = WallIntersectionFinder.FindIntersectionPoints(context.ReferenceWall, candidates, out Dictionary<XYZ, Wall> relatedWalls);

            foreach (XYZ p in intersections)
            {
                // Every returned point must be a key in relatedWalls, since the indexer throws
                // KeyNotFoundException for a missing key.
                Wall relatedWall = relatedWalls[p];
                results.AddRange(WallGeometryService.GetWallCandidatesAtPoint(
                    context.Document, context.ActiveView, relatedWall, p, dimAxis, context.Settings.WallReferences,
                    $"interseção com parede Id {relatedWall.Id}"));
            }
            return results;
        }
    }
}
