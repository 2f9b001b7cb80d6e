// Stand-in for the Revit API (host program), written for this add-in's callers only: it is not
// Revit. Elements of the in-memory model: walls and their solids, family instances, datums,
// views, rooms, types and parameters.
namespace Autodesk.Revit.DB;

public class ElementId : IComparable<ElementId>, IEquatable<ElementId>
{
    public long Value { get; }
    public ElementId(long value) { Value = value; }
    public static ElementId InvalidElementId => new(-1);
    public bool Equals(ElementId other) => other is not null && other.Value == Value;
    public override bool Equals(object obj) => obj is ElementId o && Equals(o);
    public override int GetHashCode() => Value.GetHashCode();
    public int CompareTo(ElementId other) => Value.CompareTo(other?.Value ?? long.MinValue);
    public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    public override string ToString() => Value.ToString();
}

public enum BuiltInCategory
{
    INVALID = -1, OST_Walls = -2000011, OST_Doors = -2000023, OST_Windows = -2000014,
    OST_Columns = -2000100, OST_StructuralColumns = -2001330, OST_Rooms = -2000160,
    OST_Grids = -2000220, OST_Levels = -2000240, OST_Dimensions = -2000260, OST_Lines = -2000051,
    OST_Views = -2000279,
}

public enum BuiltInParameter
{
    INVALID, WALL_BASE_CONSTRAINT, WALL_BASE_OFFSET, WALL_HEIGHT_TYPE, WALL_TOP_OFFSET,
    WALL_USER_HEIGHT_PARAM, WALL_KEY_REF_PARAM, WALL_STRUCTURAL_SIGNIFICANT, ROOM_BOUNDING,
    ALL_MODEL_INSTANCE_COMMENTS, DOOR_WIDTH, WINDOW_WIDTH, FAMILY_WIDTH_PARAM,
    DOOR_HEIGHT, WINDOW_HEIGHT, FAMILY_HEIGHT_PARAM,
}

public enum StorageType { None, Integer, Double, String, ElementId }

public class Category : APIObject
{
    public string Name { get; set; }
    public ElementId Id { get; set; }
    internal static Category Of(BuiltInCategory c) =>
        new() { Id = new ElementId((long)c), Name = c.ToString().Replace("OST_", "") };
}

public class Parameter : APIObject
{
    private object _value;
    public StorageType StorageType { get; }
    internal Parameter(StorageType type, object value) { StorageType = type; _value = value; }
    public bool HasValue => _value != null;
    public double AsDouble() => _value is double d ? d : 0;
    public int AsInteger() => _value is int i ? i : 0;
    public string AsString() => _value as string;
    public ElementId AsElementId() => _value as ElementId ?? ElementId.InvalidElementId;
    /// <summary>
    /// This stub always formats a double as millimetres, rounded to a whole number (0.5 ft gives
    /// "152 mm"), whereas Revit formats the value in the document's display units for the
    /// parameter's spec.
    /// </summary>
    public string AsValueString() => _value switch
    {
        double d => Math.Round(d * 304.8).ToString(System.Globalization.CultureInfo.InvariantCulture) + " mm",
        null => null,
        _ => _value.ToString(),
    };
    /// <summary>
    /// These setters accept any value whatever the StorageType or read-only state and always return
    /// true, replacing the stored type too, while Revit fails the call when the value does not
    /// match the parameter's storage type.
    /// </summary>
    public bool Set(string value) { _value = value; return true; }
    public bool Set(double value) { _value = value; return true; }
    public bool Set(int value) { _value = value; return true; }
    public bool Set(ElementId value) { _value = value; return true; }
}

public class Options : APIObject
{
    public bool ComputeReferences { get; set; }
    public ViewDetailLevel DetailLevel { get; set; }
    public bool IncludeNonVisibleObjects { get; set; }
    public View View { get; set; }
}

public enum ViewDetailLevel { Undefined, Coarse, Medium, Fine }

public class Location : APIObject { }

public class LocationPoint : Location
{
    public XYZ Point { get; internal set; }
    public double Rotation { get; internal set; }
}

public enum JoinType { Abut, Miter, SquareOff }

