/*
 * Builds a partial AutoCAD customization file from a text script when the ARMCUI command runs,
 * then swaps it into the running session. ArmCUIMain first sets the paths (InitMembers) and reads
 * the script into the shared line array (LoadScript). ExecuteScript then turns each menu line into
 * a pull-down item and each tool line into a toolbar button plus a ribbon button, and saves the
 * result as a .cuix next to the assembly. ReloadPartialCUIFile unloads older menu groups and loads
 * the new file through command calls. The static fields carry state between these steps, so they
 * must run in that order.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Customization;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

namespace MSCUI_13
{
    public class MyCommands
    {
        /* POSTAVKE */
        static string dirArmCAD; // samo ime foldera u kojem se nalazi application
        static string keyArmCAD; // za postavke registry kljuca

        /// <summary>
        /// Folder holding the executing assembly; the .cuix, the script and the images folder are
        /// all resolved against it.
        /// </summary>
        static string myCuiDir;
        /// <summary>
        /// Output path of the built customization file; demo mode switches to a different file
        /// name.
        /// </summary>
        static string myCuiFile;
        /// <summary>
        /// Script read by LoadScript, one menu or tool entry per line.
        /// </summary>
        static string myScriptFile;
        /// <summary>
        /// Caption of the top pull-down menu and of its macro group.
        /// </summary>
        static string strArmCADMenuName;

        /// <summary>
        /// Editor of the document active when ARMCUI ran; used to report progress and errors.
        /// </summary>
        static Editor ed;
        /// <summary>
        /// Script lines filled by LoadScript; only the first nLines entries are valid.
        /// </summary>
        static string[] line;
        static int nLines;
        /// <summary>
        /// Capacity of the line array; a script with more lines than this makes LoadScript throw,
        /// and ArmCUIMain prints the exception.
        /// </summary>
        const int maxlines = 1000;

        /// <summary>
        /// Selects demo names throughout: the .cuix file, menu group, menu alias, element ID,
        /// ribbon tab and the suffix length trimmed from toolbar names.
        /// </summary>
        static bool bDemo = false;
        #region LISP funkcije

        // Declare the C function we're going to call through P/Invoke
        [DllImport("accore.dll", CharSet = CharSet.Ansi,
        ExactSpelling = false, CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "acedCmd")]
        extern static private int acedCmd(System.IntPtr vlist);

        #endregion


        /// <summary>
        /// Entry command: any failure in the three steps, such as a missing script file, is caught
        /// and written to the command line instead of escaping to AutoCAD.
        /// </summary>
        [CommandMethod("ARMCUI")]
        public static void ArmCUIMain()
        {
            ed = Application.DocumentManager.MdiActiveDocument.Editor;
            ed.WriteMessage("Building ArmCAD7 menu\n");
            try
            {
                // Order matters: LoadScript needs myScriptFile from InitMembers, and ExecuteScript
                // reads the lines LoadScript stored.
                InitMembers();
                LoadScript();
                ExecuteScript();
            }
            catch (System.Exception e)
            {
                ed.WriteMessage(e.ToString());
            }
        }

        static void InitMembers()
        {
            myCuiDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Keeps the text after the last backslash, e.g. D:\Tools\ArmCAD7 gives ArmCAD7.
            dirArmCAD = myCuiDir.Substring(myCuiDir.LastIndexOf("\\") + 1);
            // Per-user registry key named after that folder.
            keyArmCAD = "HKEY_CURRENT_USER\\SOFTWARE\\Cylarex\\" + dirArmCAD;
            if (bDemo)
                myCuiFile = myCuiDir + "\\ArmCAD7Demo.cuix";
            else
                myCuiFile = myCuiDir + "\\ArmCAD7.cuix";
            myScriptFile = myCuiDir + "\\ArmCUIScript.txt";
            strArmCADMenuName = "ArmCAD";
            if (bDemo)
                strArmCADMenuName += " Demo";
            if (!Directory.Exists(myCuiDir))
                Directory.CreateDirectory(myCuiDir);

        }

        static void LoadScript()
        {
            // Allocates a fresh array each run, so lines from a previous ARMCUI call never linger.
            line = new string[maxlines];
            FileStream f = File.Open(myScriptFile, FileMode.Open);
            // Reads the script as UTF-16 little-endian text unless a byte order mark says
            // otherwise.
            StreamReader s = new StreamReader(f, System.Text.Encoding.Unicode);

            nLines = 0;
            // Reads until Peek reports end of stream; nLines ends as the count of stored lines.
            while (s.Peek() >= 0)
            {
                line[nLines++] = s.ReadLine();
            }
            f.Close();
        }

        /// <summary>
        /// Splits on '|' into strArr and returns the field count; consecutive bars give empty
        /// fields, e.g. "tool|A||B" yields tool, A, an empty field and B and returns 4. A bar at
        /// index 0 would not split, but script lines start with a keyword.
        /// </summary>
        static int SplitString(string strLine, string[] strArr)
        {
            int j = 0;

            int prev = 0;
            int i = strLine.IndexOf("|", 0);
            while (i > 0)
            {
                strArr[j++] = strLine.Substring(prev, i - prev);
                prev = i + 1;
                i = strLine.IndexOf("|", prev);
            }
            // The text after the last bar, possibly empty, is always the final field.
            strArr[j++] = strLine.Substring(prev);
            return j;
        }

        static void ExecuteScript()
        {
            // Opens the main customization file named by MENUNAME; its menu group supplies the
            // index passed to PopMenuRef.
            CustomizationSection curCuiSection = new CustomizationSection((string)Application.GetSystemVariable("MENUNAME") + ".cuix");
            StringCollection partialCUIs = curCuiSection.PartialCuiFiles; // nepotreban segment koda

            // New, empty section that receives every generated element and is saved as the partial
            // .cuix.
            CustomizationSection maCuiSection = new CustomizationSection();
            maCuiSection.MenuGroupName = "ARMCAD7";
            if (bDemo)
                maCuiSection.MenuGroupName += "DEMO";
            // Macro group owning every menu macro created by AddMenuItem.
            MacroGroup ArmCADmg = new MacroGroup(strArmCADMenuName, maCuiSection.MenuGroup);
            StringCollection menuAliases = new StringCollection();
            string idArmCAD;
            if (bDemo)
            {
                menuAliases.Add("POP16");
                idArmCAD = "ID_ArmCAD_Demo";
            }
            else
            {
                menuAliases.Add("POP15");
                idArmCAD = "ID_ArmCAD";
            }
            // Top-level pull-down; submenus are attached to it through PopMenuRef, and items with
            // an empty menu name go straight into it.
            PopMenu pmArmCAD = new PopMenu(strArmCADMenuName, menuAliases, idArmCAD, maCuiSection.MenuGroup);
            // Postavke za ribbon
            RibbonRoot rR = maCuiSection.MenuGroup.RibbonRoot;
            RibbonPanelSourceCollection rpsc = rR.RibbonPanelSources;
            // Single ribbon tab; each finished panel is linked to it by a
            // RibbonPanelSourceReference.
            RibbonTabSource rts = new RibbonTabSource(rR);
            rts.Name = "ArmCAD";
            rts.Text = "ArmCAD";
            if (bDemo)
            {
                rts.Name += " Demo";
                rts.Text += " Demo";
            }
            rR.RibbonTabSources.Add(rts);
            int i;
            // Shared field buffer for SplitString, reused on every line.
            string[] strItems = new string[10];
            // Names of the submenu and toolbar from earlier lines; a change starts a new submenu
            // or toolbar.
            string strLocPopMenuName = "";
            string strLocToolbarName = "";
            PopMenu pm = null;
            Toolbar tb = null;
            RibbonPanelSource ribPanelSource = null;
            RibbonRow ribRow = null;
            RibbonRowPanel ribRowPanel = null;
            // Position for the next floating toolbar; CreateToolbar advances it.
            int xCoord = 40, yCoord = 200;
            // Position of the next ribbon button within its three-button column, cycling 0, 1, 2.
            int num = 0; // za broj dugmadi u redu ribbon panela
            // Set by a toolbar separator line; adds a ribbon separator after the column in
            // progress when that column is closed.
            bool bNeedSeparator = false;
            for (i = 0; i < nLines; i++)
            {
                // Menu lines have seven fields: keyword, submenu name, title, shortcut shown in
                // the label, command, tag and image name. Lines with another count, or starting
                // with neither keyword, are skipped.
                if (line[i].StartsWith("menu"))
                {
                    if (SplitString(line[i], strItems) == 7)
                    {
                        string strMenuName = strItems[1];
                        string strTitle = strItems[2];
                        string strInputCmd = strItems[3];
                        string strName = strItems[4];
                        string strTag = strItems[5];
                        string strSmallImg = strItems[6];
                        // A new submenu starts when the name changes or the previous name was
                        // empty, so only consecutive lines share a submenu; the finished one is
                        // first attached under pmArmCAD. An empty name leaves pm null so items go
                        // to the top menu.
                        if (strLocPopMenuName != strMenuName || strLocPopMenuName == "")
                        {
                            if (pm != null)
                                new PopMenuRef(pm, pmArmCAD, curCuiSection.MenuGroup.PopMenus.IndexOf(pmArmCAD));
                            if (strMenuName != "")
                            {
                                pm = new PopMenu(strMenuName, null, null, maCuiSection.MenuGroup);
                            }
                            else
                                pm = null;
                        }
                        strLocPopMenuName = strMenuName;
                        // pomocne crte
                        if (strTitle.Length < 2)
                        {
                            // A title shorter than two characters makes a separator, in the top
                            // menu or in the current submenu.
                            if (strMenuName == "")
                                new PopMenuItem(pmArmCAD, -1);
                            else
                                new PopMenuItem(pm, -1);
                        }
                        else if (strMenuName == "")
                            AddMenuItem(strTitle, strInputCmd, strName, strTag, strSmallImg, ArmCADmg, pmArmCAD);
                        else
                            AddMenuItem(strTitle, strInputCmd, strName, strTag, strSmallImg, ArmCADmg, pm);

                    }

                }
                else if (line[i].StartsWith("tool"))
                {
                    // Tool lines have six fields: keyword, toolbar name, macro ID, button name,
                    // tooltip and ribbon text; lines with an empty toolbar name are ignored.
                    if (SplitString(line[i], strItems) == 6)
                    {
                        string strToolbarName = strItems[1];
                        string strMacroID = strItems[2];
                        string strTitle = strItems[3];
                        string strTooltip = strItems[4];
                        string strRibbonText = strItems[5];
                        if (strToolbarName == "")
                            continue;
                        // A new toolbar name closes the previous ribbon panel: its last column and
                        // any pending separator are added, the panel is registered and referenced
                        // from the tab as ID_Panel_ plus the previous toolbar name, then a fresh
                        // panel and row start.
                        if (strLocToolbarName != strToolbarName)
                        {
                            // Takodje treba napraviti novi Ribbon Panel i Row
                            tb = CreateToolbar(strToolbarName, maCuiSection, ref xCoord, ref yCoord);
                            num = 0;
                            if (ribPanelSource != null)
                            {
                                // Item zavrsi u Row-u i Panel-u
                                if (ribRowPanel != null)
                                {
                                    ribRow.Items.Add(ribRowPanel);
                                    ribRowPanel = null;
                                    if (bNeedSeparator)
                                        AddRibbonSeparator(ribRow, ribPanelSource);
                                    bNeedSeparator = false;
                                }
                                rpsc.Add(ribPanelSource);

                                RibbonPanelSourceReference rpsr = new RibbonPanelSourceReference(rts);
                                rpsr.PanelId = ribPanelSource.ElementID;
                                rpsr.ElementID = "ID_Panel_" + strLocToolbarName;
                                rts.Items.Add(rpsr);
                            }
                            ribPanelSource = new RibbonPanelSource(rR);
                            // Panel title drops the last 9 characters of the toolbar name, or 14
                            // in demo mode; e.g. a 20-character name gives an 11-character title.
                            ribPanelSource.Text = strToolbarName.Substring(0, strToolbarName.Length - (bDemo ? 14 : 9));
                            ribRow = new RibbonRow(ribPanelSource);
                            ribPanelSource.Items.Add(ribRow);
                        }
                        strLocToolbarName = strToolbarName;
                        // Short titles add a toolbar separator and defer the ribbon separator
                        // until the current column closes.
                        if (strTitle.Length < 2)
                        {
                            new ToolbarButton(tb, -1);
                            bNeedSeparator = true;
                        }
                        else
                        {
                            // The same macro appears twice: as a toolbar button and as a text-only
                            // ribbon button.
                            AddToolbarItem(strTitle, strMacroID, strTooltip, tb);
                            // za ribbon
                            if (num == 0)
                            {
                                // Buttons stack three to a column: five buttons give columns of
                                // three and two, since num returns to 0 after the third, and the
                                // fourth adds the finished RibbonRowPanel to the row and opens a
                                // new one.
                                if (ribRowPanel != null)
                                {
                                    ribRow.Items.Add(ribRowPanel);
                                    if (bNeedSeparator)
                                        AddRibbonSeparator(ribRow, ribPanelSource);
                                    bNeedSeparator = false;
                                }
                                ribRowPanel = new RibbonRowPanel(ribRow);
                            }
                            AddRibbonButtonToPanel(ribRowPanel, RibbonButtonStyle.TextOnly, strRibbonText, strMacroID);
                            if ((++num) == 3)
                                num = 0;
                        }

                    }
                }
            }
            // After the loop, no name change has closed the last submenu and the last ribbon
            // panel, so they are attached here the same way.
            if (pm != null)
                new PopMenuRef(pm, pmArmCAD, curCuiSection.MenuGroup.PopMenus.IndexOf(pmArmCAD));
            // Treba dodati i Row panel i Source panel na odg. liste
            if (ribRowPanel != null)
                ribRow.Items.Add(ribRowPanel);
            rpsc.Add(ribPanelSource);

            RibbonPanelSourceReference rpsr1 = new RibbonPanelSourceReference(rts);
            rpsr1.PanelId = ribPanelSource.ElementID;
            rpsr1.ElementID = "ID_Panel_" + strLocToolbarName;
            rts.Items.Add(rpsr1);
            // Writes the section to the .cuix path; loading happens separately in
            // ReloadPartialCUIFile.
            maCuiSection.SaveAs(myCuiFile);
            ReloadPartialCUIFile();

        }

        /// <summary>
        /// Creates a menu macro that runs the command after ^C^C, which cancels any active command,
        /// and appends it to pm with a label made of the title, two tabs and the shortcut in
        /// parentheses. One image file serves as both the small and the large image when a name is
        /// given.
        /// </summary>
        static void AddMenuItem(string strNaziv, string strCmd, string strCmndDugackiNaziv, string strTag, string strImg, MacroGroup mg, PopMenu pm)
        {
            string MacroEscape = "^C^C";
            string strIme = strNaziv + "\t\t(" + strCmd + ")";
            MenuMacro mnMacro = new MenuMacro(mg, strNaziv, MacroEscape + strCmndDugackiNaziv, strTag);
            PopMenuItem pmItem = new PopMenuItem(mnMacro, strIme, pm, -1);
            if (strImg.Length > 0)
            {
                pmItem.MenuMacroReference.macro.SmallImage = myCuiDir + "\\images\\" + strImg + ".png";
                pmItem.MenuMacroReference.macro.LargeImage = myCuiDir + "\\images\\" + strImg + ".png";
            }
        }

        /// <summary>
        /// Same as the other overload but with separate small and large image names; the large one
        /// is set only when the small name is non-empty.
        /// </summary>
        static void AddMenuItem(string strNaziv, string strCmd, string strCmndDugackiNaziv, string strTag, string strImgSmall, string strImgLarge, MacroGroup mg, PopMenu pm)
        {
            string MacroEscape = "^C^C";
            string strIme = strNaziv + "\t\t(" + strCmd + ")";
            MenuMacro mnMacro = new MenuMacro(mg, strNaziv, MacroEscape + strCmndDugackiNaziv, strTag);
            PopMenuItem pmItem = new PopMenuItem(mnMacro, strIme, pm, -1);
            if (strImgSmall.Length > 0)
            {
                pmItem.MenuMacroReference.macro.SmallImage = myCuiDir + "\\images\\" + strImgSmall + ".png";
                pmItem.MenuMacroReference.macro.LargeImage = myCuiDir + "\\images\\" + strImgLarge + ".png";
            }
        }

        /// <summary>
        /// Creates a visible floating toolbar at x, y and moves the next position by 16 and 24;
        /// from 40,200 the second toolbar lands at 56,224.
        /// </summary>
        static Toolbar CreateToolbar(string strNaziv, CustomizationSection pcs, ref int x, ref int y)
        {
            Toolbar tbCustom = new Toolbar(pcs.MenuGroup);
            tbCustom.ToolbarOrient = ToolbarOrient.floating;
            tbCustom.ToolbarVisible = ToolbarVisible.show;
            tbCustom.Name = strNaziv;
            tbCustom.XCoordinate = x; x += 16;
            tbCustom.YCoordinate = y; y += 24;

            return tbCustom;
        }

        /// <summary>
        /// Appends a button that runs the macro whose ID is strTag, then sets that macro's basic
        /// tooltip and marks the tooltip as changed. Macros created here take their IDs from the
        /// tag field of menu lines.
        /// </summary>
        static void AddToolbarItem(string strNaziv, string strTag, string strTooltip, Toolbar tb)
        {
            ToolbarButton tbCmd = new ToolbarButton(tb, -1);
            tbCmd.Name = strNaziv;
            tbCmd.MacroID = strTag;
            Autodesk.AutoCAD.Customization.ToolTip TTip = tbCmd.MenuMacroReference.macro.ToolTip;
            TTip.HasBasicContent = true;
            TTip.BasicContent = strTooltip;
            TTip.SetIsModified();
        }

        /// <summary>
        /// Adds a single button directly to a row, unlike AddRibbonButtonToPanel.
        /// </summary>
        static void AddRibbonButtonToRow(RibbonRow ribRow, RibbonButtonStyle style, string strNaziv, string strTag)
        {
            RibbonCommandButton rbButton = new RibbonCommandButton(ribRow);
            rbButton.Text = strNaziv;
            rbButton.MacroID = strTag;
            rbButton.ButtonStyle = style;
            ribRow.Items.Add(rbButton);
        }

        /// <summary>
        /// Wraps the button in its own row inside the row panel, so each call adds one line to the
        /// stacked column.
        /// </summary>
        static void AddRibbonButtonToPanel(RibbonRowPanel rowPanel, RibbonButtonStyle style, string strNaziv, string strTag)
        {
            RibbonRow ribRow = new RibbonRow(rowPanel);
            RibbonCommandButton rbButton = new RibbonCommandButton(ribRow);
            rbButton.Text = strNaziv;
            rbButton.MacroID = strTag;
            rbButton.ButtonStyle = style;
            ribRow.Items.Add(rbButton);
            rowPanel.Items.Add(ribRow);
        }

        /// <summary>
        /// Appends a separator at the row's current end, after the column just added.
        /// </summary>
        static void AddRibbonSeparator(RibbonRow ribRow, RibbonPanelSource ribPanelSource)
        {
            RibbonSeparator ribSeparator = new RibbonSeparator(ribRow);
            ribRow.Items.Add(ribSeparator);
        }

        /// <summary>
        /// Swaps the new file into the session through synchronous acedCmd calls, each passing a
        /// command name and its arguments as string values in a result buffer.
        /// </summary>
        static void ReloadPartialCUIFile()
        {
            // Resbuf je potreban za LISP pozive

            // Unload existing CUI file first

            // FILEDIA off, da ne iskace prompti za .cui

           
            ResultBuffer rbFile0 = new ResultBuffer();
            // FILEDIA 0 makes CUIUNLOAD and CUILOAD take file names from the arguments instead of
            // opening a file dialog.
            rbFile0.Add(new TypedValue(5005, "FILEDIA"));
            rbFile0.Add(new TypedValue(5005, "0"));
            acedCmd(rbFile0.UnmanagedObject);

            // Unloads the older and current ArmCAD menu groups, demo or not, so the freshly saved
            // group can load under its name.
            ResultBuffer rbUnload6 = new ResultBuffer();
            rbUnload6.Add(new TypedValue(5005, "_.CUIUNLOAD"));
            rbUnload6.Add(new TypedValue(5005, "ArmCAD6"));
            acedCmd(rbUnload6.UnmanagedObject);
            ResultBuffer rbUnload6Demo = new ResultBuffer();
            rbUnload6Demo.Add(new TypedValue(5005, "_.CUIUNLOAD"));
            rbUnload6Demo.Add(new TypedValue(5005, "ArmCAD6Demo"));
            acedCmd(rbUnload6Demo.UnmanagedObject);
           

            ResultBuffer rbUnload7 = new ResultBuffer();
            rbUnload7.Add(new TypedValue(5005, "_.CUIUNLOAD"));
            rbUnload7.Add(new TypedValue(5005, "ArmCAD7"));
            acedCmd(rbUnload7.UnmanagedObject);
            ResultBuffer rbUnload7Demo = new ResultBuffer();
            rbUnload7Demo.Add(new TypedValue(5005, "_.CUIUNLOAD"));
            rbUnload7Demo.Add(new TypedValue(5005, "ArmCAD7Demo"));
            acedCmd(rbUnload7Demo.UnmanagedObject);
           
           
            // Loads the saved .cuix, then sets FILEDIA back to 1.
            ResultBuffer rbLoad = new ResultBuffer();
            rbLoad.Add(new TypedValue(5005, "_.CUILOAD"));
            rbLoad.Add(new TypedValue(5005, myCuiFile));
            acedCmd(rbLoad.UnmanagedObject);
            ResultBuffer resBufferF1 = new ResultBuffer();
            resBufferF1.Add(new TypedValue(5005, "FILEDIA"));
            resBufferF1.Add(new TypedValue(5005, "1"));
            acedCmd(resBufferF1.UnmanagedObject);
            // Re-applies the current workspace by setting WSCURRENT to its own name, refreshing
            // the interface with the loaded elements.
            string wsname = (string)Application.GetSystemVariable("WSCURRENT");
            ResultBuffer rbXWS = new ResultBuffer();
            rbXWS.Add(new TypedValue(5005, "WSCURRENT"));
            rbXWS.Add(new TypedValue(5005, wsname));
            acedCmd(rbXWS.UnmanagedObject);
            // MENUBAR 1 shows the menu bar that holds the pull-down.
            ResultBuffer rbMBAR = new ResultBuffer();
            rbMBAR.Add(new TypedValue(5005, "MENUBAR"));
            rbMBAR.Add(new TypedValue(5005, "1"));
            acedCmd(rbMBAR.UnmanagedObject);
          

        }

        /// <summary>
        /// Reloads by queued command strings instead of acedCmd: CMDECHO and FILEDIA are saved and
        /// zeroed, the unload and load commands are queued, and LISP setvar calls queued last
        /// restore the saved values after the loads.
        /// </summary>
        static void LoadMyCui()
        {

            // Reload the CUI file
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Object cmdEcho = Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("CMDECHO");
            Object filEcho = Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("FILEDIA");
            Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("CMDECHO", 0);
            Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("FILEDIA", 0);
            doc.SendStringToExecute("_.cuiunload ArmCAD7 ", false, false, false);
            doc.SendStringToExecute("_.cuiunload ArmCAD7Demo ", false, false, false);
            // Quotes the path so a space in it is not read as the end of the argument.
            doc.SendStringToExecute("_.cuiload \"" + myCuiFile + "\" ", false, false, false);

            doc.SendStringToExecute("(setvar \"FILEDIA\" " + filEcho.ToString() + ")(princ) ", false, false, false);
            doc.SendStringToExecute("(setvar \"CMDECHO\" " + cmdEcho.ToString() + ")(princ) ", false, false, false);
        }
    }
}
