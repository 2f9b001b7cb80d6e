// Stand-in for the Revit API (host program), written for this add-in's callers only: it is not
// Revit. The document: its elements, transactions, collectors and filters, views and dimensions.
namespace Autodesk.Revit.DB;

public class Document : IDisposable
{
    private long _nextId = 1000;
    private readonly List<Element> _elements = new();
    private Transaction _open;

    public string Title { get; set; } = "Model";
    public string PathName { get; set; } = "";
    public View ActiveView { get; set; }
    public Autodesk.Revit.Creation.Document Create { get; }
    internal List<FailureMessage> Warnings { get; } = new();
    internal IEnumerable<Element> Elements => _elements;
    /// <summary>Every element of the model (the host's own view of it).</summary>
    public IReadOnlyList<Element> AllElements() => _elements.ToList();

    public Document() { Create = new Autodesk.Revit.Creation.Document(this); }

    /// <summary>Adds an element to the model (the host's own loading; no transaction needed).</summary>
    public T Add<T>(T element) where T : Element
    {
        element.Document = this;
        element.Id = new ElementId(_nextId++);
        _elements.Add(element);
        _open?.Created.Add(element);
        return element;
    }

    /// <summary>Adds an element made by a command: only inside a started transaction.</summary>
    internal T AddInTransaction<T>(T element) where T : Element
    {
        RequireTransaction();
        return Add(element);
    }

    internal void RequireTransaction()
    {
        if (_open == null)
            throw new Autodesk.Revit.Exceptions.ModificationOutsideTransactionException(
                "Attempt to modify the model outside of transaction.");
    }

    public Element GetElement(ElementId id) => id == null ? null : _elements.FirstOrDefault(e => e.Id == id);
    public Element GetElement(Reference reference) => reference == null ? null : GetElement(reference.ElementId);
    public Element GetElement(string uniqueId) => _elements.FirstOrDefault(e => e.UniqueId == uniqueId);

    public ICollection<ElementId> Delete(ElementId id) => Delete(new List<ElementId> { id });

    /// <summary>Deletes the elements, the inserts they host and the dimensions that lose a reference.</summary>
    public ICollection<ElementId> Delete(ICollection<ElementId> ids)
    {
        RequireTransaction();
        var gone = new HashSet<ElementId>(ids.Where(i => GetElement(i) != null));
        foreach (var hosted in _elements.OfType<FamilyInstance>().Where(f => f.Host != null && gone.Contains(f.Host.Id)))
            gone.Add(hosted.Id);
        foreach (var dim in _elements.OfType<Dimension>().Where(d => d.References.Items.Any(r => gone.Contains(r.ElementId))))
            gone.Add(dim.Id);
        foreach (var e in _elements.Where(e => gone.Contains(e.Id)).ToList())
        {
            _elements.Remove(e);
            e.IsValidObject = false;
            _open.Deleted.Add(e);
        }
        return gone.ToList();
    }

    /// <summary>
    /// Does nothing in this stub, unlike Revit, which brings geometry and dependent values up to
    /// date; dimension values here are instead worked out each time they are read.
    /// </summary>
    public void Regenerate() { }

    public IList<FailureMessage> GetWarnings() => Warnings.ToList();

    internal void Begin(Transaction t)
    {
        if (_open != null)
            throw new Autodesk.Revit.Exceptions.InvalidOperationException("A transaction is already started.");
        _open = t;
    }

    internal void End(Transaction t, bool keep)
    {
        if (!keep)
        {
            foreach (var e in t.Created) { _elements.Remove(e); e.IsValidObject = false; }
            foreach (var e in t.Deleted.Where(e => !t.Created.Contains(e))) { _elements.Add(e); e.IsValidObject = true; }
        }
        _open = null;
    }

    public void Dispose() { }
}

public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error, Proceed }

public class Transaction : IDisposable
{
    private readonly Document _doc;
    internal List<Element> Created { get; } = new();
    internal List<Element> Deleted { get; } = new();
    private TransactionStatus _status = TransactionStatus.Uninitialized;

    public Transaction(Document document, string name) { _doc = document; Name = name; }
    public string Name { get; }
    public TransactionStatus GetStatus() => _status;

    public TransactionStatus Start()
    {
        _doc.Begin(this);
        return _status = TransactionStatus.Started;
    }

    /// <summary>
    /// Always ends as Committed in this stub, with no failure processing; Revit's Commit processes
    /// failures and can return another status, such as RolledBack.
    /// </summary>
    public TransactionStatus Commit()
    {
        if (_status != TransactionStatus.Started)
            throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started.");
        _doc.End(this, true);
        return _status = TransactionStatus.Committed;
    }