public class LocationCurve : Location
{
    private readonly Element _owner;
    internal LocationCurve(Element owner, Curve curve) { _owner = owner; Curve = curve; }
    public Curve Curve { get; internal set; }
    /// <summary>
    /// This stub gives Abut for either end whatever the wall's geometry, unlike Revit, which
    /// reports the join type actually in place at that end.
    /// </summary>
    public JoinType get_JoinType(int end) => JoinType.Abut;
    /// <summary>Walls of the document whose location curve ends where this one's end does.</summary>
    public ElementArray get_ElementsAtJoin(int end)
    {
        var arr = new ElementArray();
        var p = Curve.GetEndPoint(end);
        foreach (var w in _owner.Document.Elements.OfType<Wall>())
        {
            if (w.Id == _owner.Id || w.Location is not LocationCurve lc) continue;
            // This stub picks walls only by distance: a wall whose curve passes within the wider
            // wall width of this end counts, joined or not. Revit returns only the elements
            // actually joined at that end.
            double tolerance = Math.Max(w.Width, ((Wall)_owner).Width);
            if (lc.Curve.Project(p).Distance <= tolerance) arr.Append(w);
        }
        return arr;
    }
}

public enum ElementReferenceType { REFERENCE_TYPE_NONE, REFERENCE_TYPE_LINEAR, REFERENCE_TYPE_SURFACE, REFERENCE_TYPE_FOREIGN, REFERENCE_TYPE_INSTANCE, REFERENCE_TYPE_CUT_EDGE, REFERENCE_TYPE_MESH, REFERENCE_TYPE_SUBELEMENT }

/// <summary>
/// A reference to an element, or to one of its faces, edges or reference planes; the index is the
/// number in its stable representation "{UniqueId}:{index}:SURFACE" (or ":LINEAR" for edges).
/// </summary>
public class Reference : APIObject
{
    internal Element Element { get; }
    internal int Index { get; }
    internal GeometryObject Target { get; }
    public ElementReferenceType ElementReferenceType { get; }
    public ElementId ElementId => Element.Id;

    public Reference(Element element) : this(element, -1, null, ElementReferenceType.REFERENCE_TYPE_NONE) { }

    internal Reference(Element element, int index, GeometryObject target, ElementReferenceType type)
    {
        Element = element; Index = index; Target = target; ElementReferenceType = type;
    }

    public string ConvertToStableRepresentation(Document document) => Index < 0
        ? Element.UniqueId
        : $"{Element.UniqueId}:{Index}:" + (ElementReferenceType == ElementReferenceType.REFERENCE_TYPE_LINEAR ? "LINEAR" : "SURFACE");

    public static Reference ParseFromStableRepresentation(Document document, string representation)
    {
        var parts = representation.Split(':');
        var element = document.Elements.FirstOrDefault(e => e.UniqueId == parts[0])
            ?? throw new Autodesk.Revit.Exceptions.ArgumentException("No element has this unique id.");
        if (parts.Length == 1) return new Reference(element);
        int index = int.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
        return element.ReferenceAt(index)
            ?? throw new Autodesk.Revit.Exceptions.ArgumentException("The representation does not name a reference of the element.");
    }
}

public class Element : APIObject
{
    private static long _uid;
    private readonly Dictionary<BuiltInParameter, Parameter> _parameters = new();
    public Document Document { get; internal set; }
    public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
    public string UniqueId { get; } = "e" + Interlocked.Increment(ref _uid).ToString("x8") + "-0000";
    public virtual string Name { get; set; } = "";
    public Category Category { get; set; }
    public Location Location { get; internal set; }
    public ElementId OwnerViewId { get; set; } = ElementId.InvalidElementId;
    public bool IsValidObject { get; internal set; } = true;

    public Parameter get_Parameter(BuiltInParameter p) => _parameters.TryGetValue(p, out var v) ? v : null;
    internal void SetParameter(BuiltInParameter p, StorageType type, object value) => _parameters[p] = new Parameter(type, value);

    public virtual GeometryElement get_Geometry(Options options) => null;
    public virtual BoundingBoxXYZ get_BoundingBox(View view) => null;

