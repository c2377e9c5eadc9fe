/*
 * Builds the custom menus for the workbook's macros, in one of two forms chosen once in the
 * constructor. Older hosts get CommandBar popups added to the active menu bar; ribbon-capable
 * hosts get menu XML strings from the Ribbon* methods instead. Each CommandBar method returns
 * early in ribbon mode, and each Ribbon* method returns "" otherwise. Menu contents come from
 * RefSheet list iterators: menus, charts and configurations. The dashboard popup keeps its left
 * and right chart popups in _gDashMenuItemArray, so CreateDashboardMenuBar must fill that array
 * before SetDashboardMenuPanes or DashMenuSyncColumns can act. DashMenuSyncColumns builds the
 * popups itself when they are missing.
 */
using System;
using System.Reflection;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;

namespace WELRERIO.FuturePerfect.Mcro.Core
{
    public class MenuManagement
    {
        private const string Classname = "MenuManagement"; // This is used as our 'error classname' too, to save lots of typing
        /// <summary>
        /// RemoveMenuBar and ExposeDashMenu look up the top-level popups by these tag values, so
        /// the tags must stay equal to what CreateFPMenuBar and CreateDashboardMenuBar assign.
        /// </summary>
        private const string TagFpMenu = "FuturePerfect";
        private const string TagDashMenu = "FuturePerfectDashboard";
        private const string RibbonPropertyName = "RibbonObject";
        private Application App;
        /// <summary>
        /// Only slots 1 and 2 are filled: the left and right chart-selection popups. This matches
        /// the 1-based panel numbers used in chart tags and in the loop in DashMenuSyncColumns.
        /// Slot 0 stays null.
        /// </summary>
        private readonly CommandBarControl[] _gDashMenuItemArray = new CommandBarControl[3];
        /// <summary>
        /// Pane count the dashboard menu was last laid out for. CreateDashboardMenuBar sets it to
        /// 2, and SetDashboardMenuPanes compares it with the live pane count to skip unchanged
        /// layouts.
        /// </summary>
        private int _gDashMenuPanes;
        private bool _gUseRibbon;

        /// <summary>
        /// With a null application the error is reported and _gUseRibbon stays false. Ribbon mode
        /// needs both an Excel version of at least 12 and a product version of at least 7.02; for
        /// example, "14.0" with 7.01 keeps CommandBar menus.
        /// </summary>
        internal MenuManagement(Application a)
        {
            App = a;
            if (App == null)
                Common.FpcErrMsg(Classname, "", 1);
            else
            {
                if (System.Convert.ToDouble(App.Version) >= 12 && System.Convert.ToDouble(Globals.GProductVersion) >= 7.02)
                    _gUseRibbon = true;
            }
        }

        internal void RemoveFPMenuBar()
        {
            RemoveMenuBar(TagFpMenu);
        }

        /// <summary>
        /// FindControl returns one match per call, so the loop deletes and searches again until
        /// none is left. This also clears duplicates left by earlier builds. In ribbon mode there
        /// is no bar to clean.
        /// </summary>
        private void RemoveMenuBar(string tag)
        {
            if (_gUseRibbon)
                return;
            CommandBar cb = App.CommandBars.ActiveMenuBar;
            CommandBarControl cbc = cb.FindControl(Type.Missing, Type.Missing, tag, Type.Missing, Type.Missing);
            while (!ReferenceEquals(cbc, null))
            {
                cbc.Delete();
                cbc = cb.FindControl(Type.Missing, Type.Missing, tag, Type.Missing, Type.Missing);
            }
        }
        
