// Stand-in for the Revit API (host program): not Revit. The host opens a model; this stand-in
// reads one from a JSON file (see stubs/RevitHost/sample.json for the format).
using System.Text.Json;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace RevitStandIn;

/// <summary>A model read from JSON, with each element's key in the file mapped to its id.</summary>
public class ModelFile
{
    public Document Document { get; } = new();
    public Dictionary<string, Element> Keys { get; } = new();

    private double _scale = 1; // file units to feet

    public Element this[string key] => Keys[key];

    public static ModelFile Load(string path) => Parse(File.ReadAllText(path));

    public static ModelFile Parse(string json)
    {
        var m = new ModelFile();
        using var j = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
        m.Read(j.RootElement);
        return m;
    }

    private double L(JsonElement e) => e.GetDouble() * _scale;
    private double L(JsonElement o, string name, double fallbackFeet) => o.TryGetProperty(name, out var v) ? L(v) : fallbackFeet;
    private XYZ P(JsonElement a) => new(L(a[0]), L(a[1]), a.GetArrayLength() > 2 ? L(a[2]) : 0);
    private static string S(JsonElement o, string name, string fallback = "") => o.TryGetProperty(name, out var v) ? v.GetString() : fallback;
    private static IEnumerable<JsonElement> All(JsonElement root, string name) =>
        root.TryGetProperty(name, out var a) ? a.EnumerateArray() : Enumerable.Empty<JsonElement>();

    private T Add<T>(JsonElement o, T e) where T : Element
    {
        Document.Add(e);
        if (o.TryGetProperty("id", out var k)) Keys[k.GetString()] = e;
        return e;
    }

    private void Read(JsonElement root)
    {
        if (root.TryGetProperty("units", out var u) && u.GetString() == "mm") _scale = 1 / 304.8;
        Document.Title = S(root, "title", "Model");
        foreach (var o in All(root, "levels"))
            Add(o, new Level { Name = S(o, "name"), Elevation = L(o, "elevation", 0) });
        foreach (var o in All(root, "wallTypes"))
        {
            // Revit elements have no public constructors and are made through the API's Create
            // methods inside a transaction; here they are built directly and added to the
            // document.
            var t = Add(o, new WallType
            {
                Name = S(o, "name"), Width = L(o, "width", 0.5),
                Function = Enum.Parse<WallFunction>(S(o, "function", "Exterior")),
                Kind = Enum.Parse<WallKind>(S(o, "kind", "Basic")),
            });
            if (o.TryGetProperty("layers", out var layers))
            {
                var cs = new CompoundStructure();
                foreach (var l in layers.EnumerateArray())
                    cs.Layers.Add(new CompoundStructureLayer { Width = L(l, "width", 0), Function = Enum.Parse<MaterialFunctionAssignment>(S(l, "function", "Structure")) });
                cs.FirstCore = o.TryGetProperty("firstCore", out var fc) ? fc.GetInt32() : 0;
                cs.LastCore = o.TryGetProperty("lastCore", out var lc) ? lc.GetInt32() : cs.Layers.Count - 1;
                t.Structure = cs;
            }
        }
        foreach (var o in All(root, "dimensionTypes"))
            Add(o, new DimensionType { Name = S(o, "name"), StyleType = Enum.Parse<DimensionStyleType>(S(o, "style", "Linear")) });
        foreach (var o in All(root, "views")) ReadView(o);
        foreach (var o in All(root, "walls")) ReadWall(o);
        foreach (var o in All(root, "openings")) ReadInstance(o, o.TryGetProperty("category", out var c) && c.GetString() == "Windows" ? BuiltInCategory.OST_Windows : BuiltInCategory.OST_Doors);
        foreach (var o in All(root, "columns")) ReadInstance(o, BuiltInCategory.OST_Columns);
        foreach (var o in All(root, "grids"))
            Add(o, new Grid { Name = S(o, "name"), DatumCurve = Line.CreateBound(P(o.GetProperty("start")), P(o.GetProperty("end"))) });
        foreach (var o in All(root, "rooms"))
        {
            var room = Add(o, new Room { Name = S(o, "name"), Number = S(o, "number") });
            var pts = o.GetProperty("boundary").EnumerateArray().ToList();
            var loop = new List<BoundarySegment>();
            for (int i = 0; i < pts.Count; i++)
            {
                var a = pts[i]; var b = pts[(i + 1) % pts.Count];
                var wall = a.GetArrayLength() > 2 ? Keys[a[2].GetString()].Id : ElementId.InvalidElementId;
                loop.Add(new BoundarySegment(wall, Line.CreateBound(new XYZ(L(a[0]), L(a[1]), 0), new XYZ(L(b[0]), L(b[1]), 0))));
            }
            room.Loops.Add(loop);
            if (o.TryGetProperty("level", out var lv)) room.Location = new LocationPoint { Point = loop[0].GetCurve().GetEndPoint(0) };
        }
        foreach (var o in All(root, "dimensions")) ReadDimension(o);
        foreach (var o in All(root, "detailLines"))
            Add(o, new DetailLine(Line.CreateBound(P(o.GetProperty("start")), P(o.GetProperty("end")))) { OwnerViewId = ViewOf(o).Id });
        foreach (var o in All(root, "warnings"))
            Document.Warnings.Add(new FailureMessage
            {
                Text = S(o, "text"),
                Failing = o.TryGetProperty("elements", out var ids) ? ids.EnumerateArray().Select(k => Keys[k.GetString()].Id).ToList() : new List<ElementId>(),
            });
    }