    public TransactionStatus RollBack()
    {
        if (_status != TransactionStatus.Started)
            throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started.");
        _doc.End(this, false);
        return _status = TransactionStatus.RolledBack;
    }

    public void Dispose()
    {
        if (_status == TransactionStatus.Started) RollBack();
    }
}

public enum FailureSeverity { None, Warning, Error, DocumentCorruption }

public class FailureMessage : APIObject
{
    internal string Text { get; set; }
    internal List<ElementId> Failing { get; set; } = new();
    public string GetDescriptionText() => Text;
    /// <summary>
    /// Every message reports Warning in this stub, whatever it describes, while Revit gives each
    /// failure its own severity.
    /// </summary>
    public FailureSeverity GetSeverity() => FailureSeverity.Warning;
    public ICollection<ElementId> GetFailingElements() => Failing;
    /// <summary>
    /// Always empty in this stub; Revit returns the elements a failure names besides the failing
    /// ones.
    /// </summary>
    public ICollection<ElementId> GetAdditionalElements() => new List<ElementId>();
}

public abstract class ElementFilter : IDisposable
{
    internal abstract bool Passes(Element e);
    public void Dispose() { }
}

public abstract class ElementQuickFilter : ElementFilter { }
public abstract class ElementLogicalFilter : ElementFilter { }

public class ElementCategoryFilter : ElementQuickFilter
{
    private readonly BuiltInCategory _category;
    public ElementCategoryFilter(BuiltInCategory category) { _category = category; }
    internal override bool Passes(Element e) => e.Category?.Id?.Value == (long)_category;
}

public class LogicalOrFilter : ElementLogicalFilter
{
    private readonly IList<ElementFilter> _filters;
    public LogicalOrFilter(IList<ElementFilter> filters) { _filters = filters; }
    internal override bool Passes(Element e) => _filters.Any(f => f.Passes(e));
}

public class BoundingBoxIntersectsFilter : ElementQuickFilter
{
    private readonly Outline _outline;
    public BoundingBoxIntersectsFilter(Outline outline) { _outline = outline; }
    internal override bool Passes(Element e)
    {
        var b = e.get_BoundingBox(null);
        if (b == null) return false;
        var lo = _outline.MinimumPoint; var hi = _outline.MaximumPoint;
        return b.Min.X <= hi.X && b.Max.X >= lo.X && b.Min.Y <= hi.Y && b.Max.Y >= lo.Y && b.Min.Z <= hi.Z && b.Max.Z >= lo.Z;
    }
}

public class FilteredElementCollector : IEnumerable<Element>
{
    private IEnumerable<Element> _items;

    public FilteredElementCollector(Document document) { _items = document.Elements.ToList(); }

    /// <summary>
    /// Elements seen in the view: model elements and the view's own annotations; with an active
    /// crop region, only model elements whose box reaches into it (in plan).
    /// </summary>
    public FilteredElementCollector(Document document, ElementId viewId)
    {
        var view = document.GetElement(viewId) as View;
        // Only an active crop box is applied in this stub, and only in plan (X and Y); Revit's
        // view collector returns just the elements the view actually shows.
        var crop = view is { CropBoxActive: true } ? view.CropBox : null;
        _items = document.Elements
            .Where(e => e is not ElementType && e is not View)
            .Where(e => e.OwnerViewId == ElementId.InvalidElementId || e.OwnerViewId == viewId)
            .Where(e => crop == null || e.OwnerViewId == viewId || e.get_BoundingBox(null) is not { } b
                        || (b.Min.X <= crop.Max.X && b.Max.X >= crop.Min.X && b.Min.Y <= crop.Max.Y && b.Max.Y >= crop.Min.Y))
            .ToList();
    }