    /// <summary>The element's references by stable index: built with its geometry.</summary>
    internal virtual Reference ReferenceAt(int index) { get_Geometry(new Options { ComputeReferences = true }); return _refs.TryGetValue(index, out var r) ? r : null; }
    internal readonly Dictionary<int, Reference> _refs = new();
    internal Reference Register(int index, GeometryObject target, ElementReferenceType type)
    {
        var r = new Reference(this, index, target, type);
        _refs[index] = r;
        if (target != null) target.Ref = r;
        return r;
    }

    public GeometryObject GetGeometryObjectFromReference(Reference reference)
    {
        if (reference == null || reference.Element != this) return null;
        return ReferenceAt(reference.Index)?.Target;
    }
}

public class ElementType : Element { }

public class HostObjAttributes : ElementType
{
    internal CompoundStructure Structure { get; set; }
    public CompoundStructure GetCompoundStructure() => Structure;
}

public enum WallFunction { Interior, Exterior, Foundation, Retaining, Soffit, Coreshaft }
public enum WallKind { Unknown = -1, Basic, Curtain, Stacked }

public class WallType : HostObjAttributes
{
    public double Width { get; set; } = 0.5;
    public WallFunction Function { get; set; } = WallFunction.Exterior;
    public WallKind Kind { get; set; } = WallKind.Basic;
}

public enum MaterialFunctionAssignment { None, Structure, Substrate, Insulation, Finish1, Finish2, Membrane, StructuralDeck }

public class CompoundStructureLayer : APIObject
{
    public double Width { get; set; }
    public MaterialFunctionAssignment Function { get; set; }
}

public class CompoundStructure : APIObject
{
    internal List<CompoundStructureLayer> Layers { get; } = new();
    internal int FirstCore { get; set; }
    internal int LastCore { get; set; }
    public int LayerCount => Layers.Count;
    public IList<CompoundStructureLayer> GetLayers() => Layers;
    public int GetFirstCoreLayerIndex() => FirstCore;
    public int GetLastCoreLayerIndex() => LastCore;
}

public class HostObject : Element
{
    /// <summary>
    /// All four flags are ignored here. Only family instances whose Host is this element are
    /// returned, with no openings, shadows or embedded walls. Revit applies each flag.
    /// </summary>
    public IList<ElementId> FindInserts(bool addRectOpenings, bool includeShadows, bool includeEmbeddedWalls, bool includeSharedEmbeddedInserts) =>
        Document.Elements.OfType<FamilyInstance>().Where(f => f.Host?.Id == Id).Select(f => f.Id).ToList();
}

public class CurtainGrid : APIObject { }

/// <summary>
/// A wall: a location curve (line or arc, on the wall's centre), a width from its type, a base
/// elevation and height. Its solid has two side faces, two end faces, top and bottom, and the
/// vertical edges at its four corners; its reference planes are the centre line (1), the core
/// faces (2, 3) and the core centre (4).
/// </summary>
public class Wall : HostObject
{
    public WallType WallType { get; set; }
    public double Width => WallType?.Width ?? 0;
    public bool Flipped { get; set; }
    public bool IsStackedWall => WallType?.Kind == WallKind.Stacked;
    public CurtainGrid CurtainGrid => WallType?.Kind == WallKind.Curtain ? new CurtainGrid() : null;
    internal double BaseElevation { get; set; }
    internal double Height { get; set; } = 10;

    public Wall() { Category = Category.Of(BuiltInCategory.OST_Walls); }

    internal Curve Curve => ((LocationCurve)Location).Curve;