    private View ViewOf(JsonElement o) => o.TryGetProperty("view", out var v) ? (View)Keys[v.GetString()] : Document.ActiveView;

    private void ReadView(JsonElement o)
    {
        View view = S(o, "type", "plan") == "3d" ? new View3D() : new ViewPlan();
        view.Name = S(o, "name", "View");
        view.Scale = o.TryGetProperty("scale", out var sc) ? sc.GetInt32() : 100;
        if (o.TryGetProperty("level", out var lv))
        {
            var level = (Level)Keys[lv.GetString()];
            view.GenLevel = level;
            if (view is ViewPlan plan)
            {
                // Default range: cut 4 ft up, top 7.5 ft, bottom and depth at the level; the top
                // may name the level above.
                var r = plan.ViewRange.Planes;
                r[PlanViewPlane.CutPlane] = (level.Id, L(o, "cut", 4));
                r[PlanViewPlane.BottomClipPlane] = (level.Id, L(o, "bottom", 0));
                r[PlanViewPlane.ViewDepthPlane] = (level.Id, L(o, "depth", 0));
                r[PlanViewPlane.TopClipPlane] = o.TryGetProperty("topLevel", out var tl)
                    ? (Keys[tl.GetString()].Id, L(o, "top", 0)) : (level.Id, L(o, "top", 7.5));
            }
        }
        if (o.TryGetProperty("crop", out var crop))
        {
            view.CropBox = new BoundingBoxXYZ { Min = P(crop[0]), Max = P(crop[1]) };
            view.CropBoxActive = true;
            view.CropBoxVisible = true;
        }
        Add(o, view);
        if (Document.ActiveView == null || (o.TryGetProperty("active", out var a) && a.GetBoolean())) Document.ActiveView = view;
    }

