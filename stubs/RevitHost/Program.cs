// Stand-in for Revit as the host program: not Revit. It reads a model from JSON into the
// stand-in API, creates the command by its type name from AutoDimension.dll as Revit does from
// the manifest, calls Execute, and prints each dialog, the result and what the command changed.
//
//   dotnet run --project stubs/RevitHost -- MODEL.json COMMAND [--pick ID ...] [--answer N ...]
//
// MODEL "none" runs with no document open. A pick is an element's key in the model file or its
// numeric id. An answer is a TaskDialogResult name or number (CommandLink1, Yes, 1001 ...).
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitStandIn;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: RevitHost MODEL.json COMMAND [--pick ID ...] [--answer N ...]");
    return 2;
}

var model = args[0] == "none" ? null : ModelFile.Load(args[0]);
var app = new UIApplication(new Application());
if (model != null) app.ActiveUIDocument = new UIDocument(model.Document);

string mode = null;
foreach (var a in args.Skip(2))
{
    if (a.StartsWith("--")) { mode = a; continue; }
    if (mode == "--pick")
        app.ActiveUIDocument.Selection.Picks.Enqueue(model.Keys.TryGetValue(a, out var e) ? e.Id : new ElementId(long.Parse(a)));
    else if (mode == "--answer")
        TaskDialog.Answers.Enqueue(Enum.Parse<TaskDialogResult>(a));
}

var assembly = typeof(AutoDimension.Core.Strings).Assembly;
var name = args[1];
var type = assembly.GetType(name) ?? assembly.GetType("AutoDimension.App." + name);
if (type == null || Activator.CreateInstance(type) is not IExternalCommand command)
{
    Console.Error.WriteLine($"no command {name} in {assembly.GetName().Name}");
    return 2;
}

var before = model?.Document.AllElements().ToDictionary(e => e.Id) ?? new();
string message = "";
Result result;
try { result = command.Execute(new ExternalCommandData { Application = app }, ref message, new ElementSet()); }
catch (Exception ex)
{
    // Revit reports a command that throws, and the command fails.
    var inner = ex.GetBaseException();
    message = $"the command threw {inner.GetType().Name}: {inner.Message.Split('\n')[0]}";
    result = Result.Failed;
}
Console.WriteLine($"Result: {result}" + (string.IsNullOrEmpty(message) ? "" : $" ({message})"));
foreach (var p in app.Posted) Console.WriteLine($"Posted command: {p}");
if (model == null) return 0;

var after = model.Document.AllElements().ToDictionary(e => e.Id);
foreach (var e in after.Values.Where(e => !before.ContainsKey(e.Id)))
    Console.WriteLine("Created " + Describe(e));
foreach (var e in before.Values.Where(e => !after.ContainsKey(e.Id)))
    Console.WriteLine($"Deleted {e.GetType().Name} {e.Id}");
return 0;

string Describe(Element e)
{
    string Key(ElementId id) => model.Keys.FirstOrDefault(k => k.Value.Id == id).Key ?? id.ToString();
    if (e is not Dimension d) return $"{e.GetType().Name} {e.Id}";
    string Mm(double? v) => v == null ? "-" : (d.DimensionShape == DimensionShape.Angular
        ? $"{v.Value * 180 / Math.PI:0.##}°" : $"{v.Value * 304.8:0.#} mm");
    var refs = string.Join(", ", d.References.Cast<Reference>().Select(r => Key(r.ElementId)));
    var values = d.NumberOfSegments > 0
        ? string.Join(" + ", d.Segments.Cast<DimensionSegment>().Select(s => Mm(s.Value)))
        : Mm(d.Value);
    return $"{d.GetType().Name} {d.Id} [{refs}]: {values}";
}
