// Stand-in for the Revit API (host program), written for this add-in's callers only: it is not
// Revit. Geometry: vectors, curves, transforms, boxes, and the faces and edges of element solids.
namespace Autodesk.Revit.DB;

public class APIObject : IDisposable
{
    /// <summary>
    /// Does nothing in this stub, whereas Revit's APIObject.Dispose releases the native object
    /// behind the wrapper.
    /// </summary>
    public void Dispose() { }
}

public class XYZ
{
    public double X { get; }
    public double Y { get; }
    public double Z { get; }
    public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
    public static XYZ Zero => new(0, 0, 0);
    public static XYZ BasisX => new(1, 0, 0);
    public static XYZ BasisY => new(0, 1, 0);
    public static XYZ BasisZ => new(0, 0, 1);
    public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);
    public double DistanceTo(XYZ o) => (this - o).GetLength();
    public double DotProduct(XYZ o) => X * o.X + Y * o.Y + Z * o.Z;
    public XYZ CrossProduct(XYZ o) => new(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
    public XYZ Negate() => new(-X, -Y, -Z);
    public XYZ Normalize() { double l = GetLength(); return l < 1e-12 ? new XYZ(X, Y, Z) : this / l; }
    public bool IsAlmostEqualTo(XYZ o) => DistanceTo(o) < 1e-9;
    public static XYZ operator +(XYZ a, XYZ b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static XYZ operator -(XYZ a, XYZ b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static XYZ operator *(XYZ a, double k) => new(a.X * k, a.Y * k, a.Z * k);
    public static XYZ operator *(double k, XYZ a) => a * k;
    public static XYZ operator /(XYZ a, double k) => new(a.X / k, a.Y / k, a.Z / k);
    public override string ToString() => $"({X:0.######}, {Y:0.######}, {Z:0.######})";
}

public class UV
{
    public double U { get; }
    public double V { get; }
    public UV(double u, double v) { U = u; V = v; }
}

public class Transform : APIObject
{
    public XYZ Origin { get; set; } = XYZ.Zero;
    public XYZ BasisX { get; set; } = XYZ.BasisX;
    public XYZ BasisY { get; set; } = XYZ.BasisY;
    public XYZ BasisZ { get; set; } = XYZ.BasisZ;
    public static Transform Identity => new();
    public XYZ OfPoint(XYZ p) => Origin + BasisX * p.X + BasisY * p.Y + BasisZ * p.Z;
}

public class BoundingBoxXYZ : APIObject
{
    public XYZ Min { get; set; }
    public XYZ Max { get; set; }
    public Transform Transform { get; set; } = Transform.Identity;
}

public class BoundingBoxUV : APIObject
{
    public UV Min { get; set; }
    public UV Max { get; set; }
}

public class Outline : APIObject
{
    public XYZ MinimumPoint { get; }
    public XYZ MaximumPoint { get; }
    public Outline(XYZ min, XYZ max) { MinimumPoint = min; MaximumPoint = max; }
}

public class IntersectionResult : APIObject
{
    public XYZ XYZPoint { get; set; }
    public double Parameter { get; set; }
    public double Distance { get; set; }
    public UV UVPoint { get; set; }
}

public class GeometryObject : APIObject
{
    /// <summary>The reference a dimension takes to this object (null when none was computed).</summary>
    internal Reference Ref { get; set; }
}

public abstract class Curve : GeometryObject
{
    public bool IsBound { get; protected set; } = true;
    public abstract double Length { get; }
    public abstract XYZ GetEndPoint(int index);
    /// <summary>Point at a parameter: normalized 0..1 over the bound curve, or raw.</summary>
    public abstract XYZ Evaluate(double parameter, bool normalized);
    public abstract double ComputeNormalizedParameter(double rawParameter);
    public abstract IntersectionResult Project(XYZ point);
    public abstract Transform ComputeDerivatives(double parameter, bool normalized);
}

public class Line : Curve
{
    private readonly XYZ _p0, _p1;
    private Line(XYZ p0, XYZ p1, bool bound) { _p0 = p0; _p1 = p1; IsBound = bound; }
    public static Line CreateBound(XYZ p0, XYZ p1)
    {
        // This stub rejects only end points closer than 1e-6 ft, whereas Revit throws for any
        // curve shorter than the application's short-curve tolerance, which is far larger, so
        // short lines accepted here can fail in Revit.
        if (p0.DistanceTo(p1) < 1e-6)
            throw new Autodesk.Revit.Exceptions.ArgumentsInconsistentException("Curve length is too small.");
        return new Line(p0, p1, true);
    }
    public static Line CreateUnbound(XYZ origin, XYZ direction) => new(origin, origin + direction.Normalize(), false);
    public XYZ Origin => _p0;
    public XYZ Direction => (_p1 - _p0).Normalize();
    public override double Length => IsBound ? _p0.DistanceTo(_p1) : double.PositiveInfinity;
    public override XYZ GetEndPoint(int index)
    {
        if (!IsBound) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The curve is unbound.");
        // Any index other than 0 gives the second end in this stub, whereas Revit throws
        // ArgumentOutOfRangeException unless the index is 0 or 1.
        return index == 0 ? _p0 : _p1;
    }
    public override XYZ Evaluate(double t, bool normalized) => normalized ? _p0 + (_p1 - _p0) * t : _p0 + Direction * t;
    public override double ComputeNormalizedParameter(double raw) => raw / _p0.DistanceTo(_p1);
    public override IntersectionResult Project(XYZ p)
    {
        double t = (p - _p0).DotProduct(Direction);
        if (IsBound) t = Math.Max(0, Math.Min(Length, t));
        var q = _p0 + Direction * t;
        return new IntersectionResult { XYZPoint = q, Parameter = t, Distance = q.DistanceTo(p) };
    }
    public override Transform ComputeDerivatives(double t, bool normalized) =>
        new() { Origin = Evaluate(t, normalized), BasisX = _p1 - _p0, BasisY = XYZ.Zero, BasisZ = XYZ.Zero };
}

/// <summary>An arc in a horizontal plane, counter-clockwise about <see cref="Normal"/> from its start angle.</summary>
public class Arc : Curve
{
    public XYZ Center { get; }
    public double Radius { get; }
    public XYZ Normal { get; }
    private readonly XYZ _xAxis, _yAxis;
    private readonly double _start, _sweep;

    private Arc(XYZ center, double radius, XYZ normal, XYZ xAxis, double start, double sweep)
    {
        Center = center; Radius = radius; Normal = normal;
        _xAxis = xAxis; _yAxis = normal.CrossProduct(xAxis); _start = start; _sweep = sweep;
    }

    /// <summary>The arc from <paramref name="end0"/> to <paramref name="end1"/> through <paramref name="pointOnArc"/>.</summary>
    public static Arc Create(XYZ end0, XYZ end1, XYZ pointOnArc)
    {
        var a = end0; var b = end1; var c = pointOnArc;
        var ab = b - a; var ac = c - a;
        var n = ab.CrossProduct(ac);
        double n2 = n.DotProduct(n);
        if (n2 < 1e-12)
            throw new Autodesk.Revit.Exceptions.ArgumentException("The points are collinear.");
        var center = a + (n.CrossProduct(ab) * ac.DotProduct(ac) + ac.CrossProduct(n) * ab.DotProduct(ab)) / (2 * n2);
        // Counter-clockwise about this normal, the arc meets the middle point before the end.
        var normal = n.Negate().Normalize();
        double radius = center.DistanceTo(a);
        var x = (a - center).Normalize();
        var probe = new Arc(center, radius, normal, x, 0, 2 * Math.PI);
        return new Arc(center, radius, normal, x, 0, probe.AngleOf(b));
    }

    /// <summary>Arc of a circle, counter-clockwise from <paramref name="startAngle"/> to <paramref name="endAngle"/> (radians).</summary>
    public static Arc Create(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis)
    {
        if (endAngle <= startAngle) throw new Autodesk.Revit.Exceptions.ArgumentException("The end angle must be greater than the start angle.");
        // Only the x axis is normalized, and the y axis is rebuilt from the normal, so a yAxis
        // that is not unit length or not perpendicular to xAxis is accepted here, whereas Revit
        // requires both axes to be unit length and perpendicular and throws otherwise.
        var normal = xAxis.CrossProduct(yAxis).Normalize();
        return new Arc(center, radius, normal, xAxis.Normalize(), startAngle, endAngle - startAngle);
    }

    /// <summary>Angle of a point about the centre, from the x axis, in 0..2π.</summary>
    private double AngleOf(XYZ p)
    {
        var v = p - Center;
        double ang = Math.Atan2(v.DotProduct(_yAxis), v.DotProduct(_xAxis));
        return ang < 0 ? ang + 2 * Math.PI : ang;
    }

    private XYZ At(double angle) => Center + (_xAxis * Math.Cos(angle) + _yAxis * Math.Sin(angle)) * Radius;
    public override double Length => Radius * _sweep;
    /// <summary>
    /// As in Line, any index other than 0 gives the end point here instead of throwing as Revit
    /// does.
    /// </summary>
    public override XYZ GetEndPoint(int index) => At(index == 0 ? _start : _start + _sweep);
    /// <summary>Raw parameter is the angle in radians from the x axis.</summary>
    public override XYZ Evaluate(double t, bool normalized) => At(normalized ? _start + t * _sweep : t);
    public override double ComputeNormalizedParameter(double raw) => (raw - _start) / _sweep;
    public override IntersectionResult Project(XYZ p)
    {
        double ang = AngleOf(p) - _start;
        if (ang < 0) ang += 2 * Math.PI;
        if (ang > _sweep)
            ang = (ang - _sweep) < (2 * Math.PI - ang) ? _sweep : 0;
        var q = At(_start + ang);
        return new IntersectionResult { XYZPoint = q, Parameter = _start + ang, Distance = q.DistanceTo(p) };
    }
    public override Transform ComputeDerivatives(double t, bool normalized)
    {
        double ang = normalized ? _start + t * _sweep : t;
        double k = normalized ? _sweep : 1;
        var tangent = (_yAxis * Math.Cos(ang) - _xAxis * Math.Sin(ang)) * Radius * k;
        return new Transform { Origin = At(ang), BasisX = tangent, BasisY = (Center - At(ang)) * k * k, BasisZ = XYZ.Zero };
    }
}

public abstract class Face : GeometryObject
{
    public Reference Reference => Ref;
    public abstract double Area { get; }
    public abstract IntersectionResult Project(XYZ point);
    public abstract XYZ Evaluate(UV uv);
    public abstract BoundingBoxUV GetBoundingBox();
    /// <summary>Unit normal at a point of the face.</summary>
    internal abstract XYZ NormalAt(XYZ point);
}

/// <summary>A rectangle: origin, two unit directions (U horizontal, V vertical or in-plane) and extents.</summary>
public class PlanarFace : Face
{
    public XYZ Origin { get; }
    public XYZ FaceNormal { get; }
    public XYZ XVector { get; }
    public XYZ YVector { get; }
    private readonly double _width, _height;

    public PlanarFace(XYZ origin, XYZ xVector, XYZ yVector, double width, double height)
    {
        Origin = origin; XVector = xVector.Normalize(); YVector = yVector.Normalize();
        FaceNormal = XVector.CrossProduct(YVector).Normalize();
        _width = width; _height = height;
    }

    public override double Area => _width * _height;
    public override XYZ Evaluate(UV uv) => Origin + XVector * uv.U + YVector * uv.V;
    public override BoundingBoxUV GetBoundingBox() => new() { Min = new UV(0, 0), Max = new UV(_width, _height) };
    internal override XYZ NormalAt(XYZ point) => FaceNormal;
    public override IntersectionResult Project(XYZ p)
    {
        var d = p - Origin;
        double u = d.DotProduct(XVector), v = d.DotProduct(YVector);
        if (u < -1e-9 || u > _width + 1e-9 || v < -1e-9 || v > _height + 1e-9) return null;
        var q = Evaluate(new UV(u, v));
        return new IntersectionResult { XYZPoint = q, UVPoint = new UV(u, v), Distance = q.DistanceTo(p), Parameter = 0 };
    }
}

/// <summary>The vertical face of an arc wall: the arc swept up by a height.</summary>
public class CylindricalFace : Face
{
    internal Arc Arc { get; }
    internal double Height { get; }
    internal bool Outward { get; }

    internal CylindricalFace(Arc arc, double height, bool outward) { Arc = arc; Height = height; Outward = outward; }

    public override double Area => Arc.Length * Height;
    public override XYZ Evaluate(UV uv) => Arc.Evaluate(uv.U / Arc.Length, true) + XYZ.BasisZ * uv.V;
    public override BoundingBoxUV GetBoundingBox() => new() { Min = new UV(0, 0), Max = new UV(Arc.Length, Height) };
    internal override XYZ NormalAt(XYZ p)
    {
        var v = new XYZ(p.X - Arc.Center.X, p.Y - Arc.Center.Y, 0).Normalize();
        return Outward ? v : v.Negate();
    }
    public override IntersectionResult Project(XYZ p)
    {
        var flat = new XYZ(p.X, p.Y, Arc.Center.Z);
        // The angle and the height are clamped onto the face, so a result comes back for any
        // point, whereas Revit's Face.Project returns null when the point does not project inside
        // the face, as PlanarFace.Project does in this stub.
        var r = Arc.Project(flat);
        double z = Math.Max(0, Math.Min(Height, p.Z - Arc.Center.Z));
        var q = r.XYZPoint + XYZ.BasisZ * z;
        double u = Arc.ComputeNormalizedParameter(r.Parameter) * Arc.Length;
        return new IntersectionResult { XYZPoint = q, UVPoint = new UV(u, z), Distance = q.DistanceTo(p), Parameter = r.Parameter };
    }
}

public class Edge : GeometryObject
{
    private readonly Curve _curve;
    internal Reference[] EndRefs { get; set; }
    public Edge(Curve curve) { _curve = curve; }
    public Reference Reference => Ref;
    public Curve AsCurve() => _curve;
    public Reference GetEndPointReference(int index) => EndRefs?[index];
}

public class Solid : GeometryObject
{
    public FaceArray Faces { get; } = new();
    public EdgeArray Edges { get; } = new();
}

public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
{
    internal List<GeometryObject> Items { get; } = new();
    public IEnumerator<GeometryObject> GetEnumerator() => Items.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public class GeometryInstance : GeometryObject
{
    internal GeometryElement Inner { get; set; } = new();
    public GeometryElement GetInstanceGeometry() => Inner;
}

/// <summary>Base of the host's list types: enumerable, sized, appendable.</summary>
public class ApiList<T> : APIObject, System.Collections.IEnumerable
{
    internal List<T> Items { get; } = new();
    public int Size => Items.Count;
    public bool IsEmpty => Items.Count == 0;
    public void Append(T item) => Items.Add(item);
    public T get_Item(int index) => Items[index];
    public System.Collections.IEnumerator GetEnumerator() => Items.GetEnumerator();
}

public class FaceArray : ApiList<Face> { }
public class EdgeArray : ApiList<Edge> { }
public class ReferenceArray : ApiList<Reference> { }
public class ElementArray : ApiList<Element> { }
public class DimensionSegmentArray : ApiList<DimensionSegment> { }
