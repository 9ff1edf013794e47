/*
 * Runs the plug-in's ARMCUI command end to end through Host.Program.Main, loading MyPlugin.dll
 * from the test's output folder. Each test then checks the captured command line and the XML that
 * CustomizationSection.SaveAs writes to ArmCAD7.cuix. RunArmCui first clears the shared script and
 * output files, writes the given script lines, and swaps Console.Out for a StringWriter around the
 * run. Find, Items and Ribbon reduce the saved XML to names and short strings that the assertions
 * compare.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace MyPlugin.Tests
{
    // ARMCUI as the host runs it, on a script written beside the plug-in (this test's output folder).
    public class ArmCuiTests
    {
        /// <summary>
        /// The test assembly's folder, where MyPlugin.dll, the script and the saved customization
        /// file all sit.
        /// </summary>
        static readonly string pluginDir = Path.GetDirectoryName(typeof(ArmCuiTests).Assembly.Location);
        static readonly string scriptFile = Path.Combine(pluginDir, "ArmCUIScript.txt");
        static readonly string cuiFile = Path.Combine(pluginDir, "ArmCAD7.cuix");

        // Writes the script (none when null), runs ARMCUI and returns the command line.
        static string[] RunArmCui(params string[] script)
        {
            // Both files are shared by every test, so they are removed first; otherwise an earlier
            // run's script or saved file could be read or asserted on. File.Delete does nothing
            // for a file that is not there.
            File.Delete(cuiFile);
            File.Delete(scriptFile);
            // Encoding.Unicode writes UTF-16 with a byte-order mark.
            if (script != null)
                File.WriteAllLines(scriptFile, script, Encoding.Unicode);
            // Editor.WriteMessage and the ResultBuffer callback both write through Console, so
            // redirecting Console.Out captures the whole command line. The finally block restores
            // it even when Main throws.
            TextWriter console = Console.Out;
            StringWriter commandLine = new StringWriter();
            Console.SetOut(commandLine);
            try
            {
                Host.Program.Main(new[] { Path.Combine(pluginDir, "MyPlugin.dll"), "ARMCUI" });
            }
            finally
            {
                Console.SetOut(console);
            }
            // Each message ends in '\n', so splitting there gives one entry per line, and
            // RemoveEmptyEntries drops the empty piece after the last newline.
            return commandLine.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        static XElement Find(XElement cui, string element, string name)
        {
            // Menus, toolbars and the tab are matched by Name, while a ribbon panel may carry only
            // Text. Single throws on zero or several matches, so a duplicated name fails the test.
            return cui.Elements(element).Single(e => (string)e.Attribute("Name") == name || (string)e.Attribute("Text") == name);
        }

        static string[] Items(XElement parent)
        {
            // Trim drops the trailing space when there is no Name, so a separator reads
            // "Separator" and a menu item reads, for example, "PopMenuItem Open\t\t(OP)".
            return parent.Elements().Select(e => (e.Name + " " + (string)e.Attribute("Name")).Trim()).ToArray();
        }

        // A ribbon item as text: [a row panel's buttons], | a separator.
        static string Ribbon(XElement item)
        {
            switch (item.Name.LocalName)
            {
                case "RibbonCommandButton":
                    return (string)item.Attribute("Text");
                case "RibbonSeparator":
                    return "|";
                case "RibbonRowPanel":
                    return "[" + string.Join(" ", item.Elements().Select(Ribbon)) + "]";
                // Panels, rows and any other containers just join their children, so only row
                // panels leave brackets in the text.
                default:
                    return string.Join(" ", item.Elements().Select(Ribbon));
            }
        }

        [Fact]
        public void ArmCuiSavesTheMenuToolbarsAndRibbonAndLoadsThem()
        {
            // Menu lines have seven '|' fields and tool lines six; an empty second field puts the
            // item on ArmCAD itself, a named one such as Draw puts it in a sub-menu, and a "-"
            // name gives a separator.
            string[] commandLine = RunArmCui(
                "menu||Open|OP|OPEN|ID_Open|open",
                "menu||-||||",
                "menu|Draw|Line|L|LINE|ID_Line|",
                "menu|Draw|Circle|C|CIRCLE|ID_Circle|",
                "menu||Close|CL|CLOSE|ID_Close|",
                "tool|File - ArmCAD|ID_Open|Open|Opens a drawing|Open",
                "tool|Draw - ArmCAD|ID_Line|Line|Draws a line|Line");

            // FILEDIA 1 and WSCURRENT "Drafting & Annotation" match the starting values in the
            // Application system-variable table.
            Assert.Equal(new[]
            {
                "Building ArmCAD7 menu", "Command: FILEDIA 0", "Command: _.CUIUNLOAD ArmCAD6", "Command: _.CUIUNLOAD ArmCAD6Demo",
                "Command: _.CUIUNLOAD ArmCAD7", "Command: _.CUIUNLOAD ArmCAD7Demo", "Command: _.CUILOAD " + pluginDir + "\\ArmCAD7.cuix",
                "Command: FILEDIA 1", "Command: WSCURRENT Drafting & Annotation", "Command: MENUBAR 1"
            }, commandLine);
            XElement cui = XElement.Load(cuiFile);
            Assert.Equal("ARMCAD7", (string)cui.Attribute("MenuGroupName"));
            XElement open = cui.Elements("MenuMacro").Single(m => (string)m.Attribute("ElementID") == "ID_Open");
            // The macro combines both lines for ID_Open: command and image name from the menu line
            // ("OPEN" gives "^C^COPEN", "open" gives images\open.png), and the tooltip from the
            // tool line.
            Assert.Equal(new[] { "ArmCAD", "Open", "^C^COPEN", pluginDir + "\\images\\open.png", "Opens a drawing" },
                new[] { "MacroGroup", "Name", "Command", "SmallImage", "ToolTip" }.Select(a => (string)open.Attribute(a)));
            XElement armCad = Find(cui, "PopMenu", "ArmCAD");
            Assert.Equal(new[] { "POP15", "ID_ArmCAD" }, new[] { (string)armCad.Attribute("Aliases"), (string)armCad.Attribute("ElementID") });
            // The Draw sub-menu is hung where its first item appears in the script, after the
            // separator and before Close.
            Assert.Equal(new[] { "PopMenuItem Open\t\t(OP)", "Separator", "PopMenuRef Draw", "PopMenuItem Close\t\t(CL)" }, Items(armCad));
            Assert.Equal(new[] { "PopMenuItem Line\t\t(L)", "PopMenuItem Circle\t\t(C)" }, Items(Find(cui, "PopMenu", "Draw")));

            XElement drawToolbar = Find(cui, "Toolbar", "Draw - ArmCAD");
            // Taking X 40 for File and 56 for Draw, the second toolbar in script order sits 16
            // further right.
            Assert.Equal(new[] { "floating", "show", "56", "224" },
                new[] { "ToolbarOrient", "ToolbarVisible", "XCoordinate", "YCoordinate" }.Select(a => (string)drawToolbar.Attribute(a)));
            Assert.Equal("ID_Line", (string)drawToolbar.Element("ToolbarButton").Attribute("MacroID"));
            Assert.Equal("40", (string)Find(cui, "Toolbar", "File - ArmCAD").Attribute("XCoordinate"));

            XElement drawPanel = Find(cui, "RibbonPanelSource", "Draw");
            Assert.Equal("[Line]", Ribbon(drawPanel));
            Assert.Equal("TextOnly", (string)drawPanel.Descendants("RibbonCommandButton").Single().Attribute("ButtonStyle"));
            // The tab's reference named "ID_Panel_" plus the toolbar name points by PanelId at the
            // Draw panel's generated ElementID.
            Assert.Equal((string)drawPanel.Attribute("ElementID"), (string)Find(cui, "RibbonTabSource", "ArmCAD").Elements()
                .Single(r => (string)r.Attribute("ElementID") == "ID_Panel_Draw - ArmCAD").Attribute("PanelId"));
        }

        [Fact]
        public void ASubMenuLastInTheScriptHangsOnArmCad()
        {
            // Modify appears only in the script's last menu line, yet it is still hung, after
            // Line, at the end of ArmCAD.
            RunArmCui("menu||Line|L|LINE|ID_Line|", "menu|Modify|Move|M|MOVE|ID_Move|", "tool|Draw - ArmCAD|ID_Line|Line|Draws a line|Line");

            XElement cui = XElement.Load(cuiFile);
            Assert.Equal(new[] { "PopMenuItem Line\t\t(L)", "PopMenuRef Modify" }, Items(Find(cui, "PopMenu", "ArmCAD")));
            Assert.Equal(new[] { "PopMenuItem Move\t\t(M)" }, Items(Find(cui, "PopMenu", "Modify")));
        }

        [Fact]
        public void ToolbarButtonsGoThreeToARowPanelWithTheToolbarsSeparators()
        {
            // Panels are named from the toolbar name before " - ArmCAD". Line, Arc and Circle fill
            // one row panel, the separator closes it, and Move starts the next one.
            RunArmCui(
                "menu||Line|L|LINE|ID_Line|",
                "tool|Draw - ArmCAD|ID_Line|Line|a|Line",
                "tool|Draw - ArmCAD|ID_Line|Arc|b|Arc",
                "tool|Draw - ArmCAD|ID_Line|Circle|c|Circle",
                "tool|Draw - ArmCAD|ID_Line|-||",
                "tool|Draw - ArmCAD|ID_Line|Move|d|Move",
                "tool|Draw - ArmCAD|ID_Line|-||",
                "tool|Edit - ArmCAD|ID_Line|Copy|e|Copy");

            XElement cui = XElement.Load(cuiFile);
            Assert.Equal(new[] { "ToolbarButton Line", "ToolbarButton Arc", "ToolbarButton Circle", "Separator", "ToolbarButton Move", "Separator" },
                Items(Find(cui, "Toolbar", "Draw - ArmCAD")));
            Assert.Equal("[Line Arc Circle] | [Move] |", Ribbon(Find(cui, "RibbonPanelSource", "Draw")));
            Assert.Equal("[Copy]", Ribbon(Find(cui, "RibbonPanelSource", "Edit")));
            // The tab holds one reference per panel, in the same order as the panels.
            Assert.Equal(cui.Elements("RibbonPanelSource").Select(p => (string)p.Attribute("ElementID")),
                Find(cui, "RibbonTabSource", "ArmCAD").Elements().Select(r => (string)r.Attribute("PanelId")));
        }

        [Fact]
        public void LinesWithAnotherNumberOfFieldsAreSkipped()
        {
            RunArmCui(
                "menu||Line|L|LINE|ID_Line|",
                "menu||Arc|A|ARC|ID_Arc",
                "menu||Arc|A|ARC|ID_Arc||",
                "tool|Draw - ArmCAD|ID_Line|Line|Draws a line|Line",
                "tool|Draw - ArmCAD|ID_Line|Line|Draws a line",
                "tool|Draw - ArmCAD|ID_Line|Line|Draws a line|Line|");

            XElement cui = XElement.Load(cuiFile);
            Assert.Equal(new[] { "ID_Line" }, cui.Elements("MenuMacro").Select(m => (string)m.Attribute("ElementID")));
            Assert.Equal(new[] { "PopMenuItem Line\t\t(L)" }, Items(Find(cui, "PopMenu", "ArmCAD")));
            Assert.Equal(new[] { "ToolbarButton Line" }, Items(Find(cui, "Toolbar", "Draw - ArmCAD")));
        }

        [Fact]
        public void WithoutAScriptTheErrorShowsAndNothingIsSavedOrLoaded()
        {
            // With null the script file does not exist, so the error shows on the second line and
            // no command is sent.
            string[] commandLine = RunArmCui(null);

            Assert.Equal("Building ArmCAD7 menu", commandLine[0]);
            Assert.StartsWith("System.IO.FileNotFoundException", commandLine[1]);
            Assert.DoesNotContain(commandLine, l => l.StartsWith("Command:"));
            Assert.False(File.Exists(cuiFile));
        }
    }
}
