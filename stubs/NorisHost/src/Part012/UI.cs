// Stands in for the ERP application server: the dynamic pages (dialogs) that the WMS plug-ins (012) define, and their controls.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;

namespace Noris.UI.Window
{
    public enum WindowStyles { Normal, Dialog }
}

namespace Noris.UI
{
    /// <summary>A control of a dynamic page, known by its id in the page template.</summary>
    public partial class NrsDynPageControl
    {
        public string ControlId { get; set; }
    }

    /// <summary>The controls a dynamic page holds.</summary>
    public partial class DynPageControls : List<NrsDynPageControl>
    {
        public T Get<T>(string controlId) where T : NrsDynPageControl => this.OfType<T>().FirstOrDefault(c => c.ControlId == controlId);
    }

    /// <summary>A code table shown in a list control.</summary>
    public partial class DynPageCodeTable
    {
        public DataTable CodeTabDs { get; set; }
    }

    /// <summary>Two lists: items offered (source) and items chosen (target).</summary>
    public partial class DoubleLB : NrsDynPageControl
    {
        public string LabelSource { get; set; }
        public string LabelTarget { get; set; }
        public bool UpDownButtons { get; set; }
        public DynPageCodeTable CodeTableSource { get; } = new DynPageCodeTable();
        public DynPageCodeTable CodeTableTarget { get; } = new DynPageCodeTable();

        /// <summary>The codes of the chosen items, in the target list's order (the stand-in's user moves none).</summary>
        public void FormGetSelectedItems(out Noris.Srv.StringArray selected)
        {
            selected = new Noris.Srv.StringArray();
            if (CodeTableTarget.CodeTabDs == null) return;
            foreach (DataRow row in CodeTableTarget.CodeTabDs.Rows)
                selected.Add(Convert.ToString(row["code"]));
        }
    }

    /// <summary>
    /// A tree of classes to choose from. The stand-in has no tree to show: it keeps the chosen state
    /// as the XML it was given (or the start class and selection it was set up with) and hands it back.
    /// </summary>
    public partial class ClassTreeView : NrsDynPageControl
    {
        public partial class Settings
        {
            public bool AllowMultiNodeInSameLevel { get; set; } = true;
        }

        string _State = "";

        public Settings ClassTreeViewSettings { get; } = new Settings();

        public static string CreateStandardSelectedClasses() => "";

        public void CTV_Init(int startClass, string selectedClasses, string filter)
        {
            _State = "<classtree startclass=\"" + startClass + "\" selected=\"" + System.Security.SecurityElement.Escape(selectedClasses) + "\" />";
        }

        public void ImportState(XmlReader reader)
        {
            _State = "";
            reader.MoveToContent();
            while (!reader.EOF)
            {
                if (reader.NodeType == XmlNodeType.Element) _State += reader.ReadOuterXml();
                else reader.Read();
            }
        }

        public void ExportState(XmlWriter writer) => writer.WriteRaw(_State);
    }
}

namespace Noris.Srv
{
    /// <summary>
    /// A dialog page built from a page template; the host lays it out, lets the plug-in set its
    /// controls and runs its buttons.
    /// </summary>
    public partial class NrsDynamicPage
    {
        public partial class PreInitDynamicPageEventArgs : EventArgs
        {
            public Noris.UI.Window.WindowStyles WindowStyle { get; set; }
        }

        public partial class InitDynamicPageEventArgs : EventArgs
        {
            public bool OnCloseQuery { get; set; } = true;
        }

        public NrsDynamicPage() { }

        public string Template { get; set; }
        public Noris.UI.DynPageControls ChildControls { get; } = new Noris.UI.DynPageControls();
        public bool Closed { get; private set; }

        public virtual void PreInitDynamicPage(PreInitDynamicPageEventArgs e) { }
        public virtual void SetControlParams(Noris.UI.NrsDynPageControl dpc) { }
        public virtual void InitDynamicPage(InitDynamicPageEventArgs e) { }
        public virtual string GetTitle() => "";
        protected virtual void ItemButtonClicked(ItemButtonClickedEventArgs e) { }

        public void Close() => Closed = true;
    }
}
