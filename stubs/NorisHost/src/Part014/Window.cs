// Stands in for the ERP application server: the window of a class with its menu (Noris.UI.Window, Noris.UI.Menu), and browse pages.
using System.Collections.Generic;
using System.Linq;

namespace Noris.UI
{
    /// <summary>A window's menu: MenuBar[0] holds the window's commands.</summary>
    public partial class Menu
    {
        public List<MenuItem> MenuBar { get; } = new List<MenuItem> { new MenuItem() };
    }

    public partial class MenuItem
    {
        public enum ItemTypes { Command, Action }

        public string Name { get; set; }
        public ItemTypes ItemType { get; set; }
        public bool Enable { get; set; } = true;
        public List<MenuItem> Items { get; } = new List<MenuItem>();

        /// <summary>The item of the name and type among this item and those under it, or null.</summary>
        public MenuItem Find(string name, ItemTypes type)
        {
            if (Name == name && ItemType == type) return this;
            return Items.Select(i => i.Find(name, type)).FirstOrDefault(i => i != null);
        }
    }

    /// <summary>Opens a browse of records (the stand-in has no screen: it notes the browse as a message).</summary>
    public static partial class BrowsePageDP
    {
        public static Noris.Srv.NrsDynamicPage Create(Noris.Kernel.OpenBrowseData data, bool modal) => new Noris.Srv.NrsDynamicPage(data);
    }
}

namespace Noris.UI.Window
{
    /// <summary>The window of a class is being opened; SetWindowParams may change its menu.</summary>
    public partial class WindowParamsEventArgs : System.EventArgs
    {
        public Menu Menu { get; set; } = new Menu();
    }
}

namespace Noris.Srv
{
    public enum TabbedMdiOpenStyle { None, All }

    /// <summary>A page the host opens for the user.</summary>
    public partial class NrsDynamicPage
    {
        private readonly Noris.Kernel.OpenBrowseData _Data;

        public NrsDynamicPage(Noris.Kernel.OpenBrowseData data) { _Data = data; }

        public TabbedMdiOpenStyle TabbedMdiOpenStyle { get; set; }

        public void Open() => NorisHost.Host.AddMessage("Browse", "class " + _Data.ClassNumber + " folder " + _Data.FolderNumber + " where " + string.Join(" AND ", _Data.BigFilter.Conditions));
    }
}