    /// <summary>A wall on a level along a line or arc, made inside a transaction.</summary>
    public static Wall Create(Document document, Curve curve, ElementId wallTypeId, ElementId levelId,
        double height, double offset, bool flip, bool structural)
    {
        var type = document.GetElement(wallTypeId) as WallType
            ?? throw new Autodesk.Revit.Exceptions.ArgumentException("wallTypeId is not a wall type.");
        var level = document.GetElement(levelId) as Level
            ?? throw new Autodesk.Revit.Exceptions.ArgumentException("levelId is not a level.");
        var wall = new Wall { WallType = type, Name = type.Name, Flipped = flip, BaseElevation = level.Elevation + offset, Height = height };
        wall.Location = new LocationCurve(wall, curve);
        document.AddInTransaction(wall);
        wall.SetParameter(BuiltInParameter.WALL_BASE_CONSTRAINT, StorageType.ElementId, levelId);
        wall.SetParameter(BuiltInParameter.WALL_BASE_OFFSET, StorageType.Double, offset);
        wall.SetParameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM, StorageType.Double, height);
        wall.SetParameter(BuiltInParameter.WALL_HEIGHT_TYPE, StorageType.ElementId, ElementId.InvalidElementId);
        wall.SetParameter(BuiltInParameter.WALL_STRUCTURAL_SIGNIFICANT, StorageType.Integer, structural ? 1 : 0);
        return wall;
    }

    /// <summary>Exterior side in plan: left of the drawing direction, or right when flipped.</summary>
    public XYZ Orientation => NormalAt(Curve.GetEndPoint(0)) * (Flipped ? -1 : 1);

    private XYZ NormalAt(XYZ p)
    {
        if (Curve is Arc arc)
        {
            var radial = new XYZ(p.X - arc.Center.X, p.Y - arc.Center.Y, 0).Normalize();
            return arc.Normal.Z > 0 ? radial : radial.Negate();
        }
        var d = (Curve.GetEndPoint(1) - Curve.GetEndPoint(0)).Normalize();
        return new XYZ(-d.Y, d.X, 0);
    }

    /// <summary>Offsets (from the centre line, toward the exterior) of the exterior and interior core faces.</summary>
    private (double ext, double inn) CoreOffsets()
    {
        var cs = WallType?.GetCompoundStructure();
        double half = Width / 2;
        if (cs == null || cs.LayerCount == 0) return (half, -half);
        double ext = half;
        for (int i = 0; i < cs.FirstCore; i++) ext -= cs.Layers[i].Width;
        double inn = -half;
        for (int i = cs.LastCore + 1; i < cs.LayerCount; i++) inn += cs.Layers[i].Width;
        return (ext, inn);
    }

    private GeometryElement _geometry;
    private Curve _geometryFor;

    public override GeometryElement get_Geometry(Options options)
    {
        if (_geometry != null && _geometryFor == Curve) return _geometry;
        _refs.Clear();
        var solid = new Solid();
        var c = Curve;
        double sign = Flipped ? -1 : 1;
        var (coreExt, coreIn) = CoreOffsets();
        var faces = new List<(int index, Face face)>();
        if (c is Line line)
        {
            var d = line.Direction;
            var n = NormalAt(line.GetEndPoint(0)) * sign;
            var p0 = line.GetEndPoint(0) + XYZ.BasisZ * (BaseElevation - line.GetEndPoint(0).Z);
            var p1 = line.GetEndPoint(1) + XYZ.BasisZ * (BaseElevation - line.GetEndPoint(1).Z);
            double half = Width / 2, len = line.Length;
            PlanarFace Side(XYZ origin, XYZ u) => new(origin, u, XYZ.BasisZ, len, Height);
            var extFace = Side(p1 + n * half, d.Negate());       // normal +n
            var intFace = Side(p0 - n * half, d);                // normal -n
            var endStart = new PlanarFace(p0 + n * half, n.Negate(), XYZ.BasisZ, Width, Height); // normal -d
            var endEnd = new PlanarFace(p1 - n * half, n, XYZ.BasisZ, Width, Height);            // normal +d
            var top = new PlanarFace(p0 - n * half + XYZ.BasisZ * Height, d, n, len, Width);
            var bottom = new PlanarFace(p0 + n * half, d, n.Negate(), len, Width);
            faces.AddRange(new (int, Face)[] { (10, extFace), (11, intFace), (12, endStart), (13, endEnd), (14, top), (15, bottom) });
            int e = 20;
            foreach (var corner in new[] { p0 + n * half, p0 - n * half, p1 + n * half, p1 - n * half })
                AddEdge(solid, e++, Line.CreateBound(corner, corner + XYZ.BasisZ * Height));
            Register(1, Side(p1, d.Negate()), ElementReferenceType.REFERENCE_TYPE_SURFACE);
            Register(2, Side(p1 + n * coreExt, d.Negate()), ElementReferenceType.REFERENCE_TYPE_SURFACE);
            Register(3, Side(p0 + n * coreIn, d), ElementReferenceType.REFERENCE_TYPE_SURFACE);
            Register(4, Side(p1 + n * ((coreExt + coreIn) / 2), d.Negate()), ElementReferenceType.REFERENCE_TYPE_SURFACE);
        }
        else if (c is Arc arc)
        {
            // The exterior is the convex side when the arc turns counter-clockwise seen from above.
            bool extOutward = (arc.Normal.Z > 0) == !Flipped;
            var center = new XYZ(arc.Center.X, arc.Center.Y, BaseElevation);
            Arc At(double offsetOut) => Arc.Create(
                Radial(arc.GetEndPoint(0), offsetOut), Radial(arc.GetEndPoint(1), offsetOut), Radial(arc.Evaluate(0.5, true), offsetOut));
            XYZ Radial(XYZ p, double offsetOut)
            {
                var v = new XYZ(p.X - center.X, p.Y - center.Y, 0).Normalize();
                return center + v * (arc.Radius + offsetOut);
            }
            double half = Width / 2, s = extOutward ? 1 : -1;
            faces.Add((10, new CylindricalFace(At(s * half), Height, extOutward)));
            faces.Add((11, new CylindricalFace(At(-s * half), Height, !extOutward)));
            for (int end = 0; end < 2; end++)
            {
                var pe = arc.GetEndPoint(end);
                var tangent = arc.ComputeDerivatives(end, true).BasisX.Normalize();
                var outward = end == 0 ? tangent.Negate() : tangent;
                var u = XYZ.BasisZ.CrossProduct(outward); // u x Z = outward
                var a = Radial(pe, -half); var b = Radial(pe, half);
                var start = u.DotProduct(b - a) >= 0 ? a : b;
                faces.Add((12 + end, new PlanarFace(start, u, XYZ.BasisZ, Width, Height)));
                int e = 20 + 2 * end;
                AddEdge(solid, e, Line.CreateBound(a, a + XYZ.BasisZ * Height));
                AddEdge(solid, e + 1, Line.CreateBound(b, b + XYZ.BasisZ * Height));
            }
            Register(1, new CylindricalFace(At(0), Height, extOutward), ElementReferenceType.REFERENCE_TYPE_SURFACE);
            Register(2, new CylindricalFace(At(s * coreExt), Height, extOutward), ElementReferenceType.REFERENCE_TYPE_SURFACE);
            Register(3, new CylindricalFace(At(s * coreIn), Height, !extOutward), ElementReferenceType.REFERENCE_TYPE_SURFACE);
            Register(4, new CylindricalFace(At(s * (coreExt + coreIn) / 2), Height, extOutward), ElementReferenceType.REFERENCE_TYPE_SURFACE);
            // The arc edges along the bottom of each side face carry references too.
            AddEdge(solid, 30, ((CylindricalFace)faces[0].face).Arc);
            AddEdge(solid, 31, ((CylindricalFace)faces[1].face).Arc);
        }
        foreach (var (index, face) in faces)
        {
            Register(index, face, ElementReferenceType.REFERENCE_TYPE_SURFACE);
            solid.Faces.Append(face);
        }
        _geometry = new GeometryElement();
        _geometry.Items.Add(solid);
        _geometryFor = c;
        return _geometry;
    }

    private void AddEdge(Solid solid, int index, Curve curve)
    {
        var edge = new Edge(curve);
        Register(index, edge, ElementReferenceType.REFERENCE_TYPE_LINEAR);
        edge.EndRefs = new[] { Register(100 + 2 * index, null, ElementReferenceType.REFERENCE_TYPE_LINEAR),
                               Register(101 + 2 * index, null, ElementReferenceType.REFERENCE_TYPE_LINEAR) };
        solid.Edges.Append(edge);
    }

    internal XYZ EdgeEndPoint(int index)
    {
        var edge = (Edge)ReferenceAt((index - 100) / 2).Target;
        return edge.AsCurve().GetEndPoint((index - 100) % 2);
    }

    /// <summary>Exterior (10) or interior (11) side face.</summary>
    internal Reference SideFace(bool exterior) => ReferenceAt(exterior ? 10 : 11);

    public override BoundingBoxXYZ get_BoundingBox(View view)
    {
        var pts = new List<XYZ>();
        foreach (Edge e in ((Solid)get_Geometry(new Options()).Items[0]).Edges)
        {
            var c = e.AsCurve();
            for (int i = 0; i <= 8; i++) pts.Add(c.Evaluate(i / 8.0, true));
        }
        return BoxOf(pts);
    }

    internal static BoundingBoxXYZ BoxOf(IEnumerable<XYZ> pts) => new()
    {
        Min = new XYZ(pts.Min(p => p.X), pts.Min(p => p.Y), pts.Min(p => p.Z)),
        Max = new XYZ(pts.Max(p => p.X), pts.Max(p => p.Y), pts.Max(p => p.Z)),
    };
}

