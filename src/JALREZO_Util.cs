using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using System.Diagnostics;
using Autodesk.Revit.DB.Electrical;

namespace LorroRel
{
  public class JALREZO_Util
  {
    public const double _eps = 1e-9;

    /// <summary>
    ///  check if the LorroRel application has already been executed
    ///  by checking if the ProjectParameters already exist
    ///  create the different name JALREZO filters 
    ///  CREATE CONTROL GLOBAL PARAMS
    /// </summary>
    /// <param name="app"></param>
    /// <param name="doc"></param>
    public static void JALREZO_Initialize(Autodesk.Revit.ApplicationServices.Application app, Autodesk.Revit.DB.Document doc)
    {
      // control the jalrezo global version
      // check first if it already exists

      ElementId id = GlobalParametersManager.FindByName(doc, "JALREZO_version");
      // FindByName returns InvalidElementId (-1) when no global has that name. The version global
      // is created last, so its presence marks a project that has already been fully prepared.
      if (id.IntegerValue == -1)
      {
        // doesn't exist, so create required parameters

        // create project parameters
        CreateProjectParameter(app, doc, "JALREZO_LABEL");

        // The label parameter must exist before CreateViewFilter runs, because the filter rule is
        // built from that parameter's id.
        CreateProjectParameter(app, doc, "JALREZO_SERIES");

        // create required filter
        CreateViewFilter(doc);
        
        // create basic 3D views
        CreateJALREZOViews(doc);

        // create the jalrezo_version and jalrezo_application globals
        CreateNewGlobalInteger(doc, "JALREZO_version", 2021);
        // The version and application globals are written after the parameters, filter and views.
        // Each helper here opens its own transaction, so the caller must not already hold one open
        // on doc.
        CreateNewGlobalString(doc, "JALREZO_application", "LorroRel");
      }
      else
      {
        // get the global parameter value
        GlobalParameter gp = doc.GetElement(id) as GlobalParameter;

        IntegerParameterValue ip = gp.GetValue() as IntegerParameterValue;

        // it already exists, so check if we are in the correct version for our installed application
        // update version number
        if (ip.Value == 2020)
        {
          // A 2020 project gets both label parameters, then its version is raised to 2021.
          // CreateProjectParameter skips a parameter that already exists. Any version other than
          // 2020 or 2021 throws below.
          CreateProjectParameter(app, doc, "JALREZO_LABEL");
          CreateProjectParameter(app, doc, "JALREZO_SERIES");
          using (Transaction t = new Transaction(doc, "update jalrezo_version"))
          {
            t.Start();
            // The IntegerParameterValue is a separate value object. Changing it does nothing to
            // the project until it is passed back through SetValue inside a started transaction.
            ip.Value = 2021;
            gp.SetValue(ip);
            t.Commit();
          }
          
        }
        else if (ip.Value == 2021)
        {
          // version number is ok
          
        }
        else
        {
          // doesn't have the correct version of Calberix PathPlus loaded
          throw new InvalidOperationException("Incorrect version of Calberix PathPlus. Contact the manufacturer for further info.");
        }
      }
    }

    /// <summary>
    /// The comparison is strict, so a value exactly equal to the tolerance is not zero:
    /// IsZero(1e-9) is false.
    /// </summary>
    public static bool IsZero(double a, double tolerance = _eps)
    {
      return tolerance > Math.Abs(a);
    }

    public static bool IsEqual(double a, double b, double tolerance = _eps)
    {
      // Because the absolute difference is used, the order of a and b does not matter.
      return IsZero(b - a, tolerance);
    }

    public static ElementId CreateNewGlobalDouble(Document document, string name, double value)
    {
      if (!GlobalParametersManager.AreGlobalParametersAllowed(document))
        throw new InvalidOperationException("Global parameters are not permitted in the given document");
      if (!GlobalParametersManager.IsUniqueName(document, name))
        throw new ArgumentException("Global parameter with such name already exists in the document", "name");

      ElementId newId = ElementId.InvalidElementId;

      using (Transaction trans = new Transaction(document, "Create Global Parameter"))
      {
        trans.Start();

        // As a Length parameter, the value is stored in internal length units (feet).
        GlobalParameter gp = GlobalParameter.Create(document, name, ParameterType.Length);
        // If Create returns null, the transaction still commits and InvalidElementId is returned.
        if (gp != null)
        {
          gp.SetValue(new DoubleParameterValue(value));
          newId = gp.Id;
        }
        trans.Commit();
      }
      return newId;
    }

