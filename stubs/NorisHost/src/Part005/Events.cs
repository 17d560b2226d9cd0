// Stands in for the ERP application server: the item-change events, the instance's form and the dynamic page templates that 005 uses.
using System;
using System.Collections.Generic;

namespace Noris.Srv
{
    public delegate void ItemChangedEventHandler(object sender, ItemChangedEventArgs e);
    public delegate void RegisterItemChangeEventHandler(object sender, RegisterItemChangeEventArgs e);
    public delegate void FormDataChangedEventHandler(object sender, FormDataChangedEventArgs e);

    /// <summary>An event about a cell of a form: its datastore, row and item.</summary>
    public partial class DataContainerEventArgs : EventArgs
    {
        public Datastore ActualDs { get; set; }
        public int ActualRow { get; set; }
        public string ActualItem { get; set; }
    }

    /// <summary>The form an instance is shown in.</summary>
    public partial class InstanceForm
    {
        /// <summary>Raised after the data of the form changed.</summary>
        public event FormDataChangedEventHandler DataChangedEvent;

        internal void OnDataChanged(object sender, FormDataChangedEventArgs e) => DataChangedEvent?.Invoke(sender, e);
    }

    public partial class NrsInstance
    {
        /// <summary>Raised before a changed item of the form is stored; a handler may change NewValue.</summary>
        public event ItemChangedEventHandler ItemChangedBeforeEvent;

        private InstanceForm _Form;

        public InstanceForm Form => _Form ?? (_Form = new InstanceForm());

        /// <summary>The data of the form changed, as the host's form reports it: raises FormDataChanged and the form's DataChangedEvent.</summary>
        public void ChangeFormData(FormDataChangedSource source)
        {
            FormDataChangedEventArgs e = new FormDataChangedEventArgs { Source = source };
            FormDataChanged(e);
            Form.OnDataChanged(this, e);
        }
    }

    public partial class NrsDynamicPage
    {
        private static readonly Dictionary<string, Dictionary<string, string>> _Templates = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>Registers a datastore of a page template with its select statement (the host reads them from the template's file).</summary>
        public static void RegisterTemplate(string template, string datastore, string select)
        {
            if (!_Templates.TryGetValue(template, out Dictionary<string, string> stores)) _Templates[template] = stores = new Dictionary<string, string>();
            stores[datastore] = select;
        }

        /// <summary>The template pages opened, the last one last.</summary>
        public static List<NrsDynamicPage> Opened { get; } = new List<NrsDynamicPage>();

        private DataContainer _DataContainer;

        /// <summary>The page's datastores, by name.</summary>
        public DataContainer DataContainer => _DataContainer ?? (_DataContainer = new DataContainer(null));

        /// <summary>Opens a template page: makes the template's datastores, initialises the page and notes its title.</summary>
        private void OpenTemplate()
        {
            if (_Templates.TryGetValue(Template ?? "", out Dictionary<string, string> stores))
                foreach (KeyValuePair<string, string> store in stores)
                {
                    Datastore ds = new Datastore(store.Key);
                    ds.SetSqlSelect(store.Value);
                    DataContainer.Datastores[store.Key] = ds;
                }
            PreInitDynamicPage(new PreInitDynamicPageEventArgs());
            InitDynamicPage(new InitDynamicPageEventArgs());
            Opened.Add(this);
            NorisHost.Host.AddMessage("Page", GetTitle());
        }
    }

    public partial class Datastore
    {
        public static void SetItem<T>(System.Data.DataRow row, string columnName, T value) => SetItem(row, columnName, (object)value);
    }
}
