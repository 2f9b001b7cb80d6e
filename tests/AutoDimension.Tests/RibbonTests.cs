using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Xml.Linq;
using AutoDimension.App;
using Autodesk.Revit.UI;
using Xunit;

namespace AutoDimension.Tests;

/// <summary>
/// The manifest Revit loads: the application class (whose WPF colours and icons keep it from
/// loading without WPF, so it is found in the assembly's metadata) and the commands it starts.
/// </summary>
public class RibbonTests
{
    [Fact]
    public void ManifestNamesTheApplicationAndCommandsThatExistInTheAssembly()
    {
        var addins = XDocument.Load(Path.Combine(Path.GetDirectoryName(typeof(AutoDimensionCommand).Assembly.Location)!, "AutoDimension.addin"))
            .Root!.Elements("AddIn").ToList();
        var application = addins.Single(a => (string)a.Attribute("Type") == "Application").Element("FullClassName")!.Value;

        using var pe = new PEReader(File.OpenRead(typeof(AutoDimensionCommand).Assembly.Location));
        var md = pe.GetMetadataReader();
        var types = md.TypeDefinitions.Select(h => md.GetTypeDefinition(h))
            .Select(t => md.GetString(t.Namespace) + "." + md.GetString(t.Name)).ToHashSet();
        Assert.Contains(application, types);

        foreach (var command in addins.Where(a => (string)a.Attribute("Type") == "Command").Select(a => a.Element("FullClassName")!.Value))
            Assert.True(typeof(IExternalCommand).IsAssignableFrom(typeof(AutoDimensionCommand).Assembly.GetType(command, true)));
    }
}