    public static ElementId CreateNewGlobalInteger(Document document, string name, int value)
    {
      if (!GlobalParametersManager.AreGlobalParametersAllowed(document))
        throw new InvalidOperationException("Global parameters are not permitted in the given document");
      if (!GlobalParametersManager.IsUniqueName(document, name))
        throw new ArgumentException("Global parameter with such name already exists in the document", "name");

      ElementId newId = ElementId.InvalidElementId;

      using (Transaction trans = new Transaction(document, "Create Global Parameter"))
      {
        trans.Start();

        GlobalParameter gp = GlobalParameter.Create(document, name, ParameterType.Integer);
        if (gp != null)
        {
          gp.SetValue(new IntegerParameterValue(value));
          newId = gp.Id;
        }
        trans.Commit();
      }
      return newId;
    }

    public static ElementId CreateNewGlobalString(Document document, string name, string value)
    {
      if (!GlobalParametersManager.AreGlobalParametersAllowed(document))
        throw new InvalidOperationException("Global parameters are not permitted in the given document");
      if (!GlobalParametersManager.IsUniqueName(document, name))
        throw new ArgumentException("Global parameter with such name already exists in the document", "name");

      ElementId newId = ElementId.InvalidElementId;

      using (Transaction trans = new Transaction(document, "Create Global Parameter"))
      {
        trans.Start();

        GlobalParameter gp = GlobalParameter.Create(document, name, ParameterType.Text);
        if (gp != null)
        {
          gp.SetValue(new StringParameterValue(value));
          newId = gp.Id;
        }
        trans.Commit();
      }
      return newId;

    }
    // error ID,ID_ERROR,Error,,,
    public static void ShowError(string id, string subcode = "")
    {
      string titleCode = App.Globals.lang.GetMessage("ID_ERROR");
      // Message keys are "ID_ERR_" plus id. The title appends id and subcode directly, so id "12"
      // with subcode ".3" shows "12.3" after the localized title.
      string msgCode = App.Globals.lang.GetMessage("ID_ERR_" + id); // add ERR_ prefix
      TaskDialog.Show(titleCode + " " + id + subcode, msgCode);
    }
    // general message
    public static void ShowWarning(string id)
    {
      string titleCode = App.Globals.lang.GetMessage("ID_WARNING");
      // Warning keys are "ID_WARNING_" plus id.
      string msgCode = App.Globals.lang.GetMessage("ID_WARNING_" + id); // add WARNING_ prefix
      TaskDialog.Show(titleCode + " " + id, msgCode);
    }

    public static string GetMessage(string id)
    {
      return App.Globals.lang.GetMessage(id);
    }

    public static void CreateJALREZOViews(Document doc)
    {
      bool exists = false;

      // check if JALREZO_ main isometric views already exist
      // if it doesn't exist then create basic 3D views
      foreach (View v in new FilteredElementCollector(doc).OfClass(typeof(View)))
      {
        if ((v.GetType().ToString() == "Autodesk.Revit.DB.View3D"))
        {
          // Appending "XXXXXXX" guarantees at least seven characters, so Substring(0, 7) cannot throw
          // on a short view name.
          string name = v.Name + "XXXXXXX";

          if (name.Substring(0, 7) == "JALREZO")
          {
            exists = true;
          }
        }
      }
      if (!exists)
      {
        // Takes the first 3D view family type found in the project.
        ViewFamilyType vft = Enumerable.FirstOrDefault(Enumerable.Cast<ViewFamilyType>(new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType))),
                                                        x => x.ViewFamily == ViewFamily.ThreeDimensional);
        ParameterFilterElement filter = null;

        List<FilterElement> fils = 
          Enumerable.ToList(Enumerable.Cast<FilterElement>(new FilteredElementCollector(doc)
                                                            .WherePasses(new ElementClassFilter(typeof(ParameterFilterElement)))
                                                            .ToElements()));

        foreach (FilterElement fil in fils)
        {
          ParameterFilterElement pfe = fil as ParameterFilterElement;

          // The views are only created when the "JALREZO_Lines" filter exists, so CreateViewFilter
          // must have run first.
          if (pfe.Name == "JALREZO_Lines")
          {
            filter = pfe;

            break;
          }
        }

