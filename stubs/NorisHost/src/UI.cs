// Stands in for the ERP application server: its form and dialog types (Noris.UI, Noris.UI.DataForm).
using System;
using System.Collections.Generic;
using Noris.Srv;

namespace Noris.UI.DataForm
{
    /// <summary>The choices offered for a form item.</summary>
    public partial class CodeTable
    {
        public List<Tuple<string, string, bool>> Items { get; } = new List<Tuple<string, string, bool>>();

        public void AddCodeTableItem(string value, string text, bool visible) => Items.Add(Tuple.Create(value, text, visible));
    }

    public partial class CodeTableEventArgs : EventArgs
    {
        public string ActualItem { get; set; }
        public CodeTable CodeTable { get; } = new CodeTable();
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
            return e.CodeTable;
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
