/*
 * Builds this add-in's Revit ribbon at startup, translates its labels from an embedded language
 * table, and loads an embedded series table. OnStartup fixes the order: the language rows are read
 * first because the language combo box is filled from them, then the buttons and panels are
 * created and given their ID_ keys, and only after that does LangRibbonRefresh look those keys up.
 * The static Globals members hold the state these methods share: the language and series tables,
 * the chosen language number and two stacked push buttons. Picking a new language in the combo box
 * reruns the refresh and then saves the choice.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.AccessControl;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using Autodesk.Windows;
using static LorroRel.App.Globals;
using System.Windows;
using System.Windows.Media;
using System.IO;

namespace LorroRel
{
    /// <summary>
    /// Revit creates this class through IExternalApplication and calls OnStartup once when it loads
    /// the add-in, and OnShutdown once when it closes.
    /// </summary>
    class App : IExternalApplication
    {
        /// <summary>
        /// The four calls depend on each other's results, so their order must be kept when adding
        /// steps.
        /// </summary>
        public Result OnStartup(UIControlledApplication a)
        {
            // This must run before AddRibbonButtons, which reads lang and nLanguage to list and
            // preselect the languages in the combo box.
            LoadLanguage();
            AddRibbonButtons(a);
            // The series table has no part in building the ribbon; it only has to be loaded before
            // any command that reads Globals.series runs.
            LoadSeries();
            // This must come after AddRibbonButtons. That method sets the panel Tags and the ID_
            // item Ids this refresh looks up, and it assigns Label_Series, which is still null
            // before then.
            LangRibbonRefresh();

            return Result.Succeeded;
        }
        //...........................................................................................................
        public Result OnShutdown(UIControlledApplication a)
        {
            // Nothing is released here, and the language choice is not saved here either;
            // cbLanguage_Changed saves it each time it changes.
            return Result.Succeeded;
        }
        //...........................................................................................................
        static void LoadLanguage()
        {
            // Reads every line of the embedded language CSV into lang, then loads the stored
            // language number into nLanguage.
            string[] tLLine;
            string tLine;
            var assembly = Assembly.GetExecutingAssembly();
            // The resource name is the default namespace plus the folder and file name, so
            // renaming or moving the CSV breaks this lookup. A missing resource gives a null
            // stream, and the StreamReader constructor then throws, which ends OnStartup.
            using (Stream stream = assembly.GetManifestResourceStream("LorroRel.resources.JALREZO_Lang.csv"))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    while (!reader.EndOfStream)
                    {
                        tLine = reader.ReadLine();
                        // Splitting is a plain split on semicolons with no quoting, so "A;;B"
                        // yields three fields with an empty middle one, and a blank line yields a
                        // single empty field.
                        tLLine = tLine.Split(';');
                        // Rows are stored in file order, one string array per line, with no check
                        // on how many fields each line has.
                        lang.Add(tLLine);
                    }
                }
            }
            // The stored setting is read only after all rows are in, so nLanguage can be used
            // right away to look up text in lang.
            nLanguage = lang.GetSetting();
        }
        //...........................................................................................................
        static void LoadSeries()
        {
            // Reads the embedded series CSV one record per line, then has the series object build
            // its rating rows once the whole table is present.
            string[] tLLine;
            string tLine;
            var assembly = Assembly.GetExecutingAssembly();
            using (Stream stream = assembly.GetManifestResourceStream("LorroRel.resources.JALREZO_Series.csv"))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    while (!reader.EndOfStream)
                    {
                        tLine = reader.ReadLine();
                        tLLine = tLine.Split(';');
                        // Each line needs at least five fields, and the third must be an integer.
                        // A shorter line throws IndexOutOfRangeException, and a non-integer third
                        // field throws FormatException; either one aborts OnStartup. Any fields
                        // past the fifth are ignored. int.Parse follows the current culture.
                        series.Add(tLLine[0], tLLine[1], int.Parse(tLLine[2]), tLLine[3], tLLine[4]);
                    }
                }
            }
            // This runs once, after the last row has been added, so it works on the complete
            // table.
            series.MakeRatingRows();
        }
        //...........................................................................................................
        static void LangRibbonRefresh()
        {
            // Relabels the ribbon in the current language. It walks every tab and panel but
            // changes only panels with a non-null Source.Tag. Each tag is used as the message key
            // for the panel title, and inside panels whose tag starts with "ID_PANEL" each item
            // whose Id starts with "ID_" is relabelled too.
            RibbonControl ribbon = ComponentManager.Ribbon;
            string tMsg = "";
            foreach (RibbonTab rTab in ribbon.Tabs)
            {
                foreach (Autodesk.Windows.RibbonPanel rPanel in rTab.Panels)
                {
                    // Panels without a Tag are left alone, which includes the logo panel, since
                    // AddRibbonButtons tags only panels 1 to 6.
                    if (rPanel.Source.Tag != null)
                    {
                        string tTag = rPanel.Source.Tag.ToString();
                        // The tag is the message key, for example "ID_PANEL2_TITLE", and the
                        // looked-up text replaces the panel title.
                        tMsg = lang.GetMessage(tTag);
                        rPanel.Source.Title = tMsg;

                        // The series label is reset once for each tagged panel visited; every pass
                        // writes the same text, so the result does not depend on panel order.
                        Label_Series.ItemText = lang.GetMessage("ID_SERIES");

                        // The tags set in AddRibbonButtons all have the form "ID_PANELn_TITLE", so
                        // their first eight characters are "ID_PANEL" and their items are visited.
                        if (tTag.Substring(0,8) == "ID_PANEL")
                        {
                            foreach (Autodesk.Windows.RibbonItem Item in rPanel.Source.Items)
                            {
                                // Only items given an ID_ Id in AddRibbonButtons are translated.
                                // The stacked series buttons and the logo buttons are never given
                                // one, so they keep their own text.
                                if (Item.Id != null)
                                {
                                    if (Item.Id != "")
                                    {
                                        if (Item.Id.Substring(0, 3) == "ID_")
                                        {
                                            tMsg = lang.GetMessage(Item.Id);
                                            // The language table marks a line break with the two
                                            // characters backslash and n, not a real newline. For
                                            // "Draw\nLine", pos is 4, so the text becomes "Draw" +
                                            // NewLine + "Line"; pos + 2 skips both marker
                                            // characters. Only the first marker is converted.
                                            int pos = tMsg.IndexOf("\\n");
                                            if (pos < 0)
                                            {
                                                Item.Text = tMsg;
                                            }
                                            else
                                            {
                                                Item.Text = tMsg.Substring(0, pos) + Environment.NewLine + tMsg.Substring(pos + 2);
                                            }
                                        }
                                    }
                                }
                            }
                        }                    
                    }
                }
            }

        }
        //...........................................................................................................
        static void cbLanguage_Changed(object sender, Autodesk.Revit.UI.Events.ComboBoxCurrentChangedEventArgs e)
        {
            // The visible text of the chosen member is the language name taken from the
            // "(language)" row, and lang.GetLanguage turns it back into a language number.
            Autodesk.Revit.UI.ComboBox cBox = sender as Autodesk.Revit.UI.ComboBox;
            ComboBoxMember cSel = cBox.Current;
            int nLang = lang.GetLanguage(cSel.ItemText);
            // The language is switched before the refresh so that every GetMessage call in
            // LangRibbonRefresh returns text in the new language.
            lang.SetLanguage(nLang);

            LangRibbonRefresh();

            // The choice is saved only after the ribbon has been relabelled.
            lang.SaveSetting();
        }
        //...........................................................................................................
        private static void AddRibbonButtons(UIControlledApplication application)
        {
            // Revit throws if a tab with this name already exists. The empty catch lets startup go
            // on and add the panels to the existing tab.
            string tabName = "Calberix Busbars";
            try
            {
                application.CreateRibbonTab(tabName);
            }
            catch
            {
            }
            // These names do three jobs: they are the panel titles until the refresh replaces
            // them, parts of the FindItem keys built below, and the values compared with
            // panel.Source.Name when the Tags are set. They must stay in step with all three uses.
            string panelName0 = "Calberix Busbars";
            string panelName1 = "Designer";
            string panelName2 = "Path Tools";
            string panelName3 = "Libraries";
            string panelName4 = "JALREZO Link";
            string panelName5 = "ZALRIDOR Link";
            string panelName6 = "Info";

            // tId is reused as the label of each button in turn.
            string tId = "";

            // Create logo buttons

            Autodesk.Revit.UI.RibbonPanel rPanel0 = application.CreateRibbonPanel(tabName, panelName0);
            // The two logo buttons are hidden and disabled further down. They only fill stacked
            // slots so that the panel's background image shows around the combo box.
            PushButtonData btnDataLogo1 = new PushButtonData("JALREZO_btn_logo1",
                       "Calberix PathPlus",
                       Assembly.GetExecutingAssembly().Location,
                       "LorroRel.Command");
            PushButtonData btnDataLogo2 = new PushButtonData("JALREZO_btn_logo2",
                       "Calberix PathPlus",
                       Assembly.GetExecutingAssembly().Location,
                       "LorroRel.Command");

            // The combo box is the third item in the stack, so it is read back at index 2.
            ComboBoxData cvEx = new ComboBoxData("JALREZO_SERIES");
            IList<Autodesk.Revit.UI.RibbonItem> rItemsEx0 = rPanel0.AddStackedItems(btnDataLogo1, btnDataLogo2, cvEx);

            if (rItemsEx0.Count > 1)
            {
                Autodesk.Revit.UI.ComboBox cBox = rItemsEx0[2] as Autodesk.Revit.UI.ComboBox;
                if (cBox != null)
                {
                    // The language list puts the current language first, so it shows as selected,
                    // then adds every other language from 1 to the count. With three languages and
                    // nLanguage 2, the order is 2, 1, 3.
                    cBox.ItemText = "ComboBox";
                    int nLang = nLanguage;
                    // The member name comes from the "(ID)" row and the shown text from the
                    // "(language)" row. That text is the value cbLanguage_Changed later passes to
                    // lang.GetLanguage.
                    ComboBoxMemberData cbMember = new ComboBoxMemberData(lang.GetMessageLang("(ID)", nLang), lang.GetMessageLang("(language)", nLang));
                    cBox.AddItem(cbMember);
                    for (int i = 1; i <= lang.GetLanguageCount(); i++)
                    {
                        if (i != nLang)
                        {
                            ComboBoxMemberData cbMemberEx = new ComboBoxMemberData(lang.GetMessageLang("(ID)", i), lang.GetMessageLang("(language)", i));
                            cBox.AddItem(cbMemberEx);
                        }
                    }
                    // The handler is attached only after the list has been filled.
                    cBox.CurrentChanged += new EventHandler<Autodesk.Revit.UI.Events.ComboBoxCurrentChangedEventArgs>(cbLanguage_Changed);
                }
            }

            // Create Panel 1 and Buttons

            Autodesk.Revit.UI.RibbonPanel rPanel1 = application.CreateRibbonPanel(tabName, panelName1);

            // This is the initial text of the series button. TSeries keeps that button in Globals,
            // and LangRibbonRefresh never changes its text because the button is not given an ID_
            // Id.
            tId = "XCP-HP 2500A AL";
            // The first stacked button acts as a caption: it is disabled below, and its text is
            // replaced by the "ID_SERIES" message on each refresh through Label_Series.
            PushButtonData btnData01 = new PushButtonData("JALREZO_btn_series0",
                "JALREZO_SERIES",
                Assembly.GetExecutingAssembly().Location,
                "LorroRel.JALREZO_AutoPath");
            PushButtonData btnData02 = new PushButtonData("JALREZO_btn_series",
                       tId,
                       Assembly.GetExecutingAssembly().Location,
                       "LorroRel.JALREZO_SelectSeries");
            // The third stacked button is disabled and has its text and image hidden further down,
            // so it only reserves a double-width slot.
            PushButtonData btnData03 = new PushButtonData("JALREZO_btn_series2",
                "(empty)",
                Assembly.GetExecutingAssembly().Location,
                "LorroRel.JALREZO_AutoPath");

            // AddStackedItems returns the created buttons in the order they were passed, so
            // indexes 0 to 2 match btnData01 to btnData03.
            IList<Autodesk.Revit.UI.RibbonItem> rItemsEx = rPanel1.AddStackedItems(btnData01, btnData02, btnData03);

            if (rItemsEx.Count > 1)
            {
                Label_Series = rItemsEx[0] as PushButton;
                TSeries = rItemsEx[1] as PushButton;
                PushButton btnEx = rItemsEx[2] as PushButton;
                Label_Series.Enabled = false;
                btnEx.Enabled = false;
            }

            // The English label with its line break is shown only until the refresh. After the ID_
            // Id is assigned further down, LangRibbonRefresh replaces it with the translated text.
            tId = "Add Start" + Environment.NewLine + "(Face)";
            PushButtonData btnData1t = new PushButtonData("JALREZO_btn_start",
                tId,
                Assembly.GetExecutingAssembly().Location,
                "LorroRel.JALREZO_StartPath");
            PushButton btn1t = rPanel1.AddItem(btnData1t) as PushButton;
            // The pack URI needs the PNG to be compiled as a WPF resource of the LorroRel
            // assembly. If it is not, creating the BitmapImage throws and OnStartup fails.
            btn1t.LargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LorroRel;component/resources/jalrezo_start_32x32.png"));

            tId = "Add Start" + Environment.NewLine + "(Point)";
            // Each of the following buttons follows the same pattern: the English label, the full
            // command class name in this assembly that runs on click, and a 32x32 large image.
            PushButtonData btnData2t = new PushButtonData("JALREZO_btn_precise",
                tId,
                Assembly.GetExecutingAssembly().Location,
                "LorroRel.JALREZO_PreciseStart");
            PushButton btn2t = rPanel1.AddItem(btnData2t) as PushButton;
            btn2t.LargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LorroRel;component/resources/jalrezo_precise_32x32.png"));

            tId = "Auto" + Environment.NewLine + "Resolve";
            PushButtonData btnData3t = new PushButtonData("JALREZO_btn_auto",
                tId,
                Assembly.GetExecutingAssembly().Location,
                "LorroRel.JALREZO_AutoPath");
            PushButton btn3t = rPanel1.AddItem(btnData3t) as PushButton;
            btn3t.LargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LorroRel;component/resources/jalrezo_key_32x32.png"));

            // Create Panel 2 and Buttons

            Autodesk.Revit.UI.RibbonPanel rPanel2 = application.CreateRibbonPanel(tabName, panelName2);

            tId = "Draw" + Environment.NewLine + "Line";
            PushButtonData btnData1 = new PushButtonData("JALREZO_btn_draw",
                tId,
                Assembly.GetExecutingAssembly().Location,
                "LorroRel.JALREZO_DrawPath");
            PushButton btn1 = rPanel2.AddItem(btnData1) as PushButton;
            btn1.LargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LorroRel;component/resources/jalrezo_draw_32x32.png"));

            tId = "Draw with" + Environment.NewLine + "Measures";
            PushButtonData btnData2 = new PushButtonData("JALREZO_btn_measure",
                tId,
                Assembly.GetExecutingAssembly().Location,
                "LorroRel.JALREZO_MeasurePath");
            PushButton btn2 = rPanel2.AddItem(btnData2) as PushButton;
            btn2.LargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LorroRel;component/resources/jalrezo_measure_32x32.png"));

            tId = "Draw with" + Environment.NewLine + "Target Point";
            PushButtonData btnData3 = new PushButtonData("JALREZO_btn_magnet",
                tId,
                Assembly.GetExecutingAssembly().Location,
                "LorroRel.JALREZO_MagnetPath");
            PushButton btn3 = rPanel2.AddItem(btnData3) as PushButton;
            btn3.LargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LorroRel;component/resources/jalrezo_magnet_32x32.png"));

            tId = "Merge" + Environment.NewLine + "Elbow";
            PushButtonData btnData4 = new PushButtonData("JALREZO_btn_forge",
                tId,
                Assembly.GetExecutingAssembly().Location,
                "LorroRel.JALREZO_ForgePath");
            PushButton btn4 = rPanel2.AddItem(btnData4) as PushButton;
            btn4.LargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LorroRel;component/resources/jalrezo_forge_32x32.png"));

            tId = "Close" + Environment.NewLine + "Segment";
            PushButtonData btnData5 = new PushButtonData("JALREZO_btn_end",
                tId,
                Assembly.GetExecutingAssembly().Location,
                "LorroRel.JALREZO_EndPath");
            PushButton btn5 = rPanel2.AddItem(btnData5) as PushButton;
            btn5.LargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LorroRel;component/resources/jalrezo_end_32x32.png"));

            tId = "Set Format" + Environment.NewLine + "START";
            PushButtonData btnData6 = new PushButtonData("JALREZO_btn_setformat",
                tId,
                Assembly.GetExecutingAssembly().Location,
                "LorroRel.JALREZO_SetFormatPath");
            PushButton btn6 = rPanel2.AddItem(btnData6) as PushButton;
            btn6.LargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LorroRel;component/resources/jalrezo_setformat_32x32.png"));

            tId = "Adjust Line" + Environment.NewLine + "Format";
            PushButtonData btnData7 = new PushButtonData("JALREZO_btn_rotate",
                tId,
                Assembly.GetExecutingAssembly().Location,
                "LorroRel.JALREZO_RotatePath");
            PushButton btn7 = rPanel2.AddItem(btnData7) as PushButton;
            btn7.LargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LorroRel;component/resources/jalrezo_adjust_32x32.png"));

            // Create Panel 3 and Buttons

            Autodesk.Revit.UI.RibbonPanel rPanel3 = application.CreateRibbonPanel(tabName, panelName3);

            // The library buttons have one-line labels. They too are replaced once their ID_PANEL3
            // Ids are set.
            tId = "Transformers";
            PushButtonData btnData8 = new PushButtonData("JALREZO_btn_trafo",
                tId,
                Assembly.GetExecutingAssembly().Location,
                "LorroRel.JALREZO_SelectTrafo");
            PushButton btn8 = rPanel3.AddItem(btnData8) as PushButton;
            btn8.LargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LorroRel;component/resources/jalrezo_trafo_32x32.png"));

            tId = "Cabinets";
            PushButtonData btnData9 = new PushButtonData("JALREZO_btn_cabinets",
                tId,
                Assembly.GetExecutingAssembly().Location,
                "LorroRel.JALREZO_SelectCabinet");
            PushButton btn9 = rPanel3.AddItem(btnData9) as PushButton;
            btn9.LargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LorroRel;component/resources/jalrezo_cabinet_32x32.png"));

            // Create Panel 4 and Buttons

            Autodesk.Revit.UI.RibbonPanel rPanel4 = application.CreateRibbonPanel(tabName, panelName4);

            tId = "Export" + Environment.NewLine + "Line";
            PushButtonData btnData11 = new PushButtonData("JALREZO_btn_sync",
                tId,
                Assembly.GetExecutingAssembly().Location,
                "LorroRel.JALREZO_SyncPath");
            PushButton btn11 = rPanel4.AddItem(btnData11) as PushButton;
            btn11.LargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LorroRel;component/resources/jalrezo_exp_32x32.png"));

            tId = "Import" + Environment.NewLine + "Line";
            PushButtonData btnData12 = new PushButtonData("JALREZO_btn_build",
                tId,
                Assembly.GetExecutingAssembly().Location,
                "LorroRel.JALREZO_BuildLine");
            PushButton btn12 = rPanel4.AddItem(btnData12) as PushButton;
            btn12.LargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LorroRel;component/resources/jalrezo_imp_32x32.png"));


            // Create Panel 5 and Buttons

            Autodesk.Revit.UI.RibbonPanel rPanel5 = application.CreateRibbonPanel(tabName, panelName5);

            // This label matches the export button in panel 4. The two buttons stay distinct
            // because their internal names and command classes differ.
            tId = "Export" + Environment.NewLine + "Line";
            PushButtonData btnData13 = new PushButtonData("ZALRIDOR_btn_sync",
                tId,
                Assembly.GetExecutingAssembly().Location,
                "LorroRel.ZALRIDOR_SyncPath");
            PushButton btn13 = rPanel5.AddItem(btnData13) as PushButton;
            btn13.LargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LorroRel;component/resources/zalridor_exp_32x32.png"));

            tId = "Import" + Environment.NewLine + "Line";
            PushButtonData btnData14 = new PushButtonData("ZALRIDOR_btn_build",
                tId,
                Assembly.GetExecutingAssembly().Location,
                "LorroRel.ZALRIDOR_BuildLine");
            PushButton btn14 = rPanel5.AddItem(btnData14) as PushButton;
            btn14.LargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LorroRel;component/resources/zalridor_imp_32x32.png"));

            // Create Panel 6 and Buttons

            Autodesk.Revit.UI.RibbonPanel rPanel6 = application.CreateRibbonPanel(tabName, panelName6);

            tId = "Info";
            PushButtonData btnData16 = new PushButtonData("JALREZO_btn_info",
                tId,
                Assembly.GetExecutingAssembly().Location,
                "LorroRel.JALREZO_Info");
            PushButton btn16 = rPanel6.AddItem(btnData16) as PushButton;
            btn16.LargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LorroRel;component/resources/jalrezo_info_32x32.png"));

            // Adapt Ribbon Appearance

            RibbonControl ribbon = ComponentManager.Ribbon;

            // The logo image is drawn at its own size, anchored to the top-left, and with
            // Stretch.None it is not scaled to the panel. It becomes panel 0's background further
            // down.
            ImageBrush imageBrush = new ImageBrush();
            imageBrush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LorroRel;component/resources/LorroRel-LogoLG.png"));
            imageBrush.AlignmentX = AlignmentX.Left;
            imageBrush.AlignmentY = AlignmentY.Top;
            imageBrush.Stretch = Stretch.None;

            // The key has the form "CustomCtrl_%CustomCtrl_%<tab>%<panel>%<button name>". If the
            // tab, panel or button name changes, FindItem returns null and the change is silently
            // skipped by the null check.
            Autodesk.Windows.RibbonItem item = ribbon.FindItem("CustomCtrl_%CustomCtrl_%" + tabName + "%" + panelName0 + "%" + "JALREZO_btn_logo1", false);
            if (item != null)
            {
                Autodesk.Windows.RibbonButton baseItem = item as Autodesk.Windows.RibbonButton;
                // Hiding text and image and disabling both logo buttons leaves their slots empty
                // and not clickable, over the background image.
                baseItem.ShowText = false;
                baseItem.ShowImage = false;
                baseItem.IsEnabled = false;
            }
            item = ribbon.FindItem("CustomCtrl_%CustomCtrl_%" + tabName + "%" + panelName0 + "%" + "JALREZO_btn_logo2", false);
            if (item != null)
            {
                Autodesk.Windows.RibbonButton baseItem = item as Autodesk.Windows.RibbonButton;
                baseItem.ShowText = false;
                baseItem.ShowImage = false;
                baseItem.IsEnabled = false;
            }

            // The width is in device-independent units. Each large button gets 75, and the series
            // buttons get double that, 150.
            int tMinWidth = 75;

            item = ribbon.FindItem("CustomCtrl_%CustomCtrl_%" + tabName + "%" + panelName1 + "%" + btnData1t.Name, false);
            if (item != null)
            {
                Autodesk.Windows.RibbonButton baseItem = item as Autodesk.Windows.RibbonButton;
                baseItem.MinWidth = tMinWidth;
                // This Id is the message key LangRibbonRefresh uses. Because it starts with "ID_",
                // the refresh replaces the button's text, and that only works because OnStartup
                // calls the refresh after this method.
                baseItem.Id = "ID_PANEL1_START_FACE";
            }
            item = ribbon.FindItem("CustomCtrl_%CustomCtrl_%" + tabName + "%" + panelName1 + "%" + btnData2t.Name, false);
            if (item != null)
            {
                Autodesk.Windows.RibbonButton baseItem = item as Autodesk.Windows.RibbonButton;
                baseItem.MinWidth = tMinWidth;
                baseItem.Id = "ID_PANEL1_START_PT";
            }
            item = ribbon.FindItem("CustomCtrl_%CustomCtrl_%" + tabName + "%" + panelName1 + "%" + btnData3t.Name, false);
            if (item != null)
            {
                Autodesk.Windows.RibbonButton baseItem = item as Autodesk.Windows.RibbonButton;
                baseItem.MinWidth = tMinWidth;
                baseItem.Id = "ID_PANEL1_AUTO";
            }
            // The series button gets twice the width and no image, so a long series name fits on
            // one line. It gets no ID_ Id, so its text is not translated.
            item = ribbon.FindItem("CustomCtrl_%CustomCtrl_%" + tabName + "%" + panelName1 + "%" + btnData02.Name, false);
            if (item != null)
            {
                Autodesk.Windows.RibbonButton baseItem = item as Autodesk.Windows.RibbonButton;
                baseItem.MinWidth = 2 * tMinWidth;
                baseItem.ShowImage = false;
            }
            // With text and image hidden, the third stacked button is only a blank double-width
            // spacer.
            item = ribbon.FindItem("CustomCtrl_%CustomCtrl_%" + tabName + "%" + panelName1 + "%" + btnData03.Name, false);
            if (item != null)
            {
                Autodesk.Windows.RibbonButton baseItem = item as Autodesk.Windows.RibbonButton;
                baseItem.MinWidth = 2 * tMinWidth;
                baseItem.ShowImage = false;
                baseItem.ShowText = false;
            }

            item = ribbon.FindItem("CustomCtrl_%CustomCtrl_%" + tabName + "%" + panelName2 + "%" + btnData1.Name, false);
            if (item != null)
            {
                Autodesk.Windows.RibbonButton baseItem = item as Autodesk.Windows.RibbonButton;
                baseItem.MinWidth = tMinWidth;
                // Each Id below follows the form "ID_PANELn_...", matching the panel it sits in.
                // Each one must also exist as a key in the language table for the refresh to find
                // text.
                baseItem.Id = "ID_PANEL2_DRAW_LINE";
            }
            item = ribbon.FindItem("CustomCtrl_%CustomCtrl_%" + tabName + "%" + panelName2 + "%" + btnData2.Name, false);
            if (item != null)
            {
                Autodesk.Windows.RibbonButton baseItem = item as Autodesk.Windows.RibbonButton;
                baseItem.MinWidth = tMinWidth;
                baseItem.Id = "ID_PANEL2_DRAW_MEASURE";
            }
            item = ribbon.FindItem("CustomCtrl_%CustomCtrl_%" + tabName + "%" + panelName2 + "%" + btnData3.Name, false);
            if (item != null)
            {
                Autodesk.Windows.RibbonButton baseItem = item as Autodesk.Windows.RibbonButton;
                baseItem.MinWidth = tMinWidth;
                baseItem.Id = "ID_PANEL2_DRAW_TARGET";
            }
            item = ribbon.FindItem("CustomCtrl_%CustomCtrl_%" + tabName + "%" + panelName2 + "%" + btnData4.Name, false);
            if (item != null)
            {
                Autodesk.Windows.RibbonButton baseItem = item as Autodesk.Windows.RibbonButton;
                baseItem.MinWidth = tMinWidth;
                baseItem.Id = "ID_PANEL2_FORGE";
            }
            item = ribbon.FindItem("CustomCtrl_%CustomCtrl_%" + tabName + "%" + panelName2 + "%" + btnData5.Name, false);
            if (item != null)
            {
                Autodesk.Windows.RibbonButton baseItem = item as Autodesk.Windows.RibbonButton;
                baseItem.MinWidth = tMinWidth;
                baseItem.Id = "ID_PANEL2_CLOSE";
            }
            item = ribbon.FindItem("CustomCtrl_%CustomCtrl_%" + tabName + "%" + panelName2 + "%" + btnData6.Name, false);
            if (item != null)
            {
                Autodesk.Windows.RibbonButton baseItem = item as Autodesk.Windows.RibbonButton;
                baseItem.MinWidth = tMinWidth;
                baseItem.Id = "ID_PANEL2_SETFORMAT";
            }
            item = ribbon.FindItem("CustomCtrl_%CustomCtrl_%" + tabName + "%" + panelName2 + "%" + btnData7.Name, false);
            if (item != null)
            {
                Autodesk.Windows.RibbonButton baseItem = item as Autodesk.Windows.RibbonButton;
                baseItem.MinWidth = tMinWidth;
                baseItem.Id = "ID_PANEL2_ADJUST";
            }

            item = ribbon.FindItem("CustomCtrl_%CustomCtrl_%" + tabName + "%" + panelName3 + "%" + btnData8.Name, false);
            if (item != null)
            {
                Autodesk.Windows.RibbonButton baseItem = item as Autodesk.Windows.RibbonButton;
                baseItem.MinWidth = tMinWidth;
                baseItem.Id = "ID_PANEL3_TRAFO";
            }

            item = ribbon.FindItem("CustomCtrl_%CustomCtrl_%" + tabName + "%" + panelName3 + "%" + btnData9.Name, false);
            if (item != null)
            {
                Autodesk.Windows.RibbonButton baseItem = item as Autodesk.Windows.RibbonButton;
                baseItem.MinWidth = tMinWidth;
                baseItem.Id = "ID_PANEL3_CABINETS";
            }

            item = ribbon.FindItem("CustomCtrl_%CustomCtrl_%" + tabName + "%" + panelName4 + "%" + btnData11.Name, false);
            if (item != null)
            {
                Autodesk.Windows.RibbonButton baseItem = item as Autodesk.Windows.RibbonButton;
                baseItem.MinWidth = tMinWidth;
                baseItem.Id = "ID_PANEL4_EXPORT";
            }
            item = ribbon.FindItem("CustomCtrl_%CustomCtrl_%" + tabName + "%" + panelName4 + "%" + btnData12.Name, false);
            if (item != null)
            {
                Autodesk.Windows.RibbonButton baseItem = item as Autodesk.Windows.RibbonButton;
                baseItem.MinWidth = tMinWidth;
                baseItem.Id = "ID_PANEL4_IMPORT";
            }

            item = ribbon.FindItem("CustomCtrl_%CustomCtrl_%" + tabName + "%" + panelName5 + "%" + btnData13.Name, false);
            if (item != null)
            {
                Autodesk.Windows.RibbonButton baseItem = item as Autodesk.Windows.RibbonButton;
                baseItem.MinWidth = tMinWidth;
                baseItem.Id = "ID_PANEL5_EXPORT";
            }
            item = ribbon.FindItem("CustomCtrl_%CustomCtrl_%" + tabName + "%" + panelName5 + "%" + btnData14.Name, false);
            if (item != null)
            {
                Autodesk.Windows.RibbonButton baseItem = item as Autodesk.Windows.RibbonButton;
                baseItem.MinWidth = tMinWidth;
                baseItem.Id = "ID_PANEL5_IMPORT";
            }

            item = ribbon.FindItem("CustomCtrl_%CustomCtrl_%" + tabName + "%" + panelName6 + "%" + btnData16.Name, false);
            if (item != null)
            {
                Autodesk.Windows.RibbonButton baseItem = item as Autodesk.Windows.RibbonButton;
                baseItem.MinWidth = tMinWidth;
                baseItem.Id = "ID_PANEL6_INFO";
            }

            // Both gradient stops are LightGray, so this vertical brush from (0,0) to (0,1) paints
            // a flat light-gray title bar.
            LinearGradientBrush linearGradientBrush
                = new LinearGradientBrush();
            linearGradientBrush.StartPoint = new System.Windows.Point(0, 0);
            linearGradientBrush.EndPoint = new System.Windows.Point(0, 1);
            linearGradientBrush.GradientStops.Add(
            new GradientStop(System.Windows.Media.Colors.LightGray, 0.0));
            linearGradientBrush.GradientStops.Add(
                new GradientStop(System.Windows.Media.Colors.LightGray, 1));

            // Panels are matched by their Source.Name against the panel names above. The logo
            // panel gets the image background but no Tag, so its title is never translated.
            foreach (RibbonTab tab in ribbon.Tabs)
            {
                foreach (Autodesk.Windows.RibbonPanel panel in tab.Panels)
                {
                    if (panel.Source.Name == panelName0)
                    {
                        panel.CustomPanelTitleBarBackground = linearGradientBrush;
                        panel.CustomPanelBackground = imageBrush;
                    }
                    if (panel.Source.Name == panelName1)
                    {
                        // Each Tag starts with "ID_PANEL", which both names the panel's title
                        // message and lets LangRibbonRefresh go on to relabel that panel's items.
                        panel.Source.Tag = "ID_PANEL1_TITLE";
                        panel.CustomPanelTitleBarBackground = linearGradientBrush;
                    }
                    if (panel.Source.Name == panelName2)
                    {
                        panel.Source.Tag = "ID_PANEL2_TITLE";
                        panel.CustomPanelTitleBarBackground = linearGradientBrush;
                    }
                    if (panel.Source.Name == panelName3)
                    {
                        panel.Source.Tag = "ID_PANEL3_TITLE";
                        panel.CustomPanelTitleBarBackground = linearGradientBrush;
                    }
                    if (panel.Source.Name == panelName4)
                    {
                        panel.Source.Tag = "ID_PANEL4_TITLE";
                        panel.CustomPanelTitleBarBackground = linearGradientBrush;
                    }
                    if (panel.Source.Name == panelName5)
                    {
                        panel.Source.Tag = "ID_PANEL5_TITLE";
                        panel.CustomPanelTitleBarBackground = linearGradientBrush;
                    }
                    if (panel.Source.Name == panelName6)
                    {
                        panel.Source.Tag = "ID_PANEL6_TITLE";
                        panel.CustomPanelTitleBarBackground = linearGradientBrush;
                    }
                }
            }

        }

        /// <summary>
        /// Static state shared through the using static directive by App and by any code that
        /// imports Globals. Every field is created or set to its default when the class is first
        /// used.
        /// </summary>
        public class Globals
        {
            public static string PATHPLUS_VERSION = "1.0.3";
            public static string PATHPLUS_DATE = "2021.09.08";
            /// <summary>
            /// The single series table, filled by LoadSeries at startup.
            /// </summary>
            public static JALREZO_Series series = new JALREZO_Series();
            /// <summary>
            /// The single language table, filled by LoadLanguage before any ribbon text is looked
            /// up.
            /// </summary>
            public static JALREZO_Lang lang = new JALREZO_Lang();
            /// <summary>
            /// This is 1 only until LoadLanguage replaces it with the stored setting. Language
            /// numbers start at 1, as the combo box loop shows.
            /// </summary>
            public static int nLanguage = 1;
            /// <summary>
            /// Stays null until AddRibbonButtons finds the stacked buttons; it points to the second
            /// one, which shows the series name.
            /// </summary>
            public static PushButton TSeries = null;
            /// <summary>
            /// Stays null until AddRibbonButtons runs. LangRibbonRefresh writes its text, so the
            /// refresh must not run before then.
            /// </summary>
            public static PushButton Label_Series = null;

            /// <summary>
            /// A line object created once when Globals is first used and kept for the rest of the
            /// session.
            /// </summary>
            public static JALREZO_Line guLine = new JALREZO_Line();
        }
    }
}