public static class WallUtils
{
    /// <summary>
    /// This stub always reports true, unlike Revit, which reports false where joins at that end
    /// have been disallowed.
    /// </summary>
    public static bool IsWallJoinAllowedAtEnd(Wall wall, int end) => true;
}

public enum ShellLayerType { Exterior, Interior }

public static class HostObjectUtils
{
    public static IList<Reference> GetSideFaces(HostObject hostObject, ShellLayerType side) =>
        hostObject is Wall w ? new List<Reference> { w.SideFace(side == ShellLayerType.Exterior) } : new List<Reference>();
}

public class Instance : Element { }

public class Family : Element { }

public class FamilySymbol : ElementType
{
    public Family Family { get; set; }
}

public enum FamilyInstanceReferenceType
{
    Left, CenterLeftRight, Right, Front, CenterFrontBack, Back, Bottom, CenterElevation, Top,
    StrongReference, WeakReference, NotAReference,
}

/// <summary>
/// A door, window or column: a point location, a facing and hand direction, a width, depth and
/// height; its reference planes are the left/right/front/back faces and the two centre planes.
/// </summary>
public class FamilyInstance : Instance
{
    public FamilySymbol Symbol { get; set; }
    public Element Host { get; set; }
    public XYZ FacingOrientation { get; set; } = XYZ.BasisY;
    public XYZ HandOrientation => FacingOrientation.CrossProduct(XYZ.BasisZ).Normalize();
    internal double Width { get; set; } = 3;
    internal double Depth { get; set; } = 0.5;
    internal double Height { get; set; } = 7;
    internal double BaseElevation { get; set; }