        /// <summary>
        /// Scans top-level captions for "Window" (case-insensitive) and inserts the new popup at
        /// that control's 1-based Index, which places it just before that menu. If nothing matches,
        /// insertAt stays -1 and the popup is appended at the end. The final true makes the control
        /// temporary.
        /// </summary>
        private CommandBarControl AddMainMenuEntry(CommandBar mainMenu)
        {
            CommandBarControl p;
            CommandBarControl cbc;
            int insertAt = -1;
            foreach (CommandBarControl thisCbc in mainMenu.Controls)
            {
                cbc = thisCbc;
                if (cbc.Caption.IndexOf("Window", StringComparison.OrdinalIgnoreCase) == -1) continue;
                insertAt = cbc.Index;
                break;
            }

            if (insertAt > 0)
            {
                p = mainMenu.Controls.Add(MsoControlType.msoControlPopup, Type.Missing, Type.Missing, insertAt, true);
            }
            else
                p = mainMenu.Controls.Add(MsoControlType.msoControlPopup, Type.Missing, Type.Missing, Type.Missing, true);
            return p;
        }

        private string AddXMLSheetDivider(int i)
        {
            // The separator id carries the id of the button that follows it, which keeps every id
            // unique within one menu.
            return " <menuSeparator id=\"SheetSep" + System.Convert.ToString(i) + "\" />\r\n";
        }

        /// <summary>
        /// The name is XML-encoded twice, with different flags for label and tag. imageMso is
        /// written only when an image name was found, so buttons without a matching face id get no
        /// image attribute.
        /// </summary>
        private string AddXMLSheetEntry(ref string name, ref string image, ref int id)
        {
            string xml = " <button id=\"butSheet" + System.Convert.ToString(id) + "\"  label=\"" + Common.FpcXmlEncode(name, true) + "\"  tag=\"" + Common.FpcXmlEncode(name, false) + "\"  visible=\"true\"  onAction=\"FP_ribbonSelSheet\" ";
            if (!string.IsNullOrEmpty(image))
                xml = xml + " imageMso=\"" + image + "\" ";
            xml = xml + " /> \r\n";
            return xml;
        }

        /// <summary>
        /// Rebuilds the main popup from the menus list. The old popup is removed first, so if no
        /// list is defined the menu simply disappears. Each row can open a submenu, add a button,
        /// or both.
        /// </summary>
        internal void CreateFPMenuBar()
        {
            CommandBarControl pSub = null;
            CommandBarControl newItem;
            if (_gUseRibbon) return;
            CommandBar cb = App.CommandBars.ActiveMenuBar;
            RemoveFPMenuBar();
            RefSheet rSheet = new RefSheet(App);
            if (!rSheet.MenusListIsDefined()) return;
            CommandBarControl pParent = AddMainMenuEntry(cb);
            pParent.Caption = "Future &Perfect";
            pParent.Tag = TagFpMenu;
            pParent.Visible = true;
            rSheet.MenusListIteratorInit();
            while (rSheet.MenusListIteratorIsMore())
            {
                string item = rSheet.MenusListItem;
                string subItem = rSheet.MenusListSubItem;
                string macro = rSheet.MenusListMacroName;
                // A row with an item opens a submenu when it also has a sub-item or has no macro;
                // otherwise pSub is cleared and its button goes directly under the parent. Rows
                // with an empty item keep the previous pSub. So ("Reports","","") followed by
                // ("","Monthly","RunMonthly") puts Monthly inside Reports.
                if (item.Length > 0)
                {
                    pSub = null;
                    if (subItem.Length > 0 || macro.Length < 1)
                    {
                        pSub = ((CommandBarPopup)pParent).Controls.Add(MsoControlType.msoControlPopup, Type.Missing, Type.Missing, Type.Missing, true);
                        pSub.Caption = item;
                        pSub.Visible = true;
                    }
                }
                if (subItem.Length > 0 || macro.Length > 0)
                {
                    // With no open submenu the button attaches to the top-level popup. Its caption
                    // falls back to the item text when the sub-item is empty.
                    newItem = ((CommandBarPopup)(pSub ?? pParent)).Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
                    newItem.Caption = subItem.Length > 0 ? subItem : item;
                    newItem.Visible = true;
                    newItem.OnAction = macro;
                    // FaceId is assigned only for positive values, so zero or unset leaves the
                    // default face.
                    if (rSheet.MenusListFaceId > 0)
                        ((CommandBarButton)newItem).FaceId = rSheet.MenusListFaceId;
                }
                rSheet.MenusListIteratorNext();
            }
        }