    public FilteredElementCollector OfClass(Type type) { _items = _items.Where(type.IsInstanceOfType); return this; }
    public FilteredElementCollector OfCategory(BuiltInCategory category) => WherePasses(new ElementCategoryFilter(category));
    public FilteredElementCollector WhereElementIsNotElementType() { _items = _items.Where(e => e is not ElementType); return this; }
    public FilteredElementCollector WhereElementIsElementType() { _items = _items.Where(e => e is ElementType); return this; }
    public FilteredElementCollector WherePasses(ElementFilter filter) { _items = _items.Where(filter.Passes); return this; }
    public IList<Element> ToElements() => _items.ToList();
    public ICollection<ElementId> ToElementIds() => _items.Select(e => e.Id).ToList();
    public Element FirstElement() => _items.FirstOrDefault();
    public int GetElementCount() => _items.Count();
    public IEnumerator<Element> GetEnumerator() => _items.ToList().GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public enum ViewType { Undefined, FloorPlan, CeilingPlan, Elevation, ThreeD, Section, DraftingView }

public class View : Element
{
    public ViewType ViewType { get; set; } = ViewType.FloorPlan;
    public int Scale { get; set; } = 100;
    public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Fine;
    public BoundingBoxXYZ CropBox { get; set; }
    public bool CropBoxActive { get; set; }
    public bool CropBoxVisible { get; set; }
    public XYZ ViewDirection { get; set; } = XYZ.BasisZ;
    public Level GenLevel { get; set; }
    public View() { Category = Category.Of(BuiltInCategory.OST_Views); }
}

public class View3D : View { public View3D() { ViewType = ViewType.ThreeD; } }

public enum PlanViewPlane { TopClipPlane, CutPlane, BottomClipPlane, UnderlayBottom, ViewDepthPlane }

public class PlanViewRange : IDisposable
{
    internal Dictionary<PlanViewPlane, (ElementId level, double offset)> Planes { get; } = new();
    public static ElementId Unlimited => new(-4);
    public static ElementId LevelAbove => new(-3);
    public static ElementId LevelBelow => new(-2);
    public ElementId GetLevelId(PlanViewPlane plane) => Planes.TryGetValue(plane, out var p) ? p.level : ElementId.InvalidElementId;
    public double GetOffset(PlanViewPlane plane) => Planes.TryGetValue(plane, out var p) ? p.offset : 0;
    public void Dispose() { }
}

public class ViewPlan : View
{
    public PlanViewRange ViewRange { get; set; } = new();
    public PlanViewRange GetViewRange() => ViewRange;
}

public class DimensionType : ElementType
{
    public DimensionStyleType StyleType { get; set; } = DimensionStyleType.Linear;
}

public enum DimensionStyleType { Linear, Angular, Radial, ArcLength, LinearFixed, Diameter, SpotElevation, SpotCoordinate, Alignment, SpotSlope }
public enum DimensionShape { Unknown, Linear, Angular, Radial, ArcLength, Diameter, SpotElevation, SpotCoordinate, SpotSlope }

public class DimensionSegment : APIObject
{
    public double? Value { get; internal set; }
    public XYZ Origin { get; internal set; }
    public XYZ TextPosition => Origin;
    public string ValueString => Dimension.Format(Value);
    public string ValueOverride { get; set; } = "";
}

/// <summary>
/// A dimension in a view. Its values are computed from the referenced geometry whenever they are
/// read, so they follow the model; a dimension of one segment has a Value, a chain has segments.
/// </summary>
public class Dimension : Element
{
    public Dimension()
    {
        Category = Category.Of(BuiltInCategory.OST_Dimensions);
        SetParameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS, StorageType.String, null);
    }
    public Curve Curve { get; internal set; }
    public ReferenceArray References { get; } = new();
    public DimensionType DimensionType { get; set; }
    public virtual DimensionShape DimensionShape => DimensionShape.Linear;
    /// <summary>
    /// Always false in this stub; Revit reports whether the dimension is locked.
    /// </summary>
    public bool IsLocked => false;
    public bool AreReferencesAvailable => References.Items.All(r => r.Element.IsValidObject);
    public XYZ LeaderEndPosition { get; set; }
    public bool IsTextPositionAdjustable() => true;
    public XYZ TextPosition => Origin;

    /// <summary>Positions of the references along the dimension, sorted (feet or radians).</summary>
    internal virtual List<double> Positions()
    {
        var line = (Line)Curve;
        return References.Items.Select(r => Measure.Along(r, line.Origin, line.Direction)).OrderBy(v => v).ToList();
    }

    internal virtual XYZ PointAt(double position)
    {
        var line = (Line)Curve;
        return line.Origin + line.Direction * position;
    }

    public int NumberOfSegments => Math.Max(0, References.Size - 1) is var n && n > 1 ? n : 0;

    public double? Value
    {
        get { var p = Positions(); return NumberOfSegments == 0 && p.Count == 2 ? p[1] - p[0] : null; }
    }

    public string ValueString => Format(Value);

    public XYZ Origin
    {
        get { var p = Positions(); return p.Count == 0 ? Curve.Evaluate(0, false) : PointAt((p[0] + p[^1]) / 2); }
    }

