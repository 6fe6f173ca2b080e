// Stand-in for Revit's Document, Application and their creation helpers: see README.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
    public class Document
    {
        internal readonly SortedDictionary<int, Element> elements = new SortedDictionary<int, Element>();
        internal readonly List<FailureMessageAccessor> warnings = new List<FailureMessageAccessor>();
        internal Transaction open;
        int nextId = 1;
        public string Title { get; internal set; }
        public bool IsFamilyDocument { get; internal set; }
        public Autodesk.Revit.ApplicationServices.Application Application { get; internal set; }
        public Settings Settings { get; } = new Settings();
        public BindingMap ParameterBindings { get; }
        public Autodesk.Revit.Creation.Document Create { get; }
        public FamilyManager FamilyManager { get; internal set; }
        internal readonly List<string> imports = new List<string>();

        public Document(Autodesk.Revit.ApplicationServices.Application app, string title)
        {
            Application = app; Title = title;
            ParameterBindings = new BindingMap(this);
            Create = new Autodesk.Revit.Creation.Document(this);
        }

        /// <summary>Every change goes through here: Revit refuses one outside a started transaction.</summary>
        internal void Modify()
        {
            if (open == null) throw new Autodesk.Revit.Exceptions.ModificationOutsideTransactionException();
        }

        /// <summary>Adds an element to the model (a change, so inside a transaction).</summary>
        public T AddElement<T>(T e) where T : Element
        {
            Modify();
            e.Id = new ElementId(nextId++);
            e.Document = this;
            elements[e.Id.IntegerValue] = e;
            return e;
        }

        internal void Warn(string text) => warnings.Add(new FailureMessageAccessor { text = text });

        public Element GetElement(ElementId id) => id != null && elements.TryGetValue(id.IntegerValue, out var e) ? e : null;
        /// <summary>A picked face with no element of the model behind it gives a bare element that holds it.</summary>
        public Element GetElement(Reference r) => r.face != null && GetElement(r.ElementId) == null ? new Element() : GetElement(r.ElementId);

        /// <summary>Deletes the element and what depends on it (a family's types, a type's instances),
        /// freeing the connectors that were joined to it.</summary>
        public ICollection<ElementId> Delete(ElementId id)
        {
            Modify();
            var e = GetElement(id);
            if (e == null) throw new Autodesk.Revit.Exceptions.ArgumentException("The element does not exist in the document.");
            var gone = new List<ElementId>();
            Remove(e, gone);
            return gone;
        }

        void Remove(Element e, List<ElementId> gone)
        {
            if (!elements.Remove(e.Id.IntegerValue)) return;
            gone.Add(e.Id);
            foreach (var c in e.AllConnectors()) c.DisconnectAll();
            foreach (var d in elements.Values.Where(x => x.DependsOn(e)).ToList()) Remove(d, gone);
        }

        /// <summary>Reads a family file of the stand-in's format. Gives false and a null family when a family
        /// of that name is already loaded or the file isn't there.</summary>
        public bool LoadFamily(string filename, out Family family)
        {
            Modify();
            family = null;
            string name = FamilyFile.NameOf(filename);
            if (!FamilyFile.Exists(filename) || elements.Values.OfType<Family>().Any(f => f.Name == name)) return false;
            var file = FamilyFile.Read(filename);
            family = AddElement(new Family { name = name, file = file });
            var symbol = AddElement(new FamilySymbol { name = name, Family = family, Category = new Category(file.category) });
            family.symbols.Add(symbol.Id);
            return true;
        }

        public bool SaveAs(string filepath)
        {
            if (!IsFamilyDocument) throw new System.NotImplementedException("SaveAs of a project");
            var f = new FamilyFile { category = FamilyManager.category, connectors = FamilyManager.connectors, imports = imports.ToList() };
            foreach (var p in FamilyManager.Parameters) f.parameters.Add(new KeyValuePair<string, object>(p.Definition.Name, p.value));
            f.Write(filepath);
            return true;
        }

        public bool Close() { Application?.documents.Remove(this); return true; }

        /// <summary>Records the import of a DWG file into the view (the drawing itself isn't read).</summary>
        public bool Import(string file, DWGImportOptions options, View pDBView, out ElementId elementId)
        {
            Modify();
            if (!FamilyFile.Exists(file)) throw new Autodesk.Revit.Exceptions.ArgumentException("The file " + file + " does not exist.");
            imports.Add(file);
            elementId = AddElement(new ImportInstance { name = FamilyFile.NameOf(file) }).Id;
            return true;
        }
    }

    public class ImportInstance : Element { }

    public enum ImportUnit { Default, Inch, Foot, Centimeter, Millimeter, Meter }

    public class DWGImportOptions
    {
        public ImportUnit Unit { get; set; } = ImportUnit.Default;
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    public class Document
    {
        readonly Autodesk.Revit.DB.Document doc;
        internal Document(Autodesk.Revit.DB.Document d) { doc = d; }

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, StructuralType structuralType) =>
            Place(symbol, Transform.CreateTranslation(location));

        /// <summary>Face-based placement: the family's Z axis along the face normal, its X along referenceDirection.</summary>
        public FamilyInstance NewFamilyInstance(Reference reference, XYZ location, XYZ referenceDirection, FamilySymbol symbol)
        {
            XYZ z = reference.face.FaceNormal.Normalize();
            XYZ x = referenceDirection.Subtract(z.Multiply(referenceDirection.DotProduct(z))).Normalize();
            return Place(symbol, new Transform { Origin = location, BasisX = x, BasisY = z.CrossProduct(x), BasisZ = z });
        }

        FamilyInstance Place(FamilySymbol symbol, Transform placement)
        {
            if (!symbol.IsActive) throw new Autodesk.Revit.Exceptions.ArgumentException("The symbol is not active.");
            var fi = new FamilyInstance(symbol, placement);
            doc.AddElement(fi);
            // Two instances of one type at one point: Revit warns of identical instances.
            if (doc.elements.Values.OfType<FamilyInstance>().Any(o => o != fi && o.Symbol == symbol && o.placement.Origin.IsAlmostEqualTo(placement.Origin, 1e-6)))
                doc.Warn("There are identical instances in the same place.");
            return fi;
        }

        /// <summary>An instance of the tray type's elbow between two tray ends, joined to both. A turn out of
        /// the horizontal plane takes the type's vertical elbow.</summary>
        public FamilyInstance NewElbowFitting(Connector connector1, Connector connector2)
        {
            var tray = connector1.Owner as CableTray ?? connector2.Owner as CableTray;
            var type = doc.GetElement(tray.GetTypeId()) as CableTrayType;
            XYZ d1 = connector1.CoordinateSystem.BasisZ, d2 = connector2.CoordinateSystem.BasisZ;
            bool vertical = Math.Abs(d1.Z) > 1e-6 || Math.Abs(d2.Z) > 1e-6;
            var verticalElbow = type.get_Parameter(CableTrayType.VerticalElbowParameter)?.AsElementId();
            var symbol = vertical && verticalElbow != null && verticalElbow.IntegerValue > 0 ? doc.GetElement(verticalElbow) as FamilySymbol : type.Elbow;
            if (symbol == null) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The cable tray type has no elbow fitting.");
            // The elbow stands where the two tray centre lines meet.
            XYZ o1 = connector1.Origin, o2 = connector2.Origin;
            XYZ n = d1.CrossProduct(d2);
            double t = n.IsZeroLength() ? 0 : o2.Subtract(o1).CrossProduct(d2).DotProduct(n) / n.DotProduct(n);
            var fi = Place(symbol, Transform.CreateTranslation(o1.Add(d1.Multiply(t))));
            fi.connectors.Clear();
            var inv = fi.placement.Inverse;
            foreach (var c in new[] { connector1, connector2 })
            {
                var ct = c.CoordinateSystem;
                var fc = new Connector(fi, fi.connectors.Count, inv.OfPoint(ct.Origin), inv.OfVector(ct.BasisZ.Negate()), inv.OfVector(ct.BasisY));
                fi.connectors.Add(fc);
                c.DisconnectAll();
                fc.ConnectTo(c);
            }
            return fi;
        }
    }

    public class Application
    {
        public CategorySet NewCategorySet() => new CategorySet();
        public InstanceBinding NewInstanceBinding(CategorySet categories) => new InstanceBinding(categories);
        public TypeBinding NewTypeBinding(CategorySet categories) => new TypeBinding(categories);
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    using Autodesk.Revit.DB;

    public class Application
    {
        internal readonly List<Document> documents = new List<Document>();
        public Autodesk.Revit.Creation.Application Create { get; } = new Autodesk.Revit.Creation.Application();
        public string SharedParametersFilename { get; set; } = "";
        /// <summary>The project the host has open; UIApplication's ActiveUIDocument shows it.</summary>
        public Document ActiveDocument { get; set; }

        /// <summary>A new project, holding what one holds: Level 1 with its floor plan, a 3D view type and a
        /// rectangular cable tray type with fittings.</summary>
        public Document NewProjectDocument(string title)
        {
            var d = new Document(this, title);
            var t = new Transaction(d, "new project");
            t.Start();
            d.AddElement(new Level { name = "Level 1", Elevation = 0 });
            d.AddElement(new ViewPlan { name = "Level 1" });
            d.AddElement(new ViewFamilyType("Floor Plan", ViewFamily.FloorPlan));
            d.AddElement(new ViewFamilyType("3D View", ViewFamily.ThreeDimensional));
            d.AddElement(new Autodesk.Revit.DB.Electrical.CableTrayType("Cable Tray with Fittings", true, Autodesk.Revit.DB.Electrical.CableTrayShape.Rectangular));
            t.Commit();
            documents.Add(d);
            return d;
        }

        /// <summary>A family document from a template of the stand-in's family format, with a floor plan.</summary>
        public Document NewFamilyDocument(string templateFileName)
        {
            if (!FamilyFile.Exists(templateFileName)) throw new Autodesk.Revit.Exceptions.ArgumentException("The template " + templateFileName + " does not exist.");
            var file = FamilyFile.Read(templateFileName);
            var d = new Document(this, FamilyFile.NameOf(templateFileName)) { IsFamilyDocument = true };
            d.FamilyManager = new FamilyManager(d, file);
            var t = new Transaction(d, "new family");
            t.Start();
            d.AddElement(new ViewPlan { name = "Ref. Level" });
            t.Commit();
            documents.Add(d);
            return d;
        }

        public DefinitionFile OpenSharedParameterFile() =>
            string.IsNullOrEmpty(SharedParametersFilename) || !FamilyFile.Exists(SharedParametersFilename) ? null : new DefinitionFile(SharedParametersFilename);
    }
}