        /// <summary>
        /// The popup is created hidden unless the active sheet carries the "D" flag; ExposeDashMenu
        /// toggles it later. If no sheet is found for "D", the popup stays empty and the array
        /// slots keep their previous values.
        /// </summary>
        internal void CreateDashboardMenuBar()
        {
            CommandBarControl pNew;
            if (_gUseRibbon) return;
            CommandBar cb = App.CommandBars.ActiveMenuBar;
            RemoveDashboardMenuBar();
            CommandBarControl pParent = AddMainMenuEntry(cb);
            pParent.Caption = "D&ashboard";
            pParent.Tag = TagDashMenu;
            pParent.Visible = false;
            if (Common.FpcIsSheetFlagged((Worksheet)App.ActiveSheet, "D"))
                pParent.Visible = true;

            Worksheet d = Common.FpcFindSheet(App, "D");
            if (d == null) return;
            pNew = ((CommandBarPopup)pParent).Controls.Add(MsoControlType.msoControlPopup, Type.Missing, Type.Missing, Type.Missing, true);
            pNew.Caption = "Left Chart Selection";
            pNew.Visible = true;
            // Stored so SetDashboardMenuPanes can rename this popup and DashMenuSyncColumns can
            // filter its buttons.
            _gDashMenuItemArray[1] = pNew;
            BuildChartListMenu(pNew, 1);

            pNew = ((CommandBarPopup)pParent).Controls.Add(MsoControlType.msoControlPopup, Type.Missing, Type.Missing, Type.Missing, true);
            pNew.Caption = "Right Chart Selection";
            pNew.Visible = true;
            _gDashMenuItemArray[2] = pNew;
            BuildChartListMenu(pNew, 2);
            _gDashMenuPanes = 2;

            pNew = ((CommandBarPopup)pParent).Controls.Add(MsoControlType.msoControlPopup, Type.Missing, Type.Missing, Type.Missing, true);
            pNew.Caption = "Dashboard Configuration";
            pNew.Visible = true;
            BuildConfigListMenu(pNew);
        }

        internal void RemoveDashboardMenuBar()
        {
            RemoveMenuBar(TagDashMenu);
        }