    private XYZ Point => ((LocationPoint)Location).Point;

    private static readonly FamilyInstanceReferenceType[] Planes =
    {
        FamilyInstanceReferenceType.Left, FamilyInstanceReferenceType.CenterLeftRight, FamilyInstanceReferenceType.Right,
        FamilyInstanceReferenceType.Front, FamilyInstanceReferenceType.CenterFrontBack, FamilyInstanceReferenceType.Back,
    };

    public IList<Reference> GetReferences(FamilyInstanceReferenceType type)
    {
        int i = Array.IndexOf(Planes, type);
        var r = i < 0 ? null : ReferenceAt(i);
        return r == null ? new List<Reference>() : new List<Reference> { r };
    }

    internal override Reference ReferenceAt(int index)
    {
        if (_refs.Count == 0) get_Geometry(new Options());
        return _refs.TryGetValue(index, out var r) ? r : null;
    }

    public override GeometryElement get_Geometry(Options options)
    {
        var hand = HandOrientation; var facing = FacingOrientation;
        var c = new XYZ(Point.X, Point.Y, BaseElevation);
        double hw = Width / 2, hd = Depth / 2;
        // Hand planes: left (-hand), centre, right (+hand); facing planes: front (+facing), centre, back.
        var defs = new (XYZ origin, XYZ normal, double w)[]
        {
            (c - hand * hw, hand.Negate(), Depth), (c, hand, Depth), (c + hand * hw, hand, Depth),
            (c + facing * hd, facing, Width), (c, facing, Width), (c - facing * hd, facing.Negate(), Width),
        };
        var solid = new Solid();
        for (int i = 0; i < defs.Length; i++)
        {
            var (o, n, w) = defs[i];
            var u = XYZ.BasisZ.CrossProduct(n); // u x Z = n
            var face = new PlanarFace(o - u * (w / 2), u, XYZ.BasisZ, w, Height);
            Register(i, face, ElementReferenceType.REFERENCE_TYPE_SURFACE);
            if (i != 1 && i != 4) solid.Faces.Append(face);
        }
        var ge = new GeometryElement();
        var gi = new GeometryInstance();
        gi.Inner.Items.Add(solid);
        ge.Items.Add(gi);
        return ge;
    }

