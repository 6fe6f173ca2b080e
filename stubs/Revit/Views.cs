// Stand-in for Revit's views, view filters, project and global parameters and the shared-parameter file: see README.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum ViewType { Undefined, FloorPlan, ThreeD, DraftingView }
    public enum ViewFamily { Invalid, FloorPlan, ThreeDimensional, Drafting }

    public class Color
    {
        public byte Red { get; } public byte Green { get; } public byte Blue { get; }
        public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }
        public override string ToString() => $"RGB {Red}-{Green}-{Blue}";
    }

    /// <summary>
    /// The stub holds only a projection line colour, unlike Revit's OverrideGraphicSettings, which
    /// also carries line weights, patterns, fills, transparency and halftone, so Copy here carries
    /// that colour alone.
    /// </summary>
    public class OverrideGraphicSettings
    {
        public Color ProjectionLineColor { get; private set; }
        public OverrideGraphicSettings() { }
        internal OverrideGraphicSettings Copy() => new OverrideGraphicSettings { ProjectionLineColor = ProjectionLineColor };
        public OverrideGraphicSettings SetProjectionLineColor(Color c) { ProjectionLineColor = c; return this; }
    }

    public class ViewOrientation3D
    {
        public XYZ EyePosition { get; } public XYZ UpDirection { get; } public XYZ ForwardDirection { get; }
        public ViewOrientation3D(XYZ eyePosition, XYZ upDirection, XYZ forwardDirection)
        {
            EyePosition = eyePosition; UpDirection = upDirection; ForwardDirection = forwardDirection;
        }
    }

    public class View : Element
    {
        readonly Dictionary<int, OverrideGraphicSettings> filterOverrides = new Dictionary<int, OverrideGraphicSettings>();
        readonly Dictionary<int, bool> filterVisibility = new Dictionary<int, bool>();
        readonly Dictionary<int, OverrideGraphicSettings> elementOverrides = new Dictionary<int, OverrideGraphicSettings>();
        public virtual ViewType ViewType => ViewType.Undefined;

        public void AddFilter(ElementId filterId)
        {
            Document.Modify();
            if (!(Document.GetElement(filterId) is ParameterFilterElement)) throw new Autodesk.Revit.Exceptions.ArgumentException("filterId is not a filter.");
            if (!filterVisibility.ContainsKey(filterId.IntegerValue)) { filterVisibility[filterId.IntegerValue] = true; filterOverrides[filterId.IntegerValue] = new OverrideGraphicSettings(); }
        }
        public ICollection<ElementId> GetFilters() => filterVisibility.Keys.Select(k => new ElementId(k)).ToList();
        public OverrideGraphicSettings GetFilterOverrides(ElementId filterId) => Filter(filterOverrides, filterId).Copy();
        public void SetFilterOverrides(ElementId filterId, OverrideGraphicSettings s) { Document.Modify(); Filter(filterOverrides, filterId); filterOverrides[filterId.IntegerValue] = s.Copy(); }
        public bool GetFilterVisibility(ElementId filterId) => Filter(filterVisibility, filterId);
        public void SetFilterVisibility(ElementId filterId, bool visible) { Document.Modify(); Filter(filterVisibility, filterId); filterVisibility[filterId.IntegerValue] = visible; }
        public OverrideGraphicSettings GetElementOverrides(ElementId id) => elementOverrides.TryGetValue(id.IntegerValue, out var o) ? o.Copy() : new OverrideGraphicSettings();
        public void SetElementOverrides(ElementId id, OverrideGraphicSettings s) { Document.Modify(); elementOverrides[id.IntegerValue] = s.Copy(); }

        static T Filter<T>(Dictionary<int, T> d, ElementId id) =>
            d.TryGetValue(id.IntegerValue, out var v) ? v : throw new Autodesk.Revit.Exceptions.ArgumentException("The filter is not applied to the view.");
    }

    public class ViewPlan : View { public override ViewType ViewType => ViewType.FloorPlan; }

    public class View3D : View
    {
        public override ViewType ViewType => ViewType.ThreeD;
        public ViewOrientation3D Orientation { get; private set; }
        public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
        {
            if (!(document.GetElement(viewFamilyTypeId) is ViewFamilyType t) || t.ViewFamily != ViewFamily.ThreeDimensional)
                throw new Autodesk.Revit.Exceptions.ArgumentException("viewFamilyTypeId is not a 3D view family type.");
            var names = new HashSet<string>(document.elements.Values.OfType<View>().Select(v => v.Name));
            int n = 1;
            while (names.Contains("{3D " + n + "}")) n++;
            return document.AddElement(new View3D { name = "{3D " + n + "}" });
        }
        public void SetOrientation(ViewOrientation3D o) { Document.Modify(); Orientation = o; }
    }

    public class ViewFamilyType : ElementType
    {
        public ViewFamily ViewFamily { get; }
        public ViewFamilyType(string typeName, ViewFamily family) { name = typeName; ViewFamily = family; }
    }

    public class ModelCurve : Element { }

    public class FilterElement : Element { }

    public class ParameterFilterElement : FilterElement
    {
        ElementFilter filter;
        List<ElementId> categories;
        public static ParameterFilterElement Create(Document document, string name, ICollection<ElementId> categories)
        {
            if (document.elements.Values.OfType<FilterElement>().Any(f => f.Name == name))
                throw new Autodesk.Revit.Exceptions.ArgumentException("A filter named " + name + " already exists.");
            return document.AddElement(new ParameterFilterElement { name = name, categories = categories.ToList() });
        }
        public ICollection<ElementId> GetCategories() => categories.ToList();
        public ElementFilter GetElementFilter() => filter;
        public bool SetElementFilter(ElementFilter f) { Document.Modify(); filter = f; return true; }
    }

    /// <summary>A project parameter; its binding decides which categories have it.</summary>
    public class ParameterElement : Element { }

    // ------------------------------------------------------------------ global parameters

    public abstract class ParameterValue { }
    public class IntegerParameterValue : ParameterValue { public int Value { get; set; } public IntegerParameterValue(int v) { Value = v; } }
    public class DoubleParameterValue : ParameterValue { public double Value { get; set; } public DoubleParameterValue(double v) { Value = v; } }
    public class StringParameterValue : ParameterValue { public string Value { get; set; } public StringParameterValue(string v) { Value = v; } }

    public class GlobalParameter : Element
    {
        ParameterValue value;
        public ParameterType ParameterType { get; private set; }
        public static GlobalParameter Create(Document document, string name, ParameterType type)
        {
            if (!GlobalParametersManager.IsUniqueName(document, name)) throw new Autodesk.Revit.Exceptions.ArgumentException("A global parameter named " + name + " already exists.");
            return document.AddElement(new GlobalParameter { name = name, ParameterType = type });
        }
        /// <summary>A copy: changing it changes nothing until it is passed to SetValue.</summary>
        public ParameterValue GetValue()
        {
            switch (value)
            {
                case IntegerParameterValue i: return new IntegerParameterValue(i.Value);
                case DoubleParameterValue d: return new DoubleParameterValue(d.Value);
                case StringParameterValue s: return new StringParameterValue(s.Value);
                default: return null;
            }
        }
        /// <summary>
        /// This stub stores any value without checking it against ParameterType, unlike Revit,
        /// which refuses a value whose kind does not match the global parameter's type.
        /// </summary>
        public void SetValue(ParameterValue v)
        {
            Document.Modify();
            value = v;
            value = GetValue();
        }
    }

    public static class GlobalParametersManager
    {
        public static bool AreGlobalParametersAllowed(Document document) => !document.IsFamilyDocument;
        public static ElementId FindByName(Document document, string name) =>
            document.elements.Values.OfType<GlobalParameter>().FirstOrDefault(g => g.Name == name)?.Id ?? ElementId.InvalidElementId;
        public static bool IsUniqueName(Document document, string name) => FindByName(document, name).IntegerValue == -1;
    }

    // ------------------------------------------------------------------ shared parameter file and bindings

    public class ExternalDefinitionCreationOptions
    {
        public string Name { get; }
        public ParameterType Type { get; }
        public bool Visible { get; set; } = true;
        public ExternalDefinitionCreationOptions(string name, ParameterType type) { Name = name; Type = type; }
    }

    public class ExternalDefinition : Definition
    {
        public Guid GUID { get; internal set; }
        public bool Visible { get; internal set; }
    }

    /// <summary>The shared-parameter file, a text file: a GROUP line per group, a PARAM line per definition.</summary>
    public class DefinitionFile
    {
        internal readonly string path;
        internal DefinitionFile(string p) { path = p; }
        public DefinitionGroups Groups => new DefinitionGroups(this);
    }

    public class DefinitionGroups
    {
        readonly DefinitionFile file;
        internal DefinitionGroups(DefinitionFile f) { file = f; }
        public DefinitionGroup Create(string name)
        {
            if (File.ReadAllLines(file.path).Contains("GROUP\t" + name)) throw new Autodesk.Revit.Exceptions.ArgumentException("The group " + name + " already exists.");
            File.AppendAllLines(file.path, new[] { "GROUP\t" + name });
            return new DefinitionGroup(file, name);
        }
    }

    public class DefinitionGroup
    {
        public Definitions Definitions { get; }
        internal DefinitionGroup(DefinitionFile f, string name) { Definitions = new Definitions(f, name); }
    }

    public class Definitions
    {
        readonly DefinitionFile file;
        readonly string group;
        internal Definitions(DefinitionFile f, string g) { file = f; group = g; }
        /// <summary>
        /// The stub appends one tab-separated PARAM line that names its group by name, unlike
        /// Revit's shared-parameter file, which numbers each group on its GROUP line and refers to
        /// it by that number.
        /// </summary>
        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            var d = new ExternalDefinition { Name = options.Name, ParameterType = options.Type, GUID = Guid.NewGuid(), Visible = options.Visible };
            File.AppendAllLines(file.path, new[] { string.Join("\t", "PARAM", d.GUID, d.Name, d.ParameterType, group, d.Visible ? 1 : 0) });
            return d;
        }
    }

    public abstract class Binding { }
    public abstract class ElementBinding : Binding
    {
        public CategorySet Categories { get; set; }
        protected ElementBinding(CategorySet c) { Categories = c; }
    }
    public class InstanceBinding : ElementBinding { public InstanceBinding(CategorySet c) : base(c) { } }
    public class TypeBinding : ElementBinding { public TypeBinding(CategorySet c) : base(c) { } }

    /// <summary>The document's project parameters: each definition bound to categories.</summary>
    public class BindingMap
    {
        readonly Document doc;
        readonly List<KeyValuePair<Definition, ElementBinding>> map = new List<KeyValuePair<Definition, ElementBinding>>();
        internal BindingMap(Document d) { doc = d; }
        public bool Contains(Definition d) => map.Any(kv => kv.Key.Name == d.Name);
        public bool Insert(Definition definition, Binding binding, BuiltInParameterGroup group)
        {
            doc.Modify();
            if (Contains(definition) || !(binding is ElementBinding eb)) return false;
            map.Add(new KeyValuePair<Definition, ElementBinding>(definition, eb));
            doc.AddElement(new ParameterElement { name = definition.Name });
            return true;
        }
        internal bool IsBoundTo(string name, Category c) =>
            map.Any(kv => kv.Key.Name == name && kv.Value is InstanceBinding && kv.Value.Categories.Contains(c));
        internal IEnumerable<string> NamesBoundTo(Category c) =>
            map.Where(kv => kv.Value is InstanceBinding && kv.Value.Categories.Contains(c)).Select(kv => kv.Key.Name).ToList();
    }
}

namespace Autodesk.Revit.DB.Events { /// <summary>Stand-in placeholder: the code only names this namespace.</summary>
    internal class DocumentEventArgs { } }
namespace Autodesk.Revit.DB.Architecture { internal class Room { } }
namespace Autodesk.Revit.DB.ExtensibleStorage { internal class Schema { } }
namespace Autodesk.Revit.DB.Mechanical { internal class Duct { } }
namespace Autodesk.Revit.DB.Plumbing { internal class Pipe { } }