    public DimensionSegmentArray Segments
    {
        get
        {
            var arr = new DimensionSegmentArray();
            if (NumberOfSegments == 0) return arr;
            var p = Positions();
            for (int i = 0; i + 1 < p.Count; i++)
                arr.Append(new DimensionSegment { Value = p[i + 1] - p[i], Origin = PointAt((p[i] + p[i + 1]) / 2) });
            return arr;
        }
    }

    /// <summary>
    /// Shown in this stub as whole millimetres in invariant culture: 1 foot gives 304.8, rounded to
    /// "305". Revit formats the value by the document's units and the dimension type.
    /// </summary>
    internal static string Format(double? value) => value == null ? "" :
        Math.Round(value.Value * 304.8).ToString(System.Globalization.CultureInfo.InvariantCulture);
}

/// <summary>Where each kind of reference stands, for measuring.</summary>
internal static class Measure
{
    /// <summary>A reference's plane or point: origin, and plan normal (null for a point).</summary>
    internal static (XYZ origin, XYZ normal) Geometry(Reference r)
    {
        var target = r.Element.GetGeometryObjectFromReference(r);
        switch (target)
        {
            case PlanarFace f: return (f.Origin, f.FaceNormal);
            case Edge e when e.AsCurve() is Line l: return (l.GetEndPoint(0), null);
            case null when r.Element is Grid g && g.Curve is Line gl:
                return (gl.GetEndPoint(0), new XYZ(-gl.Direction.Y, gl.Direction.X, 0));
            case null when r.Element is Wall w && r.Index >= 100: return (w.EdgeEndPoint(r.Index), null);
        }
        throw new Autodesk.Revit.Exceptions.ArgumentException("The reference cannot be measured along a line.");
    }

    internal static double Along(Reference r, XYZ origin, XYZ direction)
    {
        var (o, n) = Geometry(r);
        if (n != null && Math.Abs(n.DotProduct(direction)) < 0.9999)
            throw new Autodesk.Revit.Exceptions.ArgumentException("The references are not parallel to each other or perpendicular to the dimension line.");
        return (o - origin).DotProduct(direction);
    }

    /// <summary>Angle on the arc (raw parameter) where the reference meets its circle.</summary>
    internal static double OnArc(Reference r, Arc arc)
    {
        var (o, n) = Geometry(r);
        if (n == null) return arc.Project(new XYZ(o.X, o.Y, arc.Center.Z)).Parameter;
        // The plane's trace in plan meets the circle; take the crossing nearest the arc.
        var dir = new XYZ(-n.Y, n.X, 0).Normalize();
        var c = arc.Center;
        var p0 = new XYZ(o.X, o.Y, c.Z);
        double b = (p0 - c).DotProduct(dir), cc = (p0 - c).DotProduct(p0 - c) - arc.Radius * arc.Radius;
        double disc = b * b - cc;
        if (disc < 0) throw new Autodesk.Revit.Exceptions.ArgumentException("The reference does not cross the arc.");
        var best = new[] { -b - Math.Sqrt(disc), -b + Math.Sqrt(disc) }
            .Select(t => arc.Project(p0 + dir * t)).OrderBy(ir => ir.Distance).First();
        return best.Parameter;
    }

    internal static Arc ArcOf(Reference r) => r?.Element.GetGeometryObjectFromReference(r) switch
    {
        CylindricalFace f => f.Arc,
        Edge e when e.AsCurve() is Arc a => a,
        _ => null,
    };
}

public class AngularDimension : Dimension
{
    public override DimensionShape DimensionShape => DimensionShape.Angular;

    public static AngularDimension Create(Document document, View dbView, Arc arc, IList<Reference> references, DimensionType dimensionStyle)
    {
        if (references == null || references.Count != 2)
            throw new Autodesk.Revit.Exceptions.ArgumentException("An angular dimension takes two references.");
        var d = new AngularDimension { Curve = arc, DimensionType = dimensionStyle, OwnerViewId = dbView.Id };
        foreach (var r in references) d.References.Append(r);
        var dirs = references.Select(r => Measure.Geometry(r)).ToList();
        if (dirs.Any(g => g.normal == null) || Math.Abs(dirs[0].normal.DotProduct(dirs[1].normal)) > 0.9999)
            throw new Autodesk.Revit.Exceptions.ArgumentException("The references must be two lines that meet.");
        return document.AddInTransaction(d);
    }

