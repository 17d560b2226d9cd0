// Stands in for the ERP application server: its forms, windows, menus, browse pages and dialogs (Noris.UI, Noris.UI.DataForm, Noris.UI.Window, Noris.Srv.Windows).
using System;
using System.Collections.Generic;
using System.Linq;
using Noris.Srv;

namespace Noris.UI.DataForm
{
    /// <summary>The choices offered for a form item.</summary>
    public partial class CodeTable
    {
        public CodeTableItems Items { get; } = new CodeTableItems();

        public void AddCodeTableItem(string value, string text, bool visible = true) => Items.Add(Tuple.Create(value, text, visible));
    }

    /// <summary>The items of a code table: value, text, visible.</summary>
    public partial class CodeTableItems : List<Tuple<string, string, bool>>
    {
        public bool ContainsKey(string value) => this.Any(i => i.Item1 == value);
    }

    public partial class CodeTableEventArgs : EventArgs
    {
        public string ActualItem { get; set; }
        /// <summary>A field, as callers hand it on by ref and out.</summary>
        public CodeTable CodeTable = new CodeTable();
        public Noris.Srv.Datastore ActualDS { get; set; }
    }
}

namespace Noris.Srv
{
    public partial class NrsInstance
    {
        /// <summary>The form asks for the choices of an item.</summary>
        public Noris.UI.DataForm.CodeTable GetCodeTable(string item)
        {
            Noris.UI.DataForm.CodeTableEventArgs e = new Noris.UI.DataForm.CodeTableEventArgs { ActualItem = item };
            FormCodeTable(null, e);
            OnFormCodeTable(e);
            return e.CodeTable;
        }
    }

    /// <summary>The answer buttons of a yes/no question.</summary>
    public enum YesNo { Yes = 0, No = 1 }

    /// <summary>
    /// Questions to the user. The stand-in has no screen: it notes the question as a message and
    /// answers with the next answer a test or the runner queued in Answers, else with the default given.
    /// </summary>
    public static partial class ModalWindows
    {
        public enum ButtonTypes { YesNo, OkCancel, StringButtons }

        public partial class AskData
        {
            public string Text { get; set; }
            public string Title { get; set; }
            public ButtonTypes ButtonType { get; set; }
            /// <summary>The button captions, comma-separated; the answer is the index of the button.</summary>
            public string StringButtonsDefinition { get; set; }
            public int DefaultButton { get; set; }
        }

        public static Queue<int> Answers { get; } = new Queue<int>();

        private static int Answer(string text, int defaultAnswer)
        {
            NorisHost.Host.AddMessage("Question", text);
            return Answers.Count > 0 ? Answers.Dequeue() : defaultAnswer;
        }

        /// <summary>Asks a yes/no question; returns YesNo (0 yes, 1 no).</summary>
        public static int YesNo(int defaultAnswer, string text) => Answer(text, defaultAnswer);

        public static int Ask(AskData data) => Answer(data.Text, data.DefaultButton);
    }

    /// <summary>The host's forms; the stand-in has no screen and notes the form opened.</summary>
    public static partial class Windows
    {
        public static void OpenForm(int classNumber, int recordNumber) => NorisHost.Host.AddMessage("Form", "class " + classNumber + ", record " + recordNumber);
    }

    public enum TabbedMdiOpenStyle { None, All }

    /// <summary>A page the host opens for the user.</summary>
    public partial class NrsDynamicPage
    {
        private readonly Noris.Kernel.OpenBrowseData _Data;

        public NrsDynamicPage(Noris.Kernel.OpenBrowseData data) { _Data = data; }

        public TabbedMdiOpenStyle TabbedMdiOpenStyle { get; set; }

        public void Open()
        {
            if (_Data == null) OpenTemplate();
            else NorisHost.Host.AddMessage("Browse", "class " + _Data.ClassNumber + " folder " + _Data.FolderNumber + " where " + string.Join(" AND ", _Data.BigFilter.Conditions));
        }
    }
}

namespace Noris.UI
{
    /// <summary>
    /// The host's expression editor dialog. The stand-in has no user at a screen: the dialog
    /// closes as the user would close it without a change, handing back what it was given.
    /// </summary>
    public partial class EditExpressionDP
    {
        public enum ExpressionType { SubjectTable, Datastore }

        public partial class InputOutputParams
        {
            public int ClassNumber { get; set; }
            public string Expression { get; set; }
            public string ExpressionName { get; set; }
            public DataTypesEnum ExpressionDataType { get; set; }

            public InputOutputParams(int classNumber, string expression, string expressionName, DataTypesEnum expressionDataType)
            {
                ClassNumber = classNumber;
                Expression = expression;
                ExpressionName = expressionName;
                ExpressionDataType = expressionDataType;
            }
        }

        public InputOutputParams IOParams { get; }
        public ExpressionType Type { get; }

        public EditExpressionDP(InputOutputParams parameters, ExpressionType type)
        {
            IOParams = parameters;
            Type = type;
        }

        public void OpenDialog() => NorisHost.Host.AddMessage("Dialog", "EditExpressionDP " + IOParams.Expression);
    }
}

namespace Noris.UI
{
    /// <summary>A window's menu: MenuBar[0] holds the window's commands.</summary>
    public partial class Menu
    {
        public List<MenuItem> MenuBar { get; } = new List<MenuItem> { new MenuItem() };
    }

    public partial class MenuItem
    {
        public enum ItemTypes { Command, Action, SubMenu, BarButton, Stock, MenuItem, COMMAND = Command,
            Normal, Pos }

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
    public partial class WindowParamsEventArgs : EventArgs
    {
        public Menu Menu { get; set; } = new Menu();
    }
}