        if (filter != null)
        {
          using (Transaction t = new Transaction(doc, "view1"))
          {
            t.Start();

            // Both views share one orientation: eye at (20, -2, 10), with the up vector (-0.405,
            // 0.405, 0.81) and the forward vector (-0.570, 0.570, -0.570). These are
            // perpendicular, since their dot product is 0.231 + 0.231 - 0.462 = 0.
            View3D v3 = View3D.CreateIsometric(doc, vft.Id);

            // rotate it until BIM is correctly orientated 
            // X = 20, Y = -2 = 60º = (-0.405,0.405,0.81)  and Z = 45º (-0.570,0.570,-0.570)
            v3.SetOrientation(new ViewOrientation3D(new XYZ(20, -2, 10), new XYZ(-0.405, 0.405, 0.81), new XYZ(-0.570, 0.570, -0.570)));

            //  View 1
            v3.Name = "JALREZO Construction Lines";

            // et juste en annexe : si on veut mettr un filtre
            v3.AddFilter(filter.Id);
            // The override settings are a copy. The red colour takes effect only once they are
            // written back with SetFilterOverrides.
            OverrideGraphicSettings ogsP = v3.GetFilterOverrides(filter.Id);
            ogsP.SetProjectionLineColor(new Autodesk.Revit.DB.Color(255, 0, 0));

            v3.SetFilterOverrides(filter.Id, ogsP);

            // make it visible (can't do this by other means - like setting the Element Category visibility
            v3.SetFilterVisibility(filter.Id, true);

            // The second view applies the same filter but hides it, so the labelled lines show
            // only in the first view.
            View3D v4 = View3D.CreateIsometric(doc, vft.Id);

            v4.SetOrientation(new ViewOrientation3D(new XYZ(20, -2, 10), new XYZ(-0.405, 0.405, 0.81), new XYZ(-0.570, 0.570, -0.570)));
            v4.Name = "JALREZO Hidden Construction Lines";
            v4.AddFilter(filter.Id);
            v4.SetFilterVisibility(filter.Id, false);
            t.Commit();
          }
        }
      }
    }

    public static ParameterFilterElement CreateViewFilter(Document doc)
    {
      // Create Products view filter

      // view category filter
      ElementId jalrezo_category = GetProjectParameterId(doc, "JALREZO_LABEL");

      List<ElementId> categories = new List<ElementId>();

      // Provided Built-In categories include "Cable Tray Fittings" and "Cable Trays"
      categories.Add(new ElementId(BuiltInCategory.OST_CableTrayFitting));
      categories.Add(new ElementId(BuiltInCategory.OST_CableTray));
      categories.Add(new ElementId((BuiltInCategory)(-2008150)));

      // Create a list of filter creation information
      // The Value will be compared to the value of the Parameter of each element
      // filter jalrezo_category begins with JALREZO_LINE
      List<FilterRule> Filterlist = new List<FilterRule>();

      // The false argument makes the match case-insensitive. Elements whose label starts with
      // "JALREZO_LINE" in any letter case pass.
      Filterlist.Add(ParameterFilterRuleFactory.CreateBeginsWithRule(jalrezo_category, "JALREZO_LINE", false));

      ParameterFilterElement pfe = null;
      string filterName = "JALREZO_Lines";

      // IF FILTER ALREADY EXISTS NO NEED TO CREATE IT AGAIN - Search in current list and create if it doesn't exist yet
      // Retrieve all filters in the active document
      List<FilterElement> fils = Enumerable.ToList(Enumerable.Cast<FilterElement>(new FilteredElementCollector(doc)
                                                                                        .WherePasses(new ElementClassFilter(typeof(FilterElement)))
                                                                                        .ToElements()));

      foreach (FilterElement fil in fils)
      {
        // The filter is matched by name only. An existing filter is returned unchanged even if its
        // categories or rule differ.
        if (fil.Name == filterName)
        {
          // we found it - so get the FilterElement (will be use elsewhere to produce the required visualizations)
          pfe = fil as ParameterFilterElement;

          break;
        }
      }
      if (pfe == null)
      {
        // not found so create it
        using (Transaction transaction = new Transaction(doc))
        {
          transaction.Start("new_filter");

          // Create a parameter filter
          pfe = ParameterFilterElement.Create(doc, filterName, categories);

          //create an element filter from rules
          ElementFilter filter = CreateElementFilterFromFilterRules(Filterlist);

          // set pfe filter
          pfe.SetElementFilter(filter);

          transaction.Commit();
        }
      }
      return pfe;
    }

    private static ElementFilter CreateElementFilterFromFilterRules(System.Collections.Generic.IList<FilterRule> filterRules)
    {
      // Create a list of element filter from the filter rule set 
      IList<ElementFilter> elementFilters = new List<ElementFilter>();

      foreach (var filterRule in filterRules)
      {
        // Create an element filter from a filter rule
        ElementFilter elementFilter = new ElementParameterFilter(filterRule);

        elementFilters.Add(elementFilter);
      }

      // An element passes only if it satisfies every rule in the list.
      ElementFilter filter = new LogicalAndFilter(elementFilters);

      return filter;
    }

    // =============================================================
    //   ***  Functions
    // =============================================================

    // Used only at the beginning to create project parameters
    public static void RawCreateProjectParameter(Autodesk.Revit.ApplicationServices.Application app,
                                                 string name, ParameterType type, bool visible, 
                                                 CategorySet cats, BuiltInParameterGroup group, bool inst)
    {
      // Revit requires the "API" to have a binding to a user model file
      // that contains the Shared Param Definitions to back the Project Parameter
      // So, create 'dummy' .txt which can be used as a binding
      // We delete it after once the binding to the revit model has been made

      string oldfile = app.SharedParametersFilename;

      // GetTempFileName already creates an empty file, and adding ".txt" yields a second path.
      // That second file must exist before it is set as the shared parameter file, hence
      // File.Create.
      string tempfile = System.IO.Path.GetTempFileName() + ".txt";

      using (File.Create(tempfile)) { };

      // The user's shared parameter file is swapped out only while the definition is created, and
      // restored straight after.
      app.SharedParametersFilename = tempfile;

      // This is the instance you need to work with
      ExternalDefinitionCreationOptions options =
        new ExternalDefinitionCreationOptions(name, type) { Visible = visible };

      ExternalDefinition definition = app.OpenSharedParameterFile().Groups
          .Create("TemporaryDefintionGroup").Definitions
          .Create(options) as ExternalDefinition;

      // Set the Windows FileSystem Settings Back to Default
      app.SharedParametersFilename = oldfile;

      // Delete the Temporary File, and the one GetTempFileName made
      System.IO.File.Delete(tempfile);
      System.IO.File.Delete(System.IO.Path.ChangeExtension(tempfile, null));

      // type or instance binding?
      Binding binding = app.Create.NewTypeBinding(cats);
      // A type binding is built first and replaced by an instance binding when inst is true.
      if (inst)
        binding = app.Create.NewInstanceBinding(cats);

      // Project parameters
      BindingMap bm = new Autodesk.Revit.UI.UIApplication(app).ActiveUIDocument.Document.ParameterBindings;

      // Insert returns false when the binding cannot be added. This is only traced, and no
      // exception is raised.
      if (!bm.Insert(definition, binding, group))
      {
        Trace.WriteLine("Failed to create Project parameter '" + name + "' :(");
      }
    }

    // NEW 2019 - To match the new name JALREZO_LINE
    public static ElementId GetProjectParameterId(Document doc, string name)
    {
      ParameterElement param = Enumerable.Cast<ParameterElement>(new FilteredElementCollector(doc).OfClass(typeof(ParameterElement)))
          .Where(e => e.Name.Equals(name))
          .FirstOrDefault();

      // Returns null rather than InvalidElementId when no parameter is found, and callers test for
      // null.
      return (param != null ? param.Id : null);
    }

    // Create project parameter mechanism to be added to the Path Template definition to label paths for ranking and filtering
    //    Notes: In order to create project parameters we first need to create a CategorySet consisting in an unmodifyable Set of Categories
    //          CategorySet is immutable after being added to the document, so we need to create a new one if e.g more categories are needed.
    //			we also  create a temporary file that is created and deleted on the fly
    //         deleting that file has some constraints - so make sure you enclose the creation inside a using (File.Create(tempfile)) {}
    public static bool CreateProjectParameter(Autodesk.Revit.ApplicationServices.Application app, Document doc, string projectParameterName)
    {
      ElementId idObj = GetProjectParameterId(doc, projectParameterName);

      if (idObj == null)
      {
        using (Transaction t = new Transaction(doc))
        {
          // If the transaction cannot start, false is returned and nothing is created.
          if (t.Start("Create project parameter") != TransactionStatus.Started)
            return false;

          // create category set containing the required category of the intended elements - Cable Tray and CableTrayFitting
          Category catct = doc.Settings.Categories.get_Item(BuiltInCategory.OST_CableTray);
          CategorySet catset = app.Create.NewCategorySet();
          catset.Insert(catct);

          Category catctf = doc.Settings.Categories.get_Item(BuiltInCategory.OST_CableTrayFitting);
          catset.Insert(catctf);

          Category ecct = doc.Settings.Categories.get_Item((BuiltInCategory)(-2008150));
          catset.Insert(ecct);

          RawCreateProjectParameter(app, projectParameterName, ParameterType.Text,
                                    true, catset, BuiltInParameterGroup.PG_DATA, true);

          t.Commit();
        }
      }
      return true;
    }

    // DirPurge
    // Give a direction vector dir, make its coordinates integer
    public static XYZ dirPurge(XYZ dir)
    {
      // Each coordinate is rounded separately, and the result is not normalized. For example,
      // (0.9998, 0.0001, -0.7) becomes (1, 0, -1).
      XYZ idir = new XYZ(Math.Round(dir.X, 0), Math.Round(dir.Y, 0), Math.Round(dir.Z, 0));

      return idir;
    }

    // Compute distance between two points along direction dir
    public static double dirDistance(XYZ p1, XYZ p2, XYZ dir)
    {
      XYZ q = p2.Subtract(p1);
      XYZ v = dir.Normalize();

      Double D = q.DotProduct(v);
      // Projections smaller than 0.001 in internal length units are treated as exactly 0. The sign
      // shows whether p2 lies ahead of or behind p1 along dir.
      if (Math.Abs(D) < 0.001)
      {
        D = 0.0;
      }
      return D;
    }

    // 24/01/2021 JALREZO_PurgeFamily
    public static void JALREZO_PurgeFamily(Autodesk.Revit.DB.Document doc, string name)
    {
      FilteredElementCollector collector = new FilteredElementCollector(doc).OfClass(typeof(Family));

      // Only the first family with a matching name is deleted, together with its types, each
      // deletion in its own transaction.
      for (int i = 0; i < collector.ToElements().Count; i++)
      {
        Family f = collector.ToElements()[i] as Family;
        if (f != null && f.Name.Equals(name))
        {
          Transaction t5 = new Transaction(doc);
          t5.Start("PURGE_FAMILY");
          doc.Delete(f.Id);
          t5.Commit();
          break;
        }
      }
    }

    // JALREZO_CableTrayType - 31.01.2021
    public static ElementId JALREZO_CableTrayType(Document doc, string name)
    {
      // search CTType in doc
      ElementId ctypeid = FindCableTrayTypeId(doc, name);

      // An existing type has a positive id, while a missing one yields InvalidElementId (-1). In
      // that case nothing is changed.
      if (ctypeid.IntegerValue > 0)
      {
        return ctypeid;
      }

      bool foundtype = false;

      FilteredElementCollector collector = new FilteredElementCollector(doc).OfClass(typeof(CableTrayType));

      // search CTType named "JALREZO Systems" - 22.02.21
      foreach (CableTrayType t in collector)
      {
        if (t.Name == "JALREZO Systems")
        {
          t.Duplicate(name);
          foundtype = true;
          break;
        }
      }

      if (!foundtype)
      {
        // search for any type that has fitting
        foreach (CableTrayType t in collector)
        {
          // is it a fitting?
          bool wf = t.IsWithFitting;

          CableTrayShape sp = t.ShapeType;

          // The first rectangular type that has fittings becomes the template "JALREZO Systems".
          // Its fittings are then replaced below.
          if (wf && sp == CableTrayShape.Rectangular)
          {
            t.Duplicate("JALREZO Systems");

            foundtype = true;

            break;
          }
        }

        if (foundtype)
        {
          // search for JALREZO Systems CableTrayType
          FilteredElementCollector collector1 = new FilteredElementCollector(doc).OfClass(typeof(CableTrayType));

          foreach (CableTrayType t in collector1)
          {
            if (t.Name == "JALREZO Systems")
            {
              // type JALREZO_CT_elbow_HOR.rfa, JALREZO_CT_elbow_VERT.rfa, JALREZO_CT_tee.rfa, JALREZO_CT_transition.rfa, JALREZO_CT_union.rfa, JALREZO_CT_x.rfa,
              Family family = null;

              FamilySymbol fs = null;

              String pszpath = "c:\\JALREZO_Zucchini\\REVITM\\families\\routing\\";

              String fname = "JALREZO_CT_elbow_HOR"; 
              
              string fullname = pszpath + fname + ".rfa";

              // LoadFamily leaves family null when the file cannot be loaded, for example when the
              // family is already in the project. In that case the loaded family is searched for
              // by name instead.
              doc.LoadFamily(fullname, out family);

              if (family != null)
              {
                foreach (ElementId typeId in family.GetFamilySymbolIds())
                {
                  fs = doc.GetElement(typeId) as FamilySymbol;
                  // A symbol must be activated before it can be placed. When the family has
                  // several symbols, the last one iterated is kept.
                  fs.Activate(); // i.e. becomes an instance
                }
              }
              else
              {
                // iterate through available families
                FilteredElementCollector col = new FilteredElementCollector(doc).OfClass(typeof(Family));

                foreach (Family f1 in col)
                {
                  if (f1.Name == fname)
                  {
                    foreach (ElementId typeId in f1.GetFamilySymbolIds())
                    {
                      fs = doc.GetElement(typeId) as FamilySymbol;
                    }
                  }
                }
              }

              // If neither the load nor the name search finds a symbol, fs still holds whatever it
              // had before, here null.
              t.Elbow = fs;

              fname = "JALREZO_CT_elbow_VERT";

              fullname = pszpath + fname + ".rfa";
              
              doc.LoadFamily(fullname, out family);

              if (family != null)
              {
                foreach (ElementId typeId in family.GetFamilySymbolIds())
                {
                  fs = doc.GetElement(typeId) as FamilySymbol;
                  fs.Activate(); // i.e. becomes an instance
                }
              }
              else
              {
                // iterate through available families
                FilteredElementCollector col = new FilteredElementCollector(doc).OfClass(typeof(Family));

                foreach (Family f1 in col)
                {
                  if (f1.Name == fname)
                  {
                    foreach (ElementId typeId in f1.GetFamilySymbolIds())
                    {
                      fs = doc.GetElement(typeId) as FamilySymbol;
                    }
                  }
                }
              }

              // The vertical elbow symbol is written into two built-in parameters of the type.
              Parameter p = t.get_Parameter((BuiltInParameter)(-1114387));
              p.Set(fs.Id);
              p = t.get_Parameter((BuiltInParameter)(-1114388));
              p.Set(fs.Id);

              fname = "JALREZO_CT_elbow_TRANS";

              fullname = pszpath + fname + ".rfa";
              
              doc.LoadFamily(fullname, out family);

              if (family != null)
              {
                foreach (ElementId typeId in family.GetFamilySymbolIds())
                {
                  fs = doc.GetElement(typeId) as FamilySymbol;
                  fs.Activate(); // i.e. becomes an instance
                }
              }
              else
              {
                // iterate through available families
                FilteredElementCollector col = new FilteredElementCollector(doc).OfClass(typeof(Family));

                foreach (Family f1 in col)
                {
                  if (f1.Name == fname)
                  {
                    foreach (ElementId typeId in f1.GetFamilySymbolIds())
                    {
                      fs = doc.GetElement(typeId) as FamilySymbol;
                    }
                  }
                }
              }

              t.Transition = fs;

              t.Union = null;
              t.Cross = null;
              t.Tee = null;
              // for tee name is non-editable

              fname = "JALREZO_CT_elbow_TRANS";

              p = t.get_Parameter((BuiltInParameter)(-1114113));
              p.Set(fname);

              p = t.get_Parameter((BuiltInParameter)(-1114131));
              p.Set("");

              // The requested type is duplicated from the now-configured template, so it inherits
              // these fittings.
              t.Duplicate(name);

              foundtype = true;
              break;
            }
          }
        }
      }
      // This returns the id found at the start, so for a newly created type it is
      // InvalidElementId. Callers then look the type up again by name.
      return ctypeid;
    }

    // JALREZO_LoadTerminal
    // Brings in the selected series' terminal family: loaded from the routing folder the first
    // time, found by name after; its types are activated. Null when it can't be had.
    public static FamilySymbol JALREZO_LoadTerminal(Document doc)
    {
      string fname = App.Globals.series.GetRFA(App.Globals.series.SelectedSeries.tag);
      Family family = null;
      doc.LoadFamily("c:\\JALREZO_Zucchini\\REVITM\\families\\routing\\" + fname + ".rfa", out family);
      if (family == null)
      {
        family = Enumerable.FirstOrDefault(Enumerable.Cast<Family>(new FilteredElementCollector(doc).OfClass(typeof(Family))), f => f.Name == fname);
      }
      if (family == null) return null;

      FamilySymbol fs = null;
      foreach (ElementId typeId in family.GetFamilySymbolIds())
      {
        fs = doc.GetElement(typeId) as FamilySymbol;
        fs.Activate();
      }
      return fs;
    }

    // JALREZO_PlaceStart
    // Places a START component of the selected series through place, in one transaction, from
    // its terminal family (JALREZO_LoadTerminal).
    public static FamilyInstance JALREZO_PlaceStart(Document doc, Func<FamilySymbol, FamilyInstance> place)
    {
      Transaction t = new Transaction(doc, "place START");
      t.Start();

      FamilySymbol fs = JALREZO_LoadTerminal(doc);
      if (fs == null)
      {
        t.RollBack();
        ShowError("E20", "");
        return null;
      }
      FamilyInstance fi = place(fs);
      fi.LookupParameter("Series").Set(App.Globals.series.SelectedSeries.tag);
      fi.LookupParameter("JALREZO_LABEL").Set("JALREZO_LINE_L1");
      t.Commit();
      return fi;
    }

    // 15/01/2021 SetCurveColor
    public static void SetCurveColor(ModelCurve curve, View view, Autodesk.Revit.DB.Color color)
    {
      // The override applies to this view only, and the curve keeps its other override settings.
      OverrideGraphicSettings p = view.GetElementOverrides(curve.Id);
      p.SetProjectionLineColor(color);
      view.SetElementOverrides(curve.Id, p);
    }

     
    // ============================================
    // GEOMETRY, LINES, MODEL CURVES
    // ============================================

    private static ElementId GetNamedElementId(FilteredElementCollector a, string name)
    {
      IList<Element> elems = Enumerable.Cast<Element>(Enumerable.Where<Element>(a, x => x.Name.Equals(name))).ToList();

      // Returns the first element whose name matches exactly, or InvalidElementId when there is
      // none.
      return (0 < elems.Count) ? elems[0].Id : ElementId.InvalidElementId;
    }

    
    // FindLevelId
    public static ElementId FindLevelId(Document doc, string name)
    {
      FilteredElementCollector a = new FilteredElementCollector(doc).OfClass(typeof(Level));

      return GetNamedElementId(a, name);
    }

    // GetSortedLevels
    public static IOrderedEnumerable<Level> GetSortedLevels(Document doc)
    {
      // Sorted ascending by elevation. GetLevelName relies on this order to stop at the first
      // level above z.
      var levels = Enumerable.Cast<Level>(new FilteredElementCollector(doc).OfClass(typeof(Level)))
                                                                  .OrderBy(lev => lev.Elevation);
      return levels;
    }

    public static string GetLevelName(Element e, double z, IOrderedEnumerable<Level> levels)
    {
      Level levi = null;
      ElementId levidd = e.LevelId;
      // Elements without a level fall back to a search by height. Otherwise the element's own
      // level is used.
      if (null == levidd || ElementId.InvalidElementId == levidd)
      {
        // level is unknown - try find it by z coord
        foreach (Level lev in levels)
        {
          double lelev = lev.Elevation;
          // Levels arrive sorted by ascending elevation, so the last level at or below z wins. If
          // z is below every level, the lowest level is used. For example, with levels at 0, 3 and
          // 6, z = 4 gives the level at 3 and z = -1 gives the level at 0.
          if (IsEqual(z, lelev, _eps) || z >= lev.Elevation)
          {
            levi = lev;
          }
          else
          {
            if (null == levi)
            {
              levi = lev;
            }
            break;
          }
        }
      }
      else
      {
        // found element level id
        Document dd = e.Document;
        levi = (Level)dd.GetElement(levidd);
      }
      return levi.Name;
    }

    // FindCableTrayTypeId
    public static ElementId FindCableTrayTypeId(Document doc, string name)
    {
      FilteredElementCollector a = new FilteredElementCollector(doc).OfClass(typeof(CableTrayType));

      return GetNamedElementId(a, name);
    }
  }
}
