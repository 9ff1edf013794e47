// Stand-in for AutoCAD's customization API (not AutoCAD): the menu group that the ArmCAD plug-in
// builds, which SaveAs writes as plain XML rather than a CUIX package.
// Menu and toolbar elements register in the parent given to their constructor (an index of -1
// appends); ribbon elements do not: their callers add them to Items.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.AutoCAD.Customization
{
    /// <summary>
    /// Holds only the value the plug-in uses, while AutoCAD's ToolbarOrient also has the docked
    /// positions.
    /// </summary>
    public enum ToolbarOrient { floating }

    /// <summary>
    /// Holds only show, while AutoCAD's ToolbarVisible also has a value for a hidden toolbar.
    /// </summary>
    public enum ToolbarVisible { show }

    public enum RibbonButtonStyle { TextOnly }

    public class CustomizationSection
    {
        public MenuGroup MenuGroup = new MenuGroup();
        public StringCollection PartialCuiFiles = new StringCollection();

        public CustomizationSection()
        {
        }

        // The host's main customization file: the stand-in's holds no menus and no partial files.
        public CustomizationSection(string fileName)
        {
        }

        public string MenuGroupName
        {
            get { return MenuGroup.Name; }
            set { MenuGroup.Name = value; }
        }

        public void SaveAs(string fileName)
        {
            new XElement("CustomizationSection", new XAttribute("MenuGroupName", MenuGroupName),
                MenuGroup.MacroGroups.SelectMany(mg => mg.MenuMacros).Select(macro => macro.ToXml()),
                MenuGroup.PopMenus.Select(pm => pm.ToXml()),
                MenuGroup.Toolbars.Select(tb => tb.ToXml()),
                MenuGroup.RibbonRoot.RibbonPanelSources.Select(panel => panel.ToXml()),
                MenuGroup.RibbonRoot.RibbonTabSources.Select(tab => tab.ToXml())).Save(fileName);
        }
    }

    public class MenuGroup
    {
        public string Name;
        public List<MacroGroup> MacroGroups = new List<MacroGroup>();
        public List<PopMenu> PopMenus = new List<PopMenu>();
        public List<Toolbar> Toolbars = new List<Toolbar>();
        public RibbonRoot RibbonRoot = new RibbonRoot();
    }

    public class MacroGroup
    {
        public string Name;
        public List<MenuMacro> MenuMacros = new List<MenuMacro>();

        public MacroGroup(string name, MenuGroup owner)
        {
            Name = name;
            owner.MacroGroups.Add(this);
        }
    }

    public class MenuMacro
    {
        public MacroGroup MacroGroup;
        public string Name;
        public string Command;
        public string ElementID;
        public string SmallImage;
        public string LargeImage;
        public ToolTip ToolTip = new ToolTip();

        public MenuMacro(MacroGroup owner, string name, string command, string tag)
        {
            MacroGroup = owner;
            Name = name;
            Command = command;
            ElementID = tag;
            owner.MenuMacros.Add(this);
        }

        internal XElement ToXml()
        {
            return new XElement("MenuMacro", new XAttribute("ElementID", ElementID), new XAttribute("MacroGroup", MacroGroup.Name),
                new XAttribute("Name", Name), new XAttribute("Command", Command),
                SmallImage == null ? null : new XAttribute("SmallImage", SmallImage),
                LargeImage == null ? null : new XAttribute("LargeImage", LargeImage),
                ToolTip.HasBasicContent ? new XAttribute("ToolTip", ToolTip.BasicContent) : null);
        }
    }

    public class ToolTip
    {
        public bool HasBasicContent;
        public string BasicContent;

        public void SetIsModified()
        {
            // SaveAs writes every element: there is nothing to mark.
        }
    }

    public class MenuMacroReference
    {
        public MenuMacro macro;

        public MenuMacroReference(MenuMacro macro)
        {
            this.macro = macro;
        }
    }

    public class PopMenu
    {
        public string Name;
        public StringCollection Aliases;
        public string ElementID;
        public List<PopMenuItem> PopMenuItems = new List<PopMenuItem>();

        public PopMenu(string name, StringCollection aliases, string elementId, MenuGroup owner)
        {
            Name = name;
            Aliases = aliases;
            ElementID = elementId;
            owner.PopMenus.Add(this);
        }

        internal XElement ToXml()
        {
            return new XElement("PopMenu", new XAttribute("Name", Name),
                Aliases == null ? null : new XAttribute("Aliases", string.Join(" ", Aliases.Cast<string>())),
                ElementID == null ? null : new XAttribute("ElementID", ElementID),
                PopMenuItems.Select(item => item.ToXml()));
        }
    }

    public class PopMenuItem
    {
        public string Name;
        public MenuMacroReference MenuMacroReference;

        // A separator.
        public PopMenuItem(PopMenu owner, int index)
        {
            owner.PopMenuItems.Insert(index < 0 ? owner.PopMenuItems.Count : index, this);
        }

        public PopMenuItem(MenuMacro macro, string name, PopMenu owner, int index) : this(owner, index)
        {
            Name = name;
            MenuMacroReference = new MenuMacroReference(macro);
        }

        internal virtual XElement ToXml()
        {
            if (MenuMacroReference == null)
                return new XElement("Separator");
            return new XElement("PopMenuItem", new XAttribute("Name", Name), new XAttribute("MacroID", MenuMacroReference.macro.ElementID));
        }
    }

    // A sub-menu hung in another menu.
    public class PopMenuRef : PopMenuItem
    {
        public PopMenu PopMenu;

        public PopMenuRef(PopMenu menu, PopMenu owner, int index) : base(owner, index)
        {
            PopMenu = menu;
        }

        internal override XElement ToXml()
        {
            return new XElement("PopMenuRef", new XAttribute("Name", PopMenu.Name));
        }
    }

    public class Toolbar
    {
        public MenuGroup MenuGroup;
        public string Name;
        public ToolbarOrient ToolbarOrient;
        public ToolbarVisible ToolbarVisible;
        public int XCoordinate;
        public int YCoordinate;
        public List<ToolbarButton> ToolbarItems = new List<ToolbarButton>();

        public Toolbar(MenuGroup owner)
        {
            MenuGroup = owner;
            owner.Toolbars.Add(this);
        }

        internal XElement ToXml()
        {
            return new XElement("Toolbar", new XAttribute("Name", Name), new XAttribute("ToolbarOrient", ToolbarOrient),
                new XAttribute("ToolbarVisible", ToolbarVisible), new XAttribute("XCoordinate", XCoordinate),
                new XAttribute("YCoordinate", YCoordinate), ToolbarItems.Select(button => button.ToXml()));
        }
    }

    // Without a name and a macro, a separator.
    public class ToolbarButton
    {
        public Toolbar Toolbar;
        public string Name;
        public string MacroID;

        public ToolbarButton(Toolbar owner, int index)
        {
            Toolbar = owner;
            owner.ToolbarItems.Insert(index < 0 ? owner.ToolbarItems.Count : index, this);
        }

        // The menu group's macro whose ElementID is MacroID.
        public MenuMacroReference MenuMacroReference
        {
            get { return new MenuMacroReference(Toolbar.MenuGroup.MacroGroups.SelectMany(mg => mg.MenuMacros).First(macro => macro.ElementID == MacroID)); }
        }

        internal XElement ToXml()
        {
            if (Name == null && MacroID == null)
                return new XElement("Separator");
            return new XElement("ToolbarButton", new XAttribute("Name", Name), new XAttribute("MacroID", MacroID));
        }
    }

    public class RibbonRoot
    {
        public RibbonPanelSourceCollection RibbonPanelSources = new RibbonPanelSourceCollection();
        public List<RibbonTabSource> RibbonTabSources = new List<RibbonTabSource>();
    }

    public class RibbonPanelSourceCollection : List<RibbonPanelSource>
    {
    }

    public class RibbonItem
    {
        static int lastId;
        public string ElementID = "ID_Ribbon_" + (++lastId);
        public string Text;
        public List<RibbonItem> Items = new List<RibbonItem>();

        // Each field that is set, as an attribute.
        internal XElement ToXml()
        {
            return new XElement(GetType().Name,
                GetType().GetFields().Where(f => f.Name != "Items" && f.GetValue(this) != null).Select(f => new XAttribute(f.Name, f.GetValue(this))),
                Items.Select(item => item.ToXml()));
        }
    }

    public class RibbonPanelSource : RibbonItem
    {
        public RibbonPanelSource(RibbonRoot owner)
        {
        }
    }

    public class RibbonTabSource : RibbonItem
    {
        public string Name;

        public RibbonTabSource(RibbonRoot owner)
        {
        }
    }

    public class RibbonPanelSourceReference : RibbonItem
    {
        public string PanelId;

        public RibbonPanelSourceReference(RibbonTabSource owner)
        {
        }
    }

    public class RibbonRow : RibbonItem
    {
        public RibbonRow(RibbonItem parent)
        {
        }
    }

    public class RibbonRowPanel : RibbonItem
    {
        public RibbonRowPanel(RibbonItem parent)
        {
        }
    }

    public class RibbonSeparator : RibbonItem
    {
        public RibbonSeparator(RibbonItem parent)
        {
        }
    }

    public class RibbonCommandButton : RibbonItem
    {
        public string MacroID;
        public RibbonButtonStyle ButtonStyle;

        public RibbonCommandButton(RibbonItem parent)
        {
        }
    }
}