        /// <summary>
        /// Both chart popups must exist and the active sheet must be flagged "D". If reading the
        /// pane count throws, the stored value is used, which makes the method return unchanged.
        /// </summary>
        internal void SetDashboardMenuPanes()
        {
            if (_gUseRibbon) return;
            if (ReferenceEquals(_gDashMenuItemArray[1], null) || ReferenceEquals(_gDashMenuItemArray[2], null)) return;
            if (ReferenceEquals(_gDashMenuItemArray[1], null) || ReferenceEquals(_gDashMenuItemArray[2], null)) return;
        
            if (!Common.FpcIsSheetFlagged((Worksheet)App.ActiveSheet, "D"))
            {
                return;
            }

            int panes;
            try
            {
                panes = App.ActiveWindow.Panes.Count;
            }
            catch
            {
                panes = _gDashMenuPanes;
            }
            if (panes == _gDashMenuPanes) return;

            try
            {
                // Only one or two panes are handled. With one pane the right popup is hidden and
                // the left one is renamed; other counts leave the menu and _gDashMenuPanes as they
                // are, so the check repeats on the next call.
                switch (panes)
                {
                    case 1:
                        _gDashMenuItemArray[2].Visible = false;
                        _gDashMenuItemArray[1].Caption = "Chart Selection";
                        _gDashMenuPanes = 1;
                        break;
                    case 2:
                        _gDashMenuItemArray[2].Visible = true;
                        _gDashMenuItemArray[1].Caption = "Left Chart Selection";
                        _gDashMenuPanes = 2;
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Produces the ribbon XML for the menus list using the same row rules as CreateFPMenuBar.
        /// Ids count up from 1 and advance only when a button is emitted.
        /// </summary>
        internal string RibbonBuildSheetsButton()
        {
            string xml;
            RefSheet rd;
            int id;
            string name;
            string image;
            bool divider = false;
            bool grouped = false;
            string results = "";
            if (!_gUseRibbon) return results;
            id = 1;
            rd = new RefSheet(App);
            int[] faceIds = new int[100];
            string[] images = new string[100];
            // FaceIdListGet fills parallel arrays of face ids and image names and returns how many
            // entries are valid. The loop below searches them linearly, and the last match wins.
            int imageCount = rd.FaceIdListGet(ref faceIds, ref images);

            xml = "<menu xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\" > \r\n";
            if (rd.MenusListIsDefined())
            {
                rd.MenusListIteratorInit();
                while (rd.MenusListIteratorIsMore())
                {
                    if (rd.MenusListItem.Length > 0)
                    {
                        // A separator goes before the first button of a group row, and before the
                        // first button after a group ends, but never before the very first button
                        // (id > 1). Trace: ("A","",""), then ("","A1","m1"), then ("B","","mB"). A
                        // sets grouped to true with no divider because id is 1. A1 becomes
                        // butSheet1. B turns grouped off with id 2, so SheetSep2 precedes
                        // butSheet2.
                        bool group = rd.MenusListSubItem.Length > 0 || rd.MenusListMacroName.Length < 1;
                        if (group || grouped)
                            divider = id > 1;
                        grouped = group;
                    }
                    if (rd.MenusListSubItem.Length > 0 || rd.MenusListMacroName.Length > 0)
                    {
                        name = rd.MenusListSubItem.Length > 0 ? rd.MenusListSubItem : rd.MenusListItem;
                        image = "";
                        for (int i = 0; i < imageCount; i++)
                        {
                            if (faceIds[i] == rd.MenusListFaceId)
                                image = images[i];
                        }
                        if (divider)
                            xml += AddXMLSheetDivider(id);
                        // The divider flag is cleared after each emitted button, so a flag set on
                        // a group row applies only to that group's first button.
                        divider = false;
                        xml += AddXMLSheetEntry(ref name, ref image, ref id);
                        id++;
                    }
                    rd.MenusListIteratorNext();
                }
            }
            xml += " </menu>\r\n";
            results = xml;
            return results;
        }

        /// <summary>
        /// Lists the charts for one ribbon panel. Panel 1 takes chart columns left of the
        /// configuration's divider column and panel 2 takes the rest; a divider of 0 shows every
        /// chart in both. Example: divider 5, charts in columns 3, 3 and 6, panel 1 lists the two
        /// charts in column 3.
        /// </summary>
        internal string RibbonBuildChartsButton(int panel)
        {
            Worksheet d;
            string xml;
            RefSheet rd;
            int dc;
            int lastdc;
            int id;
            string name;
            string ps;
            string tag;
            string results = "";
            if (!_gUseRibbon) return results;
            d = Common.FpcFindSheet(App, "D");
            ps = System.Convert.ToString(panel);
            id = 1;
            rd = new RefSheet(App);
            int DividerColumn = rd.GetConfigurationDividerInputColumn(rd.GetActiveConfiguration());

            xml = "<menu xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\" > \r\n";
            if (rd.ChartsListIsDefined() && d != null)
            {
                rd.ChartsListIteratorInit();
                lastdc = 0;
                while (rd.ChartsListIteratorIsMore())
                {
                    dc = rd.ChartsColumn;
                    // Charts in hidden dashboard columns are skipped and do not update lastdc.
                    // Visible charts update lastdc even when this panel does not list them.
                    if (!d.Columns[dc, Type.Missing].Hidden)
                    {
                        bool lgShow = false;

                        if (panel == 1 && dc < DividerColumn)
                            lgShow = true;
                        else if (panel == 2 && dc >= DividerColumn)
                            lgShow = true;

                        if (DividerColumn == 0)
                            lgShow = true;

                        if (lgShow)
                        {
                            name = rd.ChartsTitle;
                            tag = ps + "_" + dc;
                            // A separator appears when the column changes from the previous
                            // visible chart. lastdc starts at 0, so no separator precedes the
                            // first entry.
                            if (lastdc != dc &&  lastdc != 0)
                                xml += AddXMLChartDivider(dc, ps);
                            xml += AddXMLChartEntry(name, tag, ps, id);
                            id++;
                        }
                        lastdc = dc;
                    }
                    rd.ChartsListIteratorNext();
                }
            }
            xml += " </menu>\r\n";
            results = xml;
            return results;
        }

        private string AddXMLChartDivider(int i, string pan)
        {
            // The id joins the panel string and column number, e.g. panel 1, column 12 gives
            // "ChartSep112".
            return " <menuSeparator id=\"ChartSep" + pan + System.Convert.ToString(i) + "\" />\r\n";
        }

        private string AddXMLChartEntry(string name, string tag,string pan, int id)
        {
            // The tag is built by the caller from digits and "_" (e.g. "2_7") and is written as
            // given; only the label is encoded.
            return " <button id=\"butChart" + pan + System.Convert.ToString(id) + "\"  label=\"" + Common.FpcXmlEncode(name, true) + "\"  tag=\"" + tag + "\"  visible=\"true\"  onAction=\"FP_ribbonSelChart\" /> \r\n";
        }

        /// <summary>
        /// Order is fixed: "Show all dashboard columns" with tag "0", then each configuration, then
        /// "Maintain configurations" after a group line. A configuration with the show-all name
        /// (compared case-insensitively) is skipped so it is not listed twice. Nothing is added
        /// when no configuration list is defined.
        /// </summary>
        private void BuildConfigListMenu(CommandBarControl MBar)
        {
            if (_gUseRibbon) return;
            CommandBarControl newItem;
            RefSheet rSheet = new RefSheet(App);
            if (!rSheet.ConfigsListIsDefined()) return;
            newItem = ((CommandBarPopup)MBar).Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
            newItem.Caption = "Show all dashboard columns";
            newItem.Visible = true;
            newItem.OnAction = "FP_menuSelConfig";
            newItem.Tag = "0";
            rSheet.ConfigsListIteratorInit();
            while (rSheet.ConfigsListIteratorIsMore())
            {
                if (!rSheet.ConfigsName.Equals("Show all dashboard columns", StringComparison.OrdinalIgnoreCase))
                {
                    // The button tag holds the configuration number as text, and the same
                    // "FP_menuSelConfig" action serves every entry.
                    string tag = System.Convert.ToString(rSheet.ConfigsNum);
                    string menu = rSheet.ConfigsName;
                    newItem = ((CommandBarPopup)MBar).Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
                    newItem.Caption = menu;
                    newItem.Visible = true;
                    newItem.OnAction = "FP_menuSelConfig";
                    newItem.Tag = tag;
                }
                rSheet.ConfigsListIteratorNext();
            }
            newItem = ((CommandBarPopup)MBar).Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
            newItem.Caption = "Maintain configurations";
            newItem.Visible = true;
            newItem.BeginGroup = true;
            newItem.OnAction = "FP_DashboardConfigure";
            newItem.Tag = "0";
        }

        /// <summary>
        /// Same order as BuildConfigListMenu but without the maintain entry. The show-all button is
        /// always butConfig1 with tag "0", and it is emitted even when no configuration list is
        /// defined.
        /// </summary>
        internal string RibbonBuildConfigsButton()
        {
            string xml;
            RefSheet rd;
            int id;
            string name;
            string tag;
            string results = "";
            if (!_gUseRibbon) return results;
            id = 1;
            rd = new RefSheet(App);
            xml = "<menu xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\" > \r\n";
            xml += AddXMLConfigEntry("Show all dashboard columns", System.Convert.ToString(0), id);
            id++;
            if (rd.ConfigsListIsDefined())
            {
                rd.ConfigsListIteratorInit();
                while (rd.ConfigsListIteratorIsMore())
                {
                     
                    if (!rd.ConfigsName.Equals("Show all dashboard columns", StringComparison.OrdinalIgnoreCase))
                    {
                        tag = System.Convert.ToString(rd.ConfigsNum);
                        name = rd.ConfigsName;
                        xml += AddXMLConfigEntry(name, tag, id);
                        id++;
                    }
                    rd.ConfigsListIteratorNext();
                }
            }
            xml += " </menu>\r\n";
            results = xml;
            return results;
        }

        private string AddXMLConfigEntry(string name, string tag, int id)
        {
            return " <button id=\"butConfig" + System.Convert.ToString(id) + "\"  label=\"" + Common.FpcXmlEncode(name, true) + "\"  tag=\"" + tag + "\"  visible=\"true\"  onAction=\"FP_ribbonSelConfig\" /> \r\n";
        }

        /// <summary>
        /// Adds a button for every chart without checking column visibility; DashMenuSyncColumns
        /// hides buttons afterwards. Tags have the form "panel:column", e.g. "1:4", which
        /// DashMenuSyncColumns splits at the colon. BeginGroup marks each change of column. Since
        /// lastdc starts at 0, the first button is grouped whenever its column is nonzero.
        /// </summary>
        private void BuildChartListMenu(CommandBarControl MBar, int panel)
        {
            CommandBarControl newItem;
            RefSheet rSheet;
            int dc, lastdc=0;
            string tag;
            string menu;
            bool lBegin = false;
            rSheet = new RefSheet(App);
            if (rSheet.ChartsListIsDefined())
            {
                rSheet.ChartsListIteratorInit();
                lastdc = 0;
                while (rSheet.ChartsListIteratorIsMore())
                {
                    dc = rSheet.ChartsColumn;
                    menu = rSheet.ChartsTitle;
                    tag = panel + ":" + dc;
                    if (lastdc != dc)
                        lBegin = true;
                    newItem = ((CommandBarPopup)MBar).Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
                    newItem.OnAction = "FP_menuSelChart";
                    newItem.Caption = menu;
                    newItem.BeginGroup = lBegin;
                    newItem.Tag = tag;
                    lBegin = false;
                    lastdc = dc;
                    rSheet.ChartsListIteratorNext();
                }
            }
           
        }

        internal void SelectConfig(int cparam= 0)
        {
            Worksheet dashSheet, activeSheet;
            Dashboard rDash;
            RefSheet rSheet;
            int pSel;
            int maxDCol = 0;
            int i, j, p;
            bool ScrUpdate = App.ScreenUpdating;
            bool lgChange;
            bool lUnprotect;
            // The sign of cparam selects the mode. A positive value applies that configuration
            // quietly. Zero or a negative value applies configuration -cparam, suspends screen
            // updating, and finishes on cell B2 of the dashboard. Example: -3 applies
            // configuration 3 with activation; 0 shows all columns with activation.
            if (cparam > 0)
            {
                p = cparam;
                lgChange = false;
            }
            else
            {
                p = -cparam;
                lgChange = true;
            }
            activeSheet = (Worksheet)App.ActiveSheet;
            dashSheet = Common.FpcFindSheet(App, "D");
            if (ReferenceEquals(dashSheet, null)) return;   
            if (lgChange) App.ScreenUpdating = false;
            rSheet = new RefSheet(App);
            // pSel is the last chart column; maxDCol will end as the rightmost visible column not
            // past it, and panes are scrolled back to it.
            pSel = rSheet.ChartsListLastChartColumn;
            rSheet.SetConfigurationStatusToActive(p);
            // Re-activates the sheet that was active on entry before the dashboard sheet is
            // unprotected and edited.
            activeSheet.Activate();            
            // RetrieveColumnConfig fills one visibility flag per configuration number, so cprop[p]
            // reports whether column i belongs to configuration p.
            bool[] cprop = new bool[10];
            lUnprotect = Common.FpcUnprotectSheet(dashSheet);

            rDash = new Dashboard(App);
            // Column 1 is never hidden or shown here; the loop starts at column 2.
            for (i = 2; i <= rDash.DashboardColumnCount; i++)
            {
                rDash.RetrieveColumnConfig(i, ref cprop);
                if (p == 0)
                {
                    dashSheet.Columns[i].Hidden = false;
                }
                else if (cprop[p])    //visible panel p
                {
                    dashSheet.Columns[i].Hidden = false;
                    if (i<=pSel) 
                        maxDCol = i;
                }
                else
                {
                    dashSheet.Columns[i].Hidden = true;
                }
            }

            // Passing back the unprotect result keeps the sheet's protection as it was on entry.
            Common.FpcProtectSheet(dashSheet, pro: lUnprotect);
            // Chart menu entries are refreshed to match the column visibility just applied.
            DashMenuSyncColumns();
            if (activeSheet.Name == dashSheet.Name)
            {
                if (maxDCol > 0)
                {
                    for (j = 1; j <= App.ActiveWindow.Panes.Count; j++)
                    {
                        // ScrollColumn is the leftmost column of a pane. A pane scrolled past the
                        // last visible chart column is moved back to it, so that column is in
                        // view.
                        if (App.ActiveWindow.Panes[j].ScrollColumn > maxDCol)
                        {
                            App.ActiveWindow.Panes[j].ScrollColumn = maxDCol;
                        }
                    }
                }
            }
            if (lgChange)
            {
                dashSheet.Activate();
                dashSheet.Cells[2, 2].Activate();
            }
            // Restores the screen-updating state captured on entry, including when lgChange turned
            // it off.
            App.ScreenUpdating = ScrUpdate;
        }

        /// <summary>
        /// Shows or hides the top-level dashboard popup found by tag. Showing it also re-lays out
        /// the chart popups for the current pane count; if the popup was never built,
        /// SetDashboardMenuPanes returns at its null check.
        /// </summary>
        internal void ExposeDashMenu(bool makeVisible)
        {
            if (_gUseRibbon) return;
            CommandBarControl MfpD = App.CommandBars.ActiveMenuBar.FindControl(Type.Missing, Type.Missing, TagDashMenu, Type.Missing, Type.Missing);

            if (!ReferenceEquals(MfpD, null))
            {
                MfpD.Visible = makeVisible;
            }
            if (makeVisible) SetDashboardMenuPanes();
        }

        /// <summary>
        /// Hides chart buttons whose dashboard column is hidden. Missing popups are rebuilt first.
        /// </summary>
        private void DashMenuSyncColumns()
        {
            if (_gUseRibbon) return;
            if (ReferenceEquals(_gDashMenuItemArray[1], null) || ReferenceEquals(_gDashMenuItemArray[2], null))
            {
                CreateDashboardMenuBar();
            }
            if (ReferenceEquals(_gDashMenuItemArray[1], null) || ReferenceEquals(_gDashMenuItemArray[2], null))
            {
                CreateDashboardMenuBar();
            }
            CommandBarControl ctl;
            Worksheet d = Common.FpcFindSheet(App, "D");
            if (d == null) return;

            int p, i, l;
            string s;

            // Indexed from 1 to the used-range column count. A column counts as hidden when
            // flagged Hidden or when its width rounds to 0. Slot 0 is never set and stays false.
            bool[] colVisible = new bool[d.UsedRange.Columns.Count + 1];
            for (i = 1; i <= d.UsedRange.Columns.Count; i++)
            {
                var pwidth = System.Convert.ToInt32(d.Columns[i].Width);
                if (d.Columns[i].Hidden || pwidth == 0)
                {
                    colVisible[i] = false;
                }
                else
                {
                    colVisible[i] = true;
                }
            }
            for (p = 1; p <= 2; p++)
            {
                foreach (CommandBarControl cs in ((CommandBarPopup)_gDashMenuItemArray[p]).Controls)
                {
                    ctl = cs;
                    s = ctl.Tag;
                    // A tag such as "2:6" gives l = 6, so the button follows column 6. A tag
                    // without a colon maps to slot 0 and the button is hidden.
                    i = s.IndexOf(":", StringComparison.OrdinalIgnoreCase);
                    if (i >= 0)
                        int.TryParse(s.Substring(i + 1), out l); 
                    else
                        l = 0;
                    ctl.Visible = colVisible[l];    
                }
            }
        }

        internal bool IsDashActiveSheet()
        {
            return Common.FpcIsSheetFlagged((Worksheet)App.ActiveSheet, "D");
        }
    }
}
