// Stands in for the ERP application server: the input window, menu and dialog members that 005 calls.
using System;
using System.Collections.Generic;

namespace Noris.UI.Window
{
    /// <summary>Why a window is being opened.</summary>
    public enum ActionType { Open, New, Edit }
}

namespace Noris.UI
{
    public partial class Menu
    {
        /// <summary>A key combination that starts a menu item.</summary>
        public partial class HotKey
        {
            public HotKey(string key, bool shift, bool control) { Key = key; Shift = shift; Control = control; }

            public string Key { get; }
            public bool Shift { get; }
            public bool Control { get; }
        }

        public void AddMenu(MenuItem item) => MenuBar.Add(item);
    }

    public partial class MenuItem
    {
        public MenuItem() { }

        public MenuItem(string text, string name) { Text = text; Name = name; ItemType = ItemTypes.SubMenu; }

        public MenuItem(string text, string name, ItemTypes itemType, string picture, bool enable, Menu.HotKey hotKey)
        {
            Text = text; Name = name; ItemType = itemType; Picture = picture; Enable = enable; HotKey = hotKey;
        }

        public string Text { get; set; }
        public string Picture { get; set; }
        public Menu.HotKey HotKey { get; set; }
    }

    /// <summary>The host's dynamic page framework.</summary>
    public static partial class DynPage
    {
        public partial class ExecuteMenuActionEventArgs : EventArgs
        {
            public ExecuteMenuActionEventArgs(string action) { Action = action; }

            /// <summary>The name of the menu item chosen.</summary>
            public string Action { get; }
        }
    }
}

namespace Noris.Srv
{
    /// <summary>The answers of a yes/no/cancel question.</summary>
    public enum ModRes { YES, NO, CANCEL }

    public static partial class ModalWindows
    {
        /// <summary>Asks a yes/no/cancel question; answers with the next queued answer, else the default given.</summary>
        public static ModRes YesNoCancel(int defaultAnswer, string text, string title) => (ModRes)Answer(text, defaultAnswer);
    }

    public partial class OnClosingEventArgs : EventArgs
    {
        /// <summary>Whether the window closes; a handler sets false to keep it open.</summary>
        public bool Close { get; set; } = true;
    }

    public delegate void OnClosingEventHandler(object sender, OnClosingEventArgs e);

    /// <summary>
    /// A dialog the host opens over a form field: it works on the record being edited (DataHandler)
    /// and its own datastores, and is asked before it closes.
    /// </summary>
    public partial class NrsInputWindow : NrsDynamicPage
    {
        public event OnClosingEventHandler OnClosingEvent;

        /// <summary>The record of the form the window was opened from.</summary>
        public object DataHandler { get; set; }
        public bool Canceled { get; set; }
        /// <summary>The change of the form field the window was opened over.</summary>
        public ItemChangedEventArgs EventArgs { get; set; }
        /// <summary>The value the window hands back to that field when it closes.</summary>
        public object Value { get; set; }

        public virtual bool CheckValue() => true;
        public virtual void SetMenuParams(Noris.UI.Menu windowMenu, Noris.UI.Menu popMenu, Noris.UI.Window.ActionType actionType) { }
        public virtual void ExecuteMenuAction(Noris.UI.DynPage.ExecuteMenuActionEventArgs e) { }
        protected virtual void RegisterItemChange(RegisterItemChangeEventArgs e) { }
        protected virtual void ItemChangedAfter(ItemChangedEventArgs e) { }

        /// <summary>Asks the handlers whether the window may close; returns their answer.</summary>
        public bool Closing()
        {
            OnClosingEventArgs e = new OnClosingEventArgs();
            OnClosingEvent?.Invoke(this, e);
            return e.Close;
        }
    }
}

namespace ASOL.Framework.Shared.Data
{
    /// <summary>The framework's view of a datastore's table.</summary>
    public partial class DataTable
    {
        private readonly System.Data.DataTable _Table;

        private DataTable(System.Data.DataTable table) { _Table = table; }

        public static explicit operator DataTable(Noris.Srv.Datastore datastore) => new DataTable(datastore);

        /// <summary>Whether rows were added, changed or deleted since the last AcceptChanges.</summary>
        public bool HasChanges() => _Table.GetChanges() != null;
    }
}
