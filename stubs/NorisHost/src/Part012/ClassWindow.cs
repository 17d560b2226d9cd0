// Stands in for the ERP application server: the window of a class and the form of a record as the user opens them
// (what the instance types of 012 adjust in them: the window's menu, the form's columns).
using System.Reflection;
using NorisHost;

namespace Noris.Srv
{
    public static partial class Windows
    {
        /// <summary>
        /// Opens the browse window of a class as the host does: its menu bar holds the commands NEW and
        /// DELETE, and the class's instance type may change the menu through its static SetWindowParams.
        /// Returns the menu shown.
        /// </summary>
        public static Noris.UI.Menu OpenClassWindow(int classNumber)
        {
            Noris.UI.Window.WindowParamsEventArgs e = new Noris.UI.Window.WindowParamsEventArgs();
            foreach (string command in new[] { "NEW", "DELETE" })
                e.Menu.MenuBar[0].Items.Add(new Noris.UI.MenuItem { Name = command, ItemType = Noris.UI.MenuItem.ItemTypes.SubMenu });
            using (INrsInstance inst = Host.CreateInstance(classNumber, 0))
                inst.GetType().GetMethod("SetWindowParams", BindingFlags.Public | BindingFlags.Static)?.Invoke(null, new object[] { e });
            return e.Menu;
        }
    }

    public partial class NrsInstance
    {
        /// <summary>The record is shown in its form: the form's data changed (source Retrieve), as the host's form raises it.</summary>
        public void ShowForm() => FormDataChanged(new FormDataChangedEventArgs { Source = FormDataChangedSource.Retrieve });
    }
}
