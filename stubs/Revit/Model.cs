// Stand-in for Revit's document model (elements, parameters, transactions, collectors): see README.
// An in-memory project: elements with ids, parameters and locations, changed only inside a transaction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory { INVALID = -1, OST_Walls = -2000011, OST_Furniture = -2000080, OST_CableTrayFitting = -2008126, OST_CableTray = -2008130 }
    public enum BuiltInParameter { INVALID = -1, RBS_CABLETRAY_HEIGHT_PARAM = -1140120, RBS_CABLETRAY_WIDTH_PARAM = -1140121 }
    public enum BuiltInParameterGroup { INVALID = -1, PG_DATA = -5000100 }
    public enum ParameterType { Invalid, Text, Integer, Number, Length, YesNo }
    public enum StorageType { None, Integer, Double, String, ElementId }
    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Error }

    public class ElementId : IComparable<ElementId>
    {
        public int IntegerValue { get; }
        public ElementId(int id) { IntegerValue = id; }
        public ElementId(BuiltInCategory category) { IntegerValue = (int)category; }
        public ElementId(BuiltInParameter parameter) { IntegerValue = (int)parameter; }
        public static ElementId InvalidElementId => new ElementId(-1);
        public override bool Equals(object o) => o is ElementId e && e.IntegerValue == IntegerValue;
        public override int GetHashCode() => IntegerValue;
        public int CompareTo(ElementId o) => IntegerValue.CompareTo(o.IntegerValue);
        public static bool operator ==(ElementId a, ElementId b) => ReferenceEquals(a, b) || (!(a is null) && a.Equals(b));
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
        public override string ToString() => IntegerValue.ToString();
    }

    public class Category
    {
        public ElementId Id { get; }
        public string Name { get; }
        /// <summary>
        /// Revit gives the category's display name, such as Walls, while this stub gives the enum
        /// name, such as OST_Walls, or the bare number for an id the enum does not define.
        /// </summary>
        internal Category(int id) { Id = new ElementId(id); Name = Enum.IsDefined(typeof(BuiltInCategory), id) ? ((BuiltInCategory)id).ToString() : id.ToString(); }
    }

    public class Categories
    {
        public Category get_Item(BuiltInCategory category) => new Category((int)category);
    }

    public class Settings { public Categories Categories { get; } = new Categories(); }

    public class CategorySet : IEnumerable
    {
        internal readonly List<Category> items = new List<Category>();
        public bool Insert(Category c) { if (Contains(c)) return false; items.Add(c); return true; }
        public bool Contains(Category c) => items.Any(x => x.Id == c.Id);
        public int Size => items.Count;
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class Definition
    {
        public string Name { get; internal set; }
        public ParameterType ParameterType { get; internal set; }
    }

    public class InternalDefinition : Definition { }

    public class Parameter
    {
        internal Element owner;
        internal object value;
        public Definition Definition { get; internal set; }
        public StorageType StorageType { get; internal set; }
        internal Parameter(Element e, string name, StorageType st, object v = null)
        {
            owner = e; Definition = new InternalDefinition { Name = name }; StorageType = st; value = v;
        }
        public string AsString() => value as string;
        public double AsDouble() => value is double d ? d : 0.0;
        public ElementId AsElementId() => value as ElementId ?? ElementId.InvalidElementId;
        /// <summary>
        /// Revit formats the value with its display units, while this stub gives the raw value's
        /// ToString in the current culture, with no units.
        /// </summary>
        public string AsValueString() => value?.ToString();
        /// <summary>
        /// Revit refuses to set a read-only parameter or a value that does not match the storage
        /// type, while this stub stores any value and always returns true.
        /// </summary>
        bool Store(object v) { owner?.Document?.Modify(); value = v; return true; }
        public bool Set(string v) => Store(v);
        public bool Set(double v) => Store(v);
        public bool Set(ElementId v) => Store(v);
        public override string ToString() => Definition.Name + "=" + (value is double d ? d.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture) : value);
    }

    public class ParameterSet : IEnumerable
    {
        readonly List<Parameter> items;
        internal ParameterSet(IEnumerable<Parameter> p) { items = p.ToList(); }
        public int Size => items.Count;
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public abstract class Location
    {
        internal Element owner;
        /// <summary>Turns the element about the axis line, as ElementTransformUtils.RotateElement does.</summary>
        public bool Rotate(Line axis, double angle)
        {
            ElementTransformUtils.RotateElement(owner.Document, owner.Id, axis, angle);
            return true;
        }
        public bool Move(XYZ translation)
        {
            ElementTransformUtils.MoveElement(owner.Document, owner.Id, translation);
            return true;
        }
    }

    public class LocationPoint : Location
    {
        public XYZ Point => ((FamilyInstance)owner).placement.Origin;
    }

    public class LocationCurve : Location
    {
        /// <summary>
        /// Revit gives the curve of any curve-driven element, walls included, but this stub casts
        /// the owner to CableTray, so any other owner throws InvalidCastException.
        /// </summary>
        public Curve Curve => Line.CreateBound(((Electrical.CableTray)owner).start, ((Electrical.CableTray)owner).end);
    }

    public class Element
    {
        internal readonly List<Parameter> parameters = new List<Parameter>();
        internal readonly Dictionary<BuiltInParameter, Parameter> builtIn = new Dictionary<BuiltInParameter, Parameter>();
        internal string name = "";
        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public Document Document { get; internal set; }
        public virtual string Name { get => name; set { Document?.Modify(); name = value; } }
        public Category Category { get; internal set; }
        public virtual Location Location => null;
        public virtual ElementId LevelId => ElementId.InvalidElementId;
        public virtual ElementId GetTypeId() => ElementId.InvalidElementId;

        internal Parameter AddParameter(string n, StorageType st, object v = null)
        {
            var p = new Parameter(this, n, st, v);
            parameters.Add(p);
            return p;
        }
        internal Parameter AddBuiltIn(BuiltInParameter bip, StorageType st, object v = null)
        {
            var p = new Parameter(this, bip.ToString(), st, v);
            builtIn[bip] = p;
            return p;
        }

        /// <summary>The element's own parameter of that name, or a project parameter bound to its category.</summary>
        public Parameter LookupParameter(string n)
        {
            var p = parameters.FirstOrDefault(x => x.Definition.Name == n);
            // This stub makes a bound project parameter on its first lookup, always with String
            // storage whatever its definition's type is. In Revit it already exists on the
            // element, with the storage its type gives.
            if (p == null && Category != null && Document != null && Document.ParameterBindings.IsBoundTo(n, Category))
                p = AddParameter(n, StorageType.String);
            return p;
        }
        public Parameter get_Parameter(BuiltInParameter bip) => builtIn.TryGetValue(bip, out var p) ? p : null;
        public ParameterSet Parameters
        {
            get
            {
                if (Category != null && Document != null)
                    foreach (var n in Document.ParameterBindings.NamesBoundTo(Category)) LookupParameter(n);
                return new ParameterSet(parameters.Concat(builtIn.Values));
            }
        }
        /// <summary>Moves or turns the element; each kind of element knows its own geometry.</summary>
        internal virtual void ApplyTransform(Transform t) { }
        internal virtual IEnumerable<Connector> AllConnectors() => Enumerable.Empty<Connector>();
        internal virtual bool DependsOn(Element e) => false;
        public GeometryObject GetGeometryObjectFromReference(Reference r) => r.face;
    }

    public class ElementType : Element
    {
        public virtual ElementType Duplicate(string name) => throw new System.NotImplementedException("Duplicate of " + GetType().Name);
    }

    public class Level : Element
    {
        public double Elevation { get; internal set; }
    }

    public class Wall : Element { }

    public class ElementSet : IEnumerable
    {
        readonly List<Element> items = new List<Element>();
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class Reference
    {
        public ElementId ElementId { get; }
        public XYZ GlobalPoint { get; }
        internal PlanarFace face;
        public Reference(Element e) { ElementId = e.Id; }
        internal Reference(ElementId id, XYZ point) { ElementId = id; GlobalPoint = point; }
    }

    public static class ElementTransformUtils
    {
        public static void RotateElement(Document doc, ElementId id, Line axis, double angle)
        {
            doc.Modify();
            doc.GetElement(id).ApplyTransform(Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin));
        }
        public static void MoveElement(Document doc, ElementId id, XYZ translation)
        {
            doc.Modify();
            doc.GetElement(id).ApplyTransform(Transform.CreateTranslation(translation));
        }
    }

    // ------------------------------------------------------------------ transactions

    public enum FailureSeverity { None, Warning, Error }
    public enum FailureProcessingResult { Continue, ProceedWithCommit, ProceedWithRollBack }

    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public class FailureMessageAccessor
    {
        internal string text;
        /// <summary>
        /// Revit reports each message's real severity, errors included, while this stub calls every
        /// message a warning.
        /// </summary>
        public FailureSeverity GetSeverity() => FailureSeverity.Warning;
    }

    public class FailuresAccessor
    {
        internal readonly List<FailureMessageAccessor> messages;
        internal FailuresAccessor(List<FailureMessageAccessor> m) { messages = m; }
        public IList<FailureMessageAccessor> GetFailureMessages() => messages.ToList();
        public void DeleteWarning(FailureMessageAccessor f) => messages.Remove(f);
    }

    public class FailureHandlingOptions
    {
        internal IFailuresPreprocessor preprocessor;
        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor p) { preprocessor = p; return this; }
        /// <summary>RollBack always clears the transaction's warnings.</summary>
        public FailureHandlingOptions SetClearAfterRollback(bool b) => this;
    }

    public class Transaction : IDisposable
    {
        readonly Document doc;
        string name;
        FailureHandlingOptions options = new FailureHandlingOptions();
        HashSet<int> before;
        Dictionary<int, Element> removed;
        public Transaction(Document document) { doc = document; }
        public Transaction(Document document, string name) : this(document) { this.name = name; }
        public TransactionStatus Start(string transactionName) { name = transactionName; return Start(); }
        public TransactionStatus Start()
        {
            if (doc.open != null) throw new Autodesk.Revit.Exceptions.InvalidOperationException("Another transaction is already open in the document.");
            if (string.IsNullOrEmpty(name)) throw new Autodesk.Revit.Exceptions.InvalidOperationException("A transaction needs a name to start.");
            doc.open = this;
            doc.warnings.Clear();
            before = new HashSet<int>(doc.elements.Keys);
            removed = new Dictionary<int, Element>(doc.elements);
            return TransactionStatus.Started;
        }
        public TransactionStatus Commit()
        {
            Check();
            // Warnings go to the preprocessor; those it leaves are reported, as Revit's warning dialog would.
            var acc = new FailuresAccessor(doc.warnings);
            // Revit rolls the transaction back when the preprocessor returns ProceedWithRollBack,
            // but this stub ignores the returned value and always commits.
            options.preprocessor?.PreprocessFailures(acc);
            foreach (var w in acc.messages) Console.WriteLine("Warning: " + w.text);
            doc.warnings.Clear();
            doc.open = null;
            return TransactionStatus.Committed;
        }
        public TransactionStatus RollBack()
        {
            // Revit undoes every change made in the transaction. This stub only removes added
            // elements and restores deleted ones, so edits to the parameters, names or locations
            // of existing elements remain after a rollback.
            Check();
            // Elements made in the transaction go, elements deleted in it come back.
            foreach (var id in doc.elements.Keys.Where(k => !before.Contains(k)).ToList()) doc.elements.Remove(id);
            foreach (var kv in removed) doc.elements[kv.Key] = kv.Value;
            doc.warnings.Clear();
            doc.open = null;
            return TransactionStatus.RolledBack;
        }
        public FailureHandlingOptions GetFailureHandlingOptions() => options;
        public void SetFailureHandlingOptions(FailureHandlingOptions o) { options = o; }
        void Check() { if (doc.open != this) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started."); }
        public void Dispose() { if (doc.open == this) RollBack(); }
    }

    // ------------------------------------------------------------------ collectors and filters

    public abstract class ElementFilter
    {
        public abstract bool PassesFilter(Element e);
    }

    public class ElementClassFilter : ElementFilter
    {
        readonly Type type;
        public ElementClassFilter(Type t) { type = t; }
        public override bool PassesFilter(Element e) => type.IsInstanceOfType(e);
    }

    public class ElementCategoryFilter : ElementFilter
    {
        readonly int category;
        public ElementCategoryFilter(BuiltInCategory c) { category = (int)c; }
        public override bool PassesFilter(Element e) => e.Category != null && e.Category.Id.IntegerValue == category;
    }

    public class LogicalAndFilter : ElementFilter
    {
        readonly List<ElementFilter> filters;
        public LogicalAndFilter(IList<ElementFilter> f) { filters = f.ToList(); }
        public override bool PassesFilter(Element e) => filters.All(f => f.PassesFilter(e));
    }

    public abstract class FilterRule
    {
        internal abstract bool Evaluate(Element e);
    }

    public class FilterStringRule : FilterRule
    {
        internal ElementId parameter;
        internal string value;
        internal bool caseSensitive;
        internal override bool Evaluate(Element e)
        {
            // Revit also accepts built-in parameter ids here, but this stub resolves the id only
            // to a ParameterElement in the document, so a built-in parameter id never matches.
            var pe = e.Document?.GetElement(parameter) as ParameterElement;
            string s = pe == null ? null : e.LookupParameter(pe.Name)?.AsString();
            return s != null && s.StartsWith(value, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
        }
    }

    public static class ParameterFilterRuleFactory
    {
        public static FilterRule CreateBeginsWithRule(ElementId parameter, string value, bool caseSensitive) =>
            new FilterStringRule { parameter = parameter, value = value, caseSensitive = caseSensitive };
    }

    public class ElementParameterFilter : ElementFilter
    {
        readonly FilterRule rule;
        public ElementParameterFilter(FilterRule r) { rule = r; }
        public override bool PassesFilter(Element e) => rule.Evaluate(e);
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        readonly Document doc;
        readonly List<ElementFilter> filters = new List<ElementFilter>();
        public FilteredElementCollector(Document document) { doc = document; }
        public FilteredElementCollector OfClass(Type t) => WherePasses(new ElementClassFilter(t));
        public FilteredElementCollector OfCategory(BuiltInCategory c) => WherePasses(new ElementCategoryFilter(c));
        public FilteredElementCollector WhereElementIsNotElementType() => WherePasses(new NotTypeFilter());
        public FilteredElementCollector WherePasses(ElementFilter f) { filters.Add(f); return this; }
        public IList<Element> ToElements() => this.ToList();
        public ElementId FirstElementId() => this.FirstOrDefault()?.Id ?? ElementId.InvalidElementId;
        /// <summary>Live, as Revit's: a change to the document while it is walked stops the walk with an exception.</summary>
        public IEnumerator<Element> GetEnumerator() =>
            doc.elements.Values.Where(e => filters.All(f => f.PassesFilter(e))).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        class NotTypeFilter : ElementFilter { public override bool PassesFilter(Element e) => !(e is ElementType); }
    }
}
