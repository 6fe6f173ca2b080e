// Stand-in for Revit's families, instances, connectors and cable trays: see README.
// Family files (.rfa, .rft) are text in the stand-in's own format, one item a line:
//   category;<BuiltInCategory name or number>
//   parameter;<name>;<value>          a value in double quotes is text, else a number (feet for lengths)
//   connector;<x,y,z>;<BasisZ>;<BasisY>   in family coordinates
//   import;<file>                     a DWG imported into the family
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB.Electrical;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Imitates Revit's families, family instances, connectors and cable trays, reading and writing
    /// families as plain text lines through FamilyFile. A FamilyInstance copies its family file's
    /// parameters and connectors when it is built, and each connector works out its world frame
    /// from its owner's placement or, on a tray, from the tray's two ends. ConnectTo joins both
    /// connectors to each other, and DisconnectAll undoes the join on both sides. Every change goes
    /// through Document.Modify, so it needs an open transaction.
    /// </summary>
    internal class FamilyFile
    {
        internal int category = (int)BuiltInCategory.INVALID;
        internal List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
        internal List<XYZ[]> connectors = new List<XYZ[]>();
        internal List<string> imports = new List<string>();
        static readonly CultureInfo inv = CultureInfo.InvariantCulture;

        /// <summary>The file's name without folder and extension; Windows folders are split off too.</summary>
        internal static string NameOf(string path)
        {
            string n = path.Split('\\', '/').Last();
            int dot = n.LastIndexOf('.');
            return dot > 0 ? n.Substring(0, dot) : n;
        }

        /// <summary>Whether the file opens: File.Exists takes a Windows path as one name even where MONO_IOMAP
        /// maps it for opening.</summary>
        internal static bool Exists(string path)
        {
            try { File.OpenRead(path).Dispose(); return true; }
            catch (IOException) { return false; }
        }

        internal static object ParseValue(string v)
        {
            if (v.Length >= 2 && v.StartsWith("\"") && v.EndsWith("\"")) return v.Substring(1, v.Length - 2);
            return double.TryParse(v, NumberStyles.Float, inv, out double d) ? (object)d : v;
        }

        static XYZ Vec(string s) { var c = s.Split(',').Select(x => double.Parse(x, inv)).ToArray(); return new XYZ(c[0], c[1], c[2]); }
        static string Vec(XYZ v) => string.Join(",", new[] { v.X, v.Y, v.Z }.Select(d => d.ToString("R", inv)));

        internal static FamilyFile Read(string path)
        {
            var f = new FamilyFile();
            foreach (var line in File.ReadAllLines(path).Where(l => l.Trim() != ""))
            {
                var p = line.Split(';');
                switch (p[0])
                {
                    case "category": f.category = (int)Enum.Parse(typeof(BuiltInCategory), p[1]); break;
                    case "parameter": f.parameters.Add(new KeyValuePair<string, object>(p[1], ParseValue(p[2]))); break;
                    case "connector": f.connectors.Add(new[] { Vec(p[1]), Vec(p[2]), Vec(p[3]) }); break;
                    case "import": f.imports.Add(p[1]); break;
                    default: throw new InvalidDataException(path + ": unknown line " + line);
                }
            }
            return f;
        }

        internal void Write(string path)
        {
            var lines = new List<string> { "category;" + (Enum.IsDefined(typeof(BuiltInCategory), category) ? ((BuiltInCategory)category).ToString() : category.ToString()) };
            foreach (var kv in parameters)
                lines.Add("parameter;" + kv.Key + ";" + (kv.Value is double d ? d.ToString("R", inv) : "\"" + kv.Value + "\""));
            lines.AddRange(connectors.Select(c => "connector;" + Vec(c[0]) + ";" + Vec(c[1]) + ";" + Vec(c[2])));
            lines.AddRange(imports.Select(i => "import;" + i));
            File.WriteAllLines(path, lines);
        }
    }

    public class Family : Element
    {
        internal FamilyFile file;
        internal readonly List<ElementId> symbols = new List<ElementId>();
        public ISet<ElementId> GetFamilySymbolIds() => new SortedSet<ElementId>(symbols);
    }

    public class FamilySymbol : ElementType
    {
        public Family Family { get; internal set; }
        public bool IsActive { get; private set; }
        public void Activate() { if (!IsActive) { Document.Modify(); IsActive = true; } }
        internal override bool DependsOn(Element e) => e == Family;
    }

    public class FamilyInstance : Element
    {
        internal Transform placement;
        internal readonly List<Connector> connectors = new List<Connector>();
        readonly LocationPoint location;
        public FamilySymbol Symbol { get; }
        public MEPModel MEPModel { get; }
        public override string Name { get => Symbol.Name; set => throw new Autodesk.Revit.Exceptions.InvalidOperationException("An instance takes its type's name."); }
        public override Location Location => location;
        public override ElementId GetTypeId() => Symbol.Id;
        public XYZ FacingOrientation => placement.BasisY;
        public XYZ HandOrientation => placement.BasisX;

        internal FamilyInstance(FamilySymbol symbol, Transform t)
        {
            Symbol = symbol; placement = t; Category = symbol.Category;
            location = new LocationPoint { owner = this };
            // Families of building elements (furniture here) have no MEP model.
            MEPModel = symbol.Family.file.category == (int)BuiltInCategory.OST_Furniture ? null : new MEPModel(this);
            foreach (var kv in symbol.Family.file.parameters) AddParameter(kv.Key, kv.Value is double ? StorageType.Double : StorageType.String, kv.Value);
            foreach (var c in symbol.Family.file.connectors) connectors.Add(new Connector(this, connectors.Count, c[0], c[1], c[2]));
        }

        internal override void ApplyTransform(Transform t) => placement = t.Multiply(placement);
        internal override IEnumerable<Connector> AllConnectors() => connectors;
        internal override bool DependsOn(Element e) => e == Symbol;
    }

    public class MEPModel
    {
        public ConnectorManager ConnectorManager { get; }
        internal MEPModel(Element owner) { ConnectorManager = new ConnectorManager(owner); }
    }

    public class ConnectorManager
    {
        readonly Element owner;
        internal ConnectorManager(Element o) { owner = o; }
        public ConnectorSet Connectors => new ConnectorSet(owner.AllConnectors());
    }

    public class ConnectorSet : IEnumerable
    {
        readonly List<Connector> items;
        internal ConnectorSet(IEnumerable<Connector> c) { items = c.ToList(); }
        public ConnectorSet() : this(new Connector[0]) { }
        public int Size => items.Count;
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public enum ConnectorType { Invalid = 0, End = 1, Curve = 2, Physical = 19, Logical = 64 }

    /// <summary>A connector: a frame whose BasisZ points out of its owner, joined to other connectors.</summary>
    public class Connector
    {
        readonly List<Connector> refs = new List<Connector>();
        internal readonly XYZ localOrigin, localZ, localY;
        public int Id { get; }
        public Element Owner { get; }
        /// <summary>
        /// In this stub every connector reports End, unlike Revit, where a connector can also be
        /// Curve, Physical or Logical.
        /// </summary>
        public ConnectorType ConnectorType => ConnectorType.End;
        internal Connector(Element owner, int id, XYZ origin, XYZ z, XYZ y)
        {
            Owner = owner; Id = id; localOrigin = origin; localZ = z.Normalize(); localY = y.Normalize();
        }

        public Transform CoordinateSystem
        {
            get
            {
                if (Owner is CableTray tray) return tray.ConnectorFrame(Id);
                var p = ((FamilyInstance)Owner).placement;
                XYZ z = p.OfVector(localZ), y = p.OfVector(localY);
                return new Transform { Origin = p.OfPoint(localOrigin), BasisZ = z, BasisY = y, BasisX = y.CrossProduct(z) };
            }
        }

        /// <summary>Setting it moves a tray's end, or the whole instance.</summary>
        public XYZ Origin
        {
            get => CoordinateSystem.Origin;
            set
            {
                Owner.Document.Modify();
                if (Owner is CableTray tray) tray.MoveEnd(Id, value);
                else Owner.ApplyTransform(Transform.CreateTranslation(value.Subtract(Origin)));
            }
        }

        public bool IsConnected => refs.Count > 0;
        public ConnectorSet AllRefs => new ConnectorSet(refs);

        public void ConnectTo(Connector other)
        {
            Owner.Document.Modify();
            if (!refs.Contains(other)) refs.Add(other);
            if (!other.refs.Contains(this)) other.refs.Add(this);
        }

        internal void DisconnectAll()
        {
            foreach (var r in refs) r.refs.Remove(this);
            refs.Clear();
        }
    }

    /// <summary>A family document's parameters, read from its template and written by SaveAs.</summary>
    public class FamilyManager
    {
        readonly Document doc;
        internal int category;
        internal List<XYZ[]> connectors;
        internal readonly List<FamilyParameter> Parameters = new List<FamilyParameter>();
        internal FamilyManager(Document d, FamilyFile f)
        {
            doc = d; category = f.category; connectors = f.connectors;
            foreach (var kv in f.parameters) Parameters.Add(new FamilyParameter { Definition = new InternalDefinition { Name = kv.Key }, value = kv.Value });
        }
        public FamilyParameter get_Parameter(string name) => Parameters.FirstOrDefault(p => p.Definition.Name == name);
        /// <summary>A formula in double quotes gives that text, a number gives the number.</summary>
        public void SetFormula(FamilyParameter familyParameter, string formula)
        {
            // Unlike Revit, which evaluates a formula as an expression over other parameters, this
            // stub only parses the text. A formula such as "Width * 2" is neither a quoted string
            // nor a number, so it is stored unchanged as text.
            doc.Modify();
            if (familyParameter == null) throw new ArgumentNullException(nameof(familyParameter));
            familyParameter.value = FamilyFile.ParseValue(formula);
        }
    }

    public class FamilyParameter
    {
        internal object value;
        public Definition Definition { get; internal set; }
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType { NonStructural, Beam, Brace, Column, Footing, UnknownFraming }
}

namespace Autodesk.Revit.DB.Electrical
{
    public enum CableTrayShape { Undefined = -1, Rectangular = 0, Channel = 1 }

    public class CableTrayType : ElementType
    {
        /// <summary>The built-in parameter that holds the type's vertical elbow.</summary>
        internal static readonly BuiltInParameter VerticalElbowParameter = (BuiltInParameter)(-1114387);
        FamilySymbol elbow, transition, union, cross, tee;
        public bool IsWithFitting { get; internal set; }
        public CableTrayShape ShapeType { get; internal set; }
        public FamilySymbol Elbow { get => elbow; set { Document.Modify(); elbow = value; } }
        public FamilySymbol Transition { get => transition; set { Document.Modify(); transition = value; } }
        public FamilySymbol Union { get => union; set { Document.Modify(); union = value; } }
        public FamilySymbol Cross { get => cross; set { Document.Modify(); cross = value; } }
        public FamilySymbol Tee { get => tee; set { Document.Modify(); tee = value; } }

        /// <summary>A type as a new project holds it (the host makes one with fittings).</summary>
        public CableTrayType(string typeName, bool withFitting, CableTrayShape shape)
        {
            name = typeName; IsWithFitting = withFitting; ShapeType = shape;
            AddBuiltIn(VerticalElbowParameter, StorageType.ElementId, ElementId.InvalidElementId);
            AddBuiltIn((BuiltInParameter)(-1114388), StorageType.ElementId, ElementId.InvalidElementId);
            AddBuiltIn((BuiltInParameter)(-1114113), StorageType.String, "");
            AddBuiltIn((BuiltInParameter)(-1114131), StorageType.String, "");
        }

        public override ElementType Duplicate(string newName)
        {
            if (Document.elements.Values.OfType<CableTrayType>().Any(t => t.Name == newName))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The name " + newName + " is already in use.");
            var t = new CableTrayType(newName, IsWithFitting, ShapeType) { elbow = elbow, transition = transition, union = union, cross = cross, tee = tee };
            foreach (var kv in builtIn) t.builtIn[kv.Key].value = kv.Value.value;
            return Document.AddElement(t);
        }
    }

    /// <summary>A straight tray between two points. Its connectors sit at the ends with BasisZ pointing out
    /// along the tray and BasisY along the tray's up direction (the height), turned with the tray.</summary>
    public class CableTray : Element
    {
        internal XYZ start, end, up;
        readonly ElementId typeId, levelId;
        readonly Connector[] ends;
        readonly LocationCurve location;
        public ConnectorManager ConnectorManager { get; }
        public override string Name { get => Document.GetElement(typeId).Name; set => throw new Autodesk.Revit.Exceptions.InvalidOperationException("A tray takes its type's name."); }
        public override Location Location => location;
        public override ElementId LevelId => levelId;
        public override ElementId GetTypeId() => typeId;

        CableTray(ElementId type, XYZ s, XYZ e, ElementId level)
        {
            typeId = type; levelId = level; start = s; end = e;
            XYZ d = e.Subtract(s).Normalize();
            // Level trays stand upright; a vertical tray faces the project's Y axis.
            XYZ refUp = Math.Abs(d.Z) > 1 - 1e-9 ? XYZ.BasisY : XYZ.BasisZ;
            up = refUp.Subtract(d.Multiply(refUp.DotProduct(d))).Normalize();
            Category = new Category((int)BuiltInCategory.OST_CableTray);
            ends = new[] { new Connector(this, 0, s, d, up), new Connector(this, 1, e, d, up) };
            location = new LocationCurve { owner = this };
            ConnectorManager = new ConnectorManager(this);
            AddBuiltIn(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM, StorageType.Double, 100 / 304.8);
            AddBuiltIn(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM, StorageType.Double, 200 / 304.8);
        }

        public static CableTray Create(Document document, ElementId cableTrayType, XYZ startPoint, XYZ endPoint, ElementId levelId)
        {
            if (!(document.GetElement(cableTrayType) is CableTrayType))
                throw new Autodesk.Revit.Exceptions.ArgumentException("cableTrayType is not a cable tray type.");
            if (startPoint.IsAlmostEqualTo(endPoint, 1e-6))
                throw new Autodesk.Revit.Exceptions.ArgumentsInconsistentException("The start and end points coincide.");
            return document.AddElement(new CableTray(cableTrayType, startPoint, endPoint, levelId));
        }

        internal Transform ConnectorFrame(int id)
        {
            XYZ d = end.Subtract(start).Normalize();
            XYZ z = id == 0 ? d.Negate() : d;
            return new Transform { Origin = id == 0 ? start : end, BasisZ = z, BasisY = up, BasisX = up.CrossProduct(z) };
        }

        internal void MoveEnd(int id, XYZ p)
        {
            if (id == 0) start = p; else end = p;
        }

        internal override void ApplyTransform(Transform t)
        {
            start = t.OfPoint(start); end = t.OfPoint(end); up = t.OfVector(up);
        }
        internal override IEnumerable<Connector> AllConnectors() => ends;
        internal override bool DependsOn(Element e) => e.Id == typeId;
    }
}
