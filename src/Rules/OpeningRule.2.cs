/*
 * Produces dimension candidates for family instances hosted in the reference wall. Depending on
 * the configured opening mode, each instance gives references either at its center or at its two
 * jambs, positioned from its location point. Reference lookups are wrapped so that an instance
 * whose family lacks the requested reference type simply gives nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using AutoDimension.Core;

namespace AutoDimension.Rules
{
    public partial class OpeningRule : IDimensionRule
    {
        public string DisplayName => "Aberturas";

        public List<PointCandidate> Collect(DimensionContext context)
        {
            var results = new List<PointCandidate>();
            Wall referenceWall = context.ReferenceWall;
            Line axis = Geometry.WallGeometryService.GetAxisLine(referenceWall);
            XYZ axisDirection = (axis.GetEndPoint(1) - axis.GetEndPoint(0)).Normalize();

            // Rectangular openings and embedded wall inserts are included and shadows excluded;
            // anything that is not a FamilyInstance is dropped in the loop below.
            ICollection<ElementId> inserts = referenceWall.FindInserts(true, false, true, true);

            // Any mode other than Centers falls back to jambs.
            bool centers = context.Settings.OpeningMode == OpeningDimensionMode.Centers;
            foreach (ElementId id in inserts)
            {
                if (!(context.Document.GetElement(id) is FamilyInstance instance)) continue;
                results.AddRange(centers ? CollectCenter(instance, axisDirection) : CollectJambs(instance, axisDirection));
            }
            return results;
        }

        private static IEnumerable<PointCandidate> CollectCenter(FamilyInstance instance, XYZ axisDirection)
        {
            XYZ center = GetCenterPoint(instance);
            if (center == null) yield break;
            // One candidate per CenterLeftRight reference, all sharing the location point;
            // instances without a point location produce nothing.
            foreach (Reference reference in SafeGetReferences(instance, FamilyInstanceReferenceType.CenterLeftRight))
                yield return new PointCandidate(center, reference,
                    $"abertura Id {instance.Id} (centro)");
        }

        private static IEnumerable<PointCandidate> CollectJambs(FamilyInstance instance, XYZ axisDirection)
        {
            XYZ center = GetCenterPoint(instance);
            if (center == null) yield break;
            // The left jamb is placed on the family's back-hand side and the right on its hand
            // side: toward the axis start and end when the hand runs with the axis.
            double half = GetWidth(instance) / 2.0;
            // Aligns the axis direction with the family's hand, e.g. hand (-1,0,0) against axis
            // (1,0,0) gives dot -1, so hand becomes (-1,0,0); a perpendicular hand (dot 0) keeps
            // the axis direction.
            XYZ hand = instance.HandOrientation.DotProduct(axisDirection) < 0 ? axisDirection.Negate() : axisDirection;
            (FamilyInstanceReferenceType type, XYZ point, string label)[] sides =
            {
                (FamilyInstanceReferenceType.Left, center - hand * half, "ombreira"),
                (FamilyInstanceReferenceType.Right, center + hand * half, "ombreira")
            };
            foreach (var side in sides)
            {
                foreach (Reference reference in SafeGetReferences(instance, side.type))
                    yield return new PointCandidate(side.point, reference,
                        $"abertura Id {instance.Id} ({side.label})");
            }
        }

        /// <summary>
        /// As an iterator, this runs only when enumerated, so an exception from GetReferences ends
        /// the sequence empty instead of propagating; a null list and null entries are skipped as
        /// well.
        /// </summary>
        private static IEnumerable<Reference> SafeGetReferences(FamilyInstance instance, FamilyInstanceReferenceType type)
        {
            IList<Reference> references;
            try { references = instance.GetReferences(type); }
            catch (Exception) { yield break; }
            if (references == null) yield break;
            foreach (Reference reference in references.Where(r => r != null)) yield return reference;
        }

        /// <summary>
        /// Null when the location is not a LocationPoint, which both collectors treat as skip.
        /// </summary>
        private static XYZ GetCenterPoint(FamilyInstance instance)
            => (instance.Location as LocationPoint)?.Point;

        private static double? ReadLength(Element element, BuiltInParameter builtIn)
        {
            Parameter p = element?.get_Parameter(builtIn);
            // Null unless the parameter exists, has a value and stores a double.
            return p != null && p.HasValue && p.StorageType == StorageType.Double ? p.AsDouble() : (double?)null;
        }

        private static double WidthFromBoundingBox(FamilyInstance instance)
        {
            BoundingBoxXYZ bbox = instance.get_BoundingBox(null);
            // Uses the larger of the X and Y extents, e.g. a 3 by 0.5 box gives 3; a missing box
            // gives 0.
            return bbox == null ? 0.0 : Math.Max(bbox.Max.X - bbox.Min.X, bbox.Max.Y - bbox.Min.Y);
        }
    }
}