    private void ReadWall(JsonElement o)
    {
        var type = (WallType)Keys[S(o, "type")];
        var level = o.TryGetProperty("level", out var lv) ? (Level)Keys[lv.GetString()] : Document.Elements.OfType<Level>().FirstOrDefault();
        double baseOffset = L(o, "baseOffset", 0), height = L(o, "height", 10);
        var start = P(o.GetProperty("start"));
        var end = P(o.GetProperty("end"));
        double z = (level?.Elevation ?? 0) + baseOffset;
        start = new XYZ(start.X, start.Y, z);
        end = new XYZ(end.X, end.Y, z);
        Curve curve = o.TryGetProperty("mid", out var mid)
            ? Arc.Create(start, end, new XYZ(P(mid).X, P(mid).Y, z))
            : Line.CreateBound(start, end);
        var wall = new Wall
        {
            WallType = type, Name = type.Name, Flipped = o.TryGetProperty("flipped", out var f) && f.GetBoolean(),
            BaseElevation = z, Height = height,
        };
        wall.Location = new LocationCurve(wall, curve);
        Add(o, wall);
        wall.SetParameter(BuiltInParameter.WALL_BASE_CONSTRAINT, StorageType.ElementId, level?.Id ?? ElementId.InvalidElementId);
        wall.SetParameter(BuiltInParameter.WALL_BASE_OFFSET, StorageType.Double, baseOffset);
        wall.SetParameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM, StorageType.Double, height);
        if (o.TryGetProperty("topLevel", out var tl))
        {
            var top = (Level)Keys[tl.GetString()];
            wall.SetParameter(BuiltInParameter.WALL_HEIGHT_TYPE, StorageType.ElementId, top.Id);
            wall.SetParameter(BuiltInParameter.WALL_TOP_OFFSET, StorageType.Double, L(o, "topOffset", 0));
            wall.Height = top.Elevation + L(o, "topOffset", 0) - z;
        }
        else wall.SetParameter(BuiltInParameter.WALL_HEIGHT_TYPE, StorageType.ElementId, ElementId.InvalidElementId);
        wall.SetParameter(BuiltInParameter.WALL_KEY_REF_PARAM, StorageType.Integer, 0);
        wall.SetParameter(BuiltInParameter.WALL_STRUCTURAL_SIGNIFICANT, StorageType.Integer, 0);
        wall.SetParameter(BuiltInParameter.ROOM_BOUNDING, StorageType.Integer, 1);
    }

    private void ReadInstance(JsonElement o, BuiltInCategory category)
    {
        var family = new Family { Name = S(o, "family", category.ToString().Replace("OST_", "")) };
        var symbol = new FamilySymbol { Name = S(o, "typeName", "Tipo"), Family = family };
        Document.Add(family);
        Document.Add(symbol);
        var at = P(o.GetProperty("at"));
        var fi = new FamilyInstance
        {
            Symbol = symbol, Name = symbol.Name, Category = Category.Of(category),
            Width = L(o, "width", 3), Depth = L(o, "depth", 0.5), Height = L(o, "height", 7),
        };
        if (o.TryGetProperty("host", out var h))
        {
            var host = (Wall)Keys[h.GetString()];
            fi.Host = host;
            // On a wall: the door's centre is on the wall's axis, facing the wall's exterior.
            var ir = host.Curve.Project(at);
            at = ir.XYZPoint;
            fi.FacingOrientation = host.Orientation;
            fi.Depth = host.Width;
            fi.BaseElevation = host.BaseElevation + L(o, "sill", 0);
        }
        else if (o.TryGetProperty("facing", out var fa)) fi.FacingOrientation = P(fa).Normalize();
        fi.Location = new LocationPoint { Point = at };
        symbol.SetParameter(BuiltInParameter.FAMILY_WIDTH_PARAM, StorageType.Double, fi.Width);
        symbol.SetParameter(BuiltInParameter.FAMILY_HEIGHT_PARAM, StorageType.Double, fi.Height);
        Add(o, fi);
    }

    private void ReadDimension(JsonElement o)
    {
        var view = ViewOf(o);
        var line = Line.CreateBound(P(o.GetProperty("line")[0]), P(o.GetProperty("line")[1]));
        var refs = new ReferenceArray();
        foreach (var r in o.GetProperty("refs").EnumerateArray())
        {
            var parts = r.GetString().Split(':');
            var e = Keys[parts[0]];
            refs.Append(parts.Length == 1 ? new Reference(e) : e.ReferenceAt(int.Parse(parts[1])));
        }
        var type = o.TryGetProperty("type", out var t) ? (DimensionType)Keys[t.GetString()] : null;
        var d = new Dimension { Curve = line, DimensionType = type, OwnerViewId = view.Id };
        foreach (Reference r in refs) d.References.Append(r);
        Add(o, d);
        if (o.TryGetProperty("mark", out var mark))
            d.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS).Set(mark.GetString());
    }
}
