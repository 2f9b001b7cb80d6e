/*
 * Groups straight walls into collinear runs and returns one WallRun per group. Each wall is first
 * flattened to an XY segment, and walls without a straight, non-zero-length location line are
 * dropped. Every pair of remaining segments is tested with SameLine, and a union-find links
 * matching pairs. Because linking is transitive, two walls can share a run through intermediate
 * walls even if they would fail SameLine with each other. BuildRun then turns each group into one
 * spanning line and an averaged normal.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace AutoDimension.Geometry
{
    public static class WallRunFinder
    {
        /// <summary>
        /// Minimum absolute cosine between directions; 0.99998 allows roughly 0.36 degrees of
        /// deviation.
        /// </summary>
        private const double ParallelDot = 0.99998;
        /// <summary>
        /// Added to the half-width sum, in Revit's internal feet; 0.08 ft is about 24 mm.
        /// </summary>
        private const double ExtraToleranceFeet = 0.08;
        private const double Epsilon = 1E-09;

        private sealed class Segment
        {
            public Wall Wall;
            public XYZ Start;
            public XYZ End;
            public XYZ Direction;
        }

        public static List<WallRun> FindRuns(IList<Wall> walls)
        {
            // A null entry marks a skipped wall; every later loop checks for it.
            var segments = new Segment[walls.Count];

            for (int i = 0; i < walls.Count; i++)
            {
                segments[i] = ToSegment(walls[i]);
            }

            var parent = new int[walls.Count];

            for (int i = 0; i < parent.Length; i++)
            {
                parent[i] = i;
            }

            // Every pair is compared once, so the cost grows with the square of the wall count.
            for (int i = 0; i < walls.Count; i++)
            {
                if (segments[i] == null) continue;

                for (int j = i + 1; j < walls.Count; j++)
                {
                    if (segments[j] == null) continue;

                    if (SameLine(segments[i], segments[j]))
                    {
                        Union(parent, i, j);
                    }
                }
            }

            var groups = new Dictionary<int, List<int>>();

            for (int i = 0; i < walls.Count; i++)
            {
                if (segments[i] == null) continue;

                int root = Find(parent, i);

                if (!groups.TryGetValue(root, out var list))
                {
                    list = new List<int>();
                    groups[root] = list;
                }

                list.Add(i);
            }

            var runs = new List<WallRun>();

            foreach (var kv in groups.Values)
            {
                var run = BuildRun(walls, segments, kv);

                if (run != null)
                {
                    runs.Add(run);
                }
            }

            return runs;
        }

        private static bool SameLine(Segment a, Segment b)
        {
            // The absolute value lets walls drawn in opposite directions still count as parallel.
            if (Math.Abs(a.Direction.DotProduct(b.Direction)) < ParallelDot)
            {
                return false;
            }

            // Two 200 mm walls (0.656 ft each) give (0.656 + 0.656) / 2 + 0.08 = 0.736 ft.
            double maxDistance = (a.Wall.Width + b.Wall.Width) / 2.0 + ExtraToleranceFeet;

            // Only b's start point is measured against a's line.
            double dist = PerpendicularDistanceToLine(b.Start, a.Start, a.Direction);

            return dist <= maxDistance;
        }

        private static double PerpendicularDistanceToLine(XYZ point, XYZ lineOrigin, XYZ lineDirection)
        {
            XYZ delta = point - lineOrigin;

            // Z is zero after flattening and the direction has unit length, so the 2D cross
            // product is the perpendicular distance; point (3,2) against origin (0,0) and
            // direction (1,0) gives |3·0 − 2·1| = 2.
            double cross =
                delta.X * lineDirection.Y - delta.Y * lineDirection.X;

            return Math.Abs(cross);
        }

        private static WallRun BuildRun(IList<Wall> walls, Segment[] segments, List<int> indices)
        {
            // The first member's start and direction define the run's axis, so projections of
            // other members can be negative.
            Segment first = segments[indices[0]];
            XYZ direction = first.Direction;
            XYZ origin = first.Start;

            double projMin = double.MaxValue;
            double projMax = double.MinValue;

            var list = new List<Wall>();
            XYZ normalSum = XYZ.Zero;

            foreach (int idx in indices)
            {
                Wall wall = walls[idx];
                list.Add(wall);

                Segment seg = segments[idx];

                foreach (XYZ p in new[] { seg.Start, seg.End })
                {
                    // Signed position along the axis; the smallest and largest values across all
                    // endpoints become the run's ends.
                    double t = (p - origin).DotProduct(direction);

                    projMin = Math.Min(projMin, t);
                    projMax = Math.Max(projMax, t);
                }

                XYZ n = wall.Orientation;

                if (n != null)
                {
                    // Z is dropped so the normal stays in plan; walls facing opposite ways cancel
                    // in the sum.
                    XYZ n2 = new XYZ(n.X, n.Y, 0);

                    if (n2.GetLength() > Epsilon)
                    {
                        normalSum += n2.Normalize();
                    }
                }
            }

            // Rejects a group whose endpoints all project to one spot, since a zero-length line
            // cannot be created.
            if (projMax - projMin < Epsilon)
            {
                return null;
            }

            Line aggregatedLine = Line.CreateBound(
                origin + direction * projMin,
                origin + direction * projMax);

            // When normals are missing or cancel out, the axis direction rotated 90 degrees left
            // is used.
            XYZ aggregatedNormal =
                normalSum.GetLength() > Epsilon
                    ? normalSum.Normalize()
                    : new XYZ(-direction.Y, direction.X, 0).Normalize();

            return new WallRun(list, aggregatedLine, aggregatedNormal);
        }

        private static Segment ToSegment(Wall wall)
        {
            // Walls without a curve location, or whose curve is not a line, become null.
            if (!(wall.Location is LocationCurve lc)) return null;

            if (!(lc.Curve is Line line)) return null;

            XYZ a = Flatten(line.GetEndPoint(0));
            XYZ b = Flatten(line.GetEndPoint(1));

            XYZ d = b - a;

            if (d.GetLength() < Epsilon) return null;

            return new Segment
            {
                Wall = wall,
                Start = a,
                End = b,
                Direction = d.Normalize(),
            };
        }

        private static XYZ Flatten(XYZ point) => new XYZ(point.X, point.Y, 0);

        private static int Find(int[] parent, int index)
        {
            // Path halving: each step points a node at its grandparent, which shortens later
            // lookups.
            while (parent[index] != index)
            {
                parent[index] = parent[parent[index]];
                index = parent[index];
            }

            return index;
        }

        private static void Union(int[] parent, int a, int b)
        {
            int ra = Find(parent, a);
            int rb = Find(parent, b);

            if (ra != rb)
            {
                // The second root is always attached under the first; no rank or size is tracked.
                parent[rb] = ra;
            }
        }
    }
}
