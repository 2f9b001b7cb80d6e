// Stand-in for the Revit API (host program), written for this add-in's callers only: it is not
// Revit. The creation factories, the application and its exceptions.
namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    public class ItemFactoryBase : APIObject
    {
        protected readonly DB.Document Doc;
        internal ItemFactoryBase(DB.Document doc) { Doc = doc; }

        public Dimension NewDimension(View view, Line line, ReferenceArray references) => NewDimension(view, line, references, null);

        /// <summary>A linear dimension along the line through the references (two or more, all measurable).</summary>
        public Dimension NewDimension(View view, Line line, ReferenceArray references, DimensionType dimensionType)
        {
            if (references == null || references.Size < 2)
                throw new Autodesk.Revit.Exceptions.ArgumentException("A dimension needs at least two references.");
            var d = new Dimension { Curve = line, DimensionType = dimensionType, OwnerViewId = view.Id };
            foreach (Reference r in references) d.References.Append(r);
            d.Positions(); // refuses references that are not parallel, as the host does
            return Doc.AddInTransaction(d);
        }
    }

    public class Document : ItemFactoryBase
    {
        internal Document(DB.Document doc) : base(doc) { }
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : SpatialElement
    {
        public Room() { Category = Category.Of(BuiltInCategory.OST_Rooms); }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ApplicationException : System.ApplicationException
    {
        public ApplicationException(string message) : base(message) { }
    }
    public class ArgumentException : ApplicationException { public ArgumentException(string m) : base(m) { } }
    public class ArgumentsInconsistentException : ArgumentException { public ArgumentsInconsistentException(string m) : base(m) { } }
    public class InvalidOperationException : ApplicationException { public InvalidOperationException(string m) : base(m) { } }
    public class ModificationOutsideTransactionException : InvalidOperationException { public ModificationOutsideTransactionException(string m) : base(m) { } }
    public class OperationCanceledException : ApplicationException { public OperationCanceledException(string m) : base(m) { } }
}

namespace Autodesk.Revit.ApplicationServices
{
    public enum LanguageType
    {
        Unknown = -1, English_USA, German, Spanish, French, Italian, Dutch, Chinese_Simplified,
        Chinese_Traditional, Japanese, Korean, Russian, Czech, Polish, Hungarian, Brazilian_Portuguese,
        English_GB,
    }

    public class ControlledApplication
    {
        /// <summary>
        /// The language defaults to English_USA in this stub, whereas Revit reports the language it
        /// is running in.
        /// </summary>
        public LanguageType Language { get; set; } = LanguageType.English_USA;
        /// <summary>
        /// These version values are fixed defaults in this stub, whereas Revit reports those of the
        /// running program.
        /// </summary>
        public string VersionNumber { get; set; } = "2025";
        public string VersionName { get; set; } = "Autodesk Revit 2025";
        public string VersionBuild { get; set; } = "25.0.0.0";
    }

    public class Application : ControlledApplication { }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Automatic, Manual, ReadOnly }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }

    public enum RegenerationOption { Manual }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute
    {
        /// <summary>
        /// The option is ignored in this stub, unlike Revit's attribute, which keeps it in its
        /// Option property.
        /// </summary>
        public RegenerationAttribute(RegenerationOption option) { }
    }
}