    internal override List<double> Positions()
    {
        var arc = (Arc)Curve;
        var mid = arc.Evaluate(0.5, true) - arc.Center;
        var rays = References.Items.Select(r =>
        {
            var n = Measure.Geometry(r).normal;
            var u = new XYZ(-n.Y, n.X, 0).Normalize();
            return u.DotProduct(mid) >= 0 ? u : u.Negate();
        }).ToList();
        double angle = Math.Acos(Math.Max(-1, Math.Min(1, rays[0].DotProduct(rays[1]))));
        return new List<double> { 0, angle };
    }

    internal override XYZ PointAt(double position) => ((Arc)Curve).Evaluate(0.5, true);
}

public class ArcLengthDimension : Dimension
{
    public override DimensionShape DimensionShape => DimensionShape.ArcLength;

    public static ArcLengthDimension Create(Document document, View dbView, Arc arc, Reference arcReference, IList<Reference> geometryReferences)
    {
        var measured = Measure.ArcOf(arcReference)
            ?? throw new Autodesk.Revit.Exceptions.ArgumentException("The arc reference is not an arc.");
        if (geometryReferences == null || geometryReferences.Count < 2)
            throw new Autodesk.Revit.Exceptions.ArgumentException("An arc length dimension takes at least two references.");
        var d = new ArcLengthDimension { Curve = arc, DimensionType = null, OwnerViewId = dbView.Id, Measured = measured };
        foreach (var r in geometryReferences) d.References.Append(r);
        d.Positions();
        return document.AddInTransaction(d);
    }

    internal Arc Measured { get; private set; }

    internal override List<double> Positions() =>
        References.Items.Select(r => Measure.OnArc(r, Measured) * Measured.Radius).OrderBy(v => v).ToList();

    internal override XYZ PointAt(double position) => ((Arc)Curve).Evaluate(0.5, true);
}

public class RadialDimension : Dimension
{
    public override DimensionShape DimensionShape => DimensionShape.Radial;

    public static RadialDimension Create(Document document, View dbView, Reference arcReference, bool isDiameter)
    {
        var arc = Measure.ArcOf(arcReference)
            ?? throw new Autodesk.Revit.Exceptions.ArgumentException("The reference is not an arc.");
        var d = new RadialDimension { Curve = Line.CreateBound(arc.Center, arc.Evaluate(0.5, true)), OwnerViewId = dbView.Id, Diameter = isDiameter };
        d.References.Append(arcReference);
        return document.AddInTransaction(d);
    }

    private bool Diameter { get; set; }

    internal override List<double> Positions()
    {
        var arc = Measure.ArcOf(References.get_Item(0));
        return new List<double> { 0, arc.Radius * (Diameter ? 2 : 1) };
    }
}

public enum FindReferenceTarget { Element, Mesh, Edge, Curve, Face, All }

public class ReferenceWithContext : IDisposable
{
    private readonly Reference _reference;
    internal ReferenceWithContext(Reference reference, double proximity) { _reference = reference; Proximity = proximity; }
    public double Proximity { get; }
    public Reference GetReference() => _reference;
    public void Dispose() { }
}

/// <summary>Casts a ray against the planar faces of the given elements.</summary>
public class ReferenceIntersector : IDisposable
{
    private readonly ICollection<ElementId> _ids;
    private readonly View3D _view;
    /// <summary>
    /// The target is ignored in this stub, and Find hits only planar faces of solids; Revit's
    /// intersector looks for the kind of reference the target names.
    /// </summary>
    public ReferenceIntersector(ICollection<ElementId> elementIds, FindReferenceTarget target, View3D view) { _ids = elementIds; _view = view; }

    public IList<ReferenceWithContext> Find(XYZ origin, XYZ direction)
    {
        var hits = new List<ReferenceWithContext>();
        foreach (var id in _ids)
        {
            var e = _view.Document.GetElement(id);
            foreach (var f in e?.get_Geometry(new Options { ComputeReferences = true })?.OfType<Solid>().SelectMany(s => s.Faces.Items).OfType<PlanarFace>() ?? Enumerable.Empty<PlanarFace>())
            {
                double den = direction.DotProduct(f.FaceNormal);
                if (Math.Abs(den) < 1e-9) continue;
                double t = (f.Origin - origin).DotProduct(f.FaceNormal) / den;
                if (t >= 0 && f.Project(origin + direction * t) is { Distance: < 1e-6 })
                    hits.Add(new ReferenceWithContext(f.Reference, t * direction.GetLength()));
            }
        }
        return hits;
    }

    public void Dispose() { }
}