    public override BoundingBoxXYZ get_BoundingBox(View view)
    {
        var hand = HandOrientation; var facing = FacingOrientation;
        var c = new XYZ(Point.X, Point.Y, BaseElevation);
        var pts = new List<XYZ>();
        foreach (var a in new[] { -1, 1 }) foreach (var b in new[] { -1, 1 }) foreach (var z in new[] { 0.0, Height })
            pts.Add(c + hand * (a * Width / 2) + facing * (b * Depth / 2) + XYZ.BasisZ * z);
        return Wall.BoxOf(pts);
    }
}

public class RevitLinkInstance : Instance { }

public enum DatumExtentType { Model, ViewSpecific }

public class DatumPlane : Element
{
    internal Curve DatumCurve { get; set; }
    /// <summary>
    /// The extent type and view are ignored. This stub returns the single model curve, whereas
    /// Revit returns the datum's curves for the requested extent in that view.
    /// </summary>
    public IList<Curve> GetCurvesInView(DatumExtentType type, View view) => new List<Curve> { DatumCurve };
}

public class Grid : DatumPlane
{
    public Grid() { Category = Category.Of(BuiltInCategory.OST_Grids); }
    public Curve Curve => DatumCurve;
}

public class Level : DatumPlane
{
    public Level() { Category = Category.Of(BuiltInCategory.OST_Levels); }
    public double Elevation { get; set; }
}

public class SpatialElement : Element
{
    internal List<List<BoundarySegment>> Loops { get; } = new();
    public string Number { get; set; } = "";
    /// <summary>Area enclosed by the first boundary loop (shoelace over the segment ends).</summary>
    public double Area
    {
        // This stub uses only the first loop and treats each segment as the chord between its
        // ends. Arcs are flattened and inner loops are not subtracted, whereas Revit's Area
        // follows the true curved boundary.
        get
        {
            if (Loops.Count == 0) return 0;
            double a = 0;
            foreach (var s in Loops[0])
            {
                var p = s.GetCurve().GetEndPoint(0); var q = s.GetCurve().GetEndPoint(1);
                a += p.X * q.Y - q.X * p.Y;
            }
            return Math.Abs(a) / 2;
        }
    }
    /// <summary>
    /// The options are ignored. The stored loops come back whatever SpatialElementBoundaryLocation
    /// asks for, while Revit moves the boundary to the finish, centre or core faces as requested.
    /// </summary>
    public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options) =>
        Loops.Select(l => (IList<BoundarySegment>)l.ToList()).ToList();
}

public class BoundarySegment : APIObject
{
    private readonly Curve _curve;
    internal BoundarySegment(ElementId elementId, Curve curve) { ElementId = elementId; _curve = curve; }
    public ElementId ElementId { get; }
    public Curve GetCurve() => _curve;
}

public enum SpatialElementBoundaryLocation { Finish, Center, CoreBoundary, CoreCenter }

public class SpatialElementBoundaryOptions : APIObject
{
    public SpatialElementBoundaryLocation SpatialElementBoundaryLocation { get; set; }
}

public class CurveElement : Element
{
    public Curve GeometryCurve { get; internal set; }
}

public class DetailCurve : CurveElement { }

/// <summary>A line drawn in a view (owner view set), not a model element.</summary>
public class DetailLine : DetailCurve
{
    public DetailLine(Curve curve) { GeometryCurve = curve; Category = Category.Of(BuiltInCategory.OST_Lines); }
}
