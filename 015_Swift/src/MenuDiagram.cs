/*
 * Builds a tree of form controls on the server and writes it out as XML. Each Control holds child
 * Controls, and WriteXmlElement writes the element, takes its attributes from WriteXmlAttributes
 * and recurses into the children; an invisible control leaves out its whole subtree. Subclass
 * attribute writers call the base first, so ID and Text come before their own attributes.
 * TabControl, Html, Picture and Browse replace the recursion with their own element layout. Browse
 * also keeps paging, sorting and row-filter state, updates it from client events in
 * ZpracujUdalost, calls LoadData, and writes the rows of its SwiftDataStore, a thin accessor layer
 * over a DataTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Xml;
using Noris;
using Noris.Srv;
using System.Linq;

namespace Swift
{
    /// <summary>
    /// TabControl, k dispozici je SelectedIndex a v Controls Mají v ID sekvenčně generované ID ("1", "2" atd..)
    /// </summary>
    [Serializable]
    public class TabControl : Control
    {
        /// <summary>
        /// Backing value of SelectedIndex; only the setter assigns it, and the setter always keeps
        /// it within the range of Controls, or at 0 when there are no pages.
        /// </summary>
        private int _SelectedIndex;

        public bool SubInitializationCompleted { get; set; }

        public int SelectedIndex
        {
            get
            {
                return _SelectedIndex;
            }
            set
            {
                // An out-of-range value is not rejected but falls back to 0: with 3 pages, setting
                // 5 or -1 selects page 0.
                if (Controls != null && value >= 0 && value < Controls.Count)
                {
                    _SelectedIndex = value;
                }
                else
                {
                    _SelectedIndex = 0;
                }
                // Every assignment rewrites Invisible on all children, so only the page at the
                // selected position is visible and the others are skipped by the base XML writer.
                foreach (Control c in Controls)
                {
                    c.Invisible = Controls.IndexOf(c) != _SelectedIndex;
                }
            }
        }

        public override void WriteXmlAttributes(XmlWriter writer)
        {
            // Only SelectedIndex is written; ID and Text are not, because this override does not
            // call the base.
            writer.WriteAttributeString("SelectedIndex", this.SelectedIndex.ToString());
        }

        public override string WriteToXmlName()
        {
            return "TabControl";
        }

        /// <summary>
        /// Writes a TabControl element that lists every page as a Tab and then closes it. The
        /// selected page is written after that element, as a sibling and not inside it. The
        /// TabControl's own Invisible flag is not checked.
        /// </summary>
        public override void WriteXmlElement(XmlWriter writer)
        {
            writer.WriteStartElement(WriteToXmlName());
            WriteXmlAttributes(writer);
            for ( int i = 0; i < Controls.Count; i++ )
            {
                writer.WriteStartElement("Tab");
                // Every child must be a TabPage: for any other type the as cast gives null and
                // reading Label throws NullReferenceException.
                writer.WriteAttributeString("Label", (Controls[i] as TabPage).Label);
                // The Tab ID is the page's position ("0", "1", ...) and not the page's own ID, so
                // it lines up with SelectedIndex.
                writer.WriteAttributeString("ID", i.ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            // With no pages only the empty tab list is written. Otherwise SelectedIndex is in
            // range, as long as pages are added and removed only through AddTabPage and
            // RemoveTabPage.
            if ( Controls.Count > 0 )
                Controls[SelectedIndex].WriteXmlElement(writer);
        }

        public void AddTabPage(TabPage tabPage)
        {
            // A page that is already present is not appended again, but visibility is still
            // refreshed below.
            if (!Controls.Contains(tabPage))
                AddChildControl(tabPage);
            // Assigning SelectedIndex to itself reruns the setter, which hides the new page unless
            // it is the selected one; with pages 0 and 1 and selection 0, a third page is appended
            // and marked Invisible.
            SelectedIndex = SelectedIndex;
        }

        public void RemoveTabPage(TabPage tabPage)
        {
            int index = Controls.IndexOf(tabPage);
            if ( index >= 0 )
            {
                // If the selected page is removed, selection moves to page 0 after the removal
                // takes place; removing an earlier page shifts the selection down by one.
                Controls.Remove(tabPage);
                // Worked case: pages A, B, C, D with C selected (2); removing B (index 1) sets the
                // selection to 1, which is still C after the shift. Removing a page after the
                // selected one changes neither SelectedIndex nor visibility, because the selected
                // page keeps its position.
                if (index < SelectedIndex)
                    SelectedIndex = SelectedIndex - 1;
                else if (index == SelectedIndex)
                    SelectedIndex = 0;
            }
        }
    }

    /// <summary>
    /// Stránka TabControlu
    /// </summary>
    [Serializable]
    public class TabPage : Panel
    {
        public bool Activated { get; private set; }=false;
        public string Label { get; set; }
        public bool Refreshable { get; set; }
        /// <summary>
        /// Set only through AddBrowse, which also makes the browse a child, so it is written inside
        /// the page.
        /// </summary>
        public Browse Browse { get; private set; }

        /// <summary>
        /// The label is stored as returned by Noris.Message.GetMessage, not as passed in; the page
        /// itself is a Panel named PagePanel that fills its parent.
        /// </summary>
        public TabPage(string label, bool refreshable) : base("PagePanel", DockType.Fill)
        {
            Label = Noris.Message.GetMessage(label);
            Refreshable = refreshable;
        }

        public TabPage(string id, string label, bool refreshable) : this(label, refreshable)
        {
            this.ID = id;
        }

        /// <summary>
        /// Returns the Panel element name, so a page is written as a Panel element with Dock and
        /// Name attributes like any other panel.
        /// </summary>
        public override string WriteToXmlName()
        {
            return base.WriteToXmlName();
        }

        /// <summary>
        /// The Browse property is replaced on each call, while AddChildControl skips a browse that
        /// is already a child.
        /// </summary>
        public void AddBrowse(Browse browse)
        {
            Browse = browse;
            AddChildControl(this.Browse);
        }
    }

    /// <summary>
    /// Záložka InfoTabPage
    /// </summary>
    [Serializable]
    public class InfoTabPage : Swift.TabPage
    {
        public int Index { get; private set; } = 0;
        public string Typ { get; private set; } = "P"; // P = obrazek, C = frame, T = text

        /// <summary>
        /// Info pages are always refreshable, and their ID is built from the index: index 3 gives
        /// "TabInfo_3". The base constructor used here sets no ID of its own.
        /// </summary>
        public InfoTabPage(string label, int index, string typ) : base(label, true)
        {
            Index = index;
            Typ = typ;
            ID = "TabInfo_" + index.ToString();
        }
    }



    /// <summary>
    /// Panel, k dispozici má vlastnosti Name, Dock
    /// </summary>
    [Serializable]
    public class Panel : Control
    {
        public string Name
        {
            get;
            protected set;
        }

        public Panel(string name, DockType dock)
        {
            Name = name;
            Dock = dock;
        }

        public override string WriteToXmlName()
        {
            return "Panel";
        }

        /// <summary>
        /// Dock and Name are always written after the base ID and Text attributes; Name must not be
        /// null, since ToString is called on it.
        /// </summary>
        public override void WriteXmlAttributes(XmlWriter writer)
        {
            base.WriteXmlAttributes(writer);
            writer.WriteAttributeString("Dock", Dock.ToString());
            writer.WriteAttributeString("Name", Name.ToString());
        }
    }

    /// <summary>
    /// Dom tlačítek
    /// </summary>
    [Serializable]
    public class Buttons : Control
    {
        public DirectionType Direction { get; set; } = DirectionType.Vertical;

        /// <summary>
        /// Without arguments the group is vertical (the property initializer) and docked to the
        /// top; the one-argument constructor changes only the direction.
        /// </summary>
        public Buttons()
        {
            Dock = DockType.Top;
        }

        public Buttons(DirectionType direction)
        {
            this.Direction = direction;
            this.Dock = DockType.Top;
        }

        public Buttons(DirectionType direction, DockType dock)
        {
            this.Direction = direction;
            this.Dock = dock;
        }

        /// <summary>
        /// Direction and Dock are always written. Most other optional attributes in this file are
        /// written only when they differ from a default.
        /// </summary>
        public override void WriteXmlAttributes(XmlWriter writer)
        {
            base.WriteXmlAttributes(writer);
            writer.WriteAttributeString("Direction", Direction.ToString());
            writer.WriteAttributeString("Dock", Dock.ToString());
        }

        public override string WriteToXmlName()
        {
            return "Buttons";
        }
    }

    /// <summary>
    /// Tlačítko
    /// </summary>
    [Serializable]
    public class Button : Control
    {
        public string Label;
        public bool Enabled = true;
        public ButtonAction Action = ButtonAction.Default;
        public PictureSourceType PictureSource = PictureSourceType.All;

        public Button(string id, string label)
        {
            this.ID = id;
            this.Label = label;
        }

        /// <summary>
        /// A button can take focus only while it is both enabled and visible; the base Control
        /// never can.
        /// </summary>
        public override bool FocusAble()
        {
            return Enabled && !Invisible;
        }

        /// <summary>
        /// Only Label is always written here; ID and Text come from the base call and are skipped
        /// when blank.
        /// </summary>
        public override void WriteXmlAttributes(XmlWriter writer)
        {
            base.WriteXmlAttributes(writer);
            writer.WriteAttributeString("Label", Label);
            // Enabled, Action and PictureSource appear only when they differ from their
            // initializers (true, Default, All), so a missing attribute means the default.
            // Booleans go through bool.ToString, which gives "False" with a capital F.
            if (!Enabled)
                writer.WriteAttributeString("Enabled", Enabled.ToString());
            if (Action != ButtonAction.Default)
                writer.WriteAttributeString("Action", Action.ToString());
            if (PictureSource != PictureSourceType.All)
                writer.WriteAttributeString("PictureSource", PictureSource.ToString());
        }

        public override string WriteToXmlName()
        {
            return "Button";
        }
    }

    /// <summary>
    /// Dom inputů
    /// </summary>
    [Serializable]
    public class Inputs : Control
    {
        public int Proportional { get; set; } = 0;
        public PositionType LabelPosition { get; set; } = PositionType.None;

        public Inputs()
        {

        }

        public Inputs(PositionType labelPosition)
        {
            this.LabelPosition = labelPosition;
        }

        public Inputs(PositionType labelPosition, int proportional)
        {
            this.Proportional = proportional;
            this.LabelPosition = labelPosition;
        }

        /// <summary>
        /// LabelPosition is always written, even when it is None.
        /// </summary>
        public override void WriteXmlAttributes(XmlWriter writer)
        {
            base.WriteXmlAttributes(writer);
            writer.WriteAttributeString("LabelPosition", LabelPosition.ToString());
            // A Proportional of zero or below writes no attribute, the same as the default.
            if( Proportional > 0 )
                writer.WriteAttributeString("Proportional", Proportional.ToString());
        }

        public override string WriteToXmlName()
        {
            return "Inputs";
        }
    }

    /// <summary>
    /// Input
    /// </summary>
    [Serializable]
    public class Input : Control
    {
        /// <summary>
        /// Read only when Multiline is set; null or a value of 1 or less writes no Lines attribute.
        /// </summary>
        public System.Nullable<int> Lines;
        public string Label = "";
        public Color LabelColor { get; set; } = Color.Empty;
        public string Placeholder = "";
        public bool Multiline = false;
        public bool SelectAll = true;
        public bool ClearButton = false;
        public bool Enabled = true;
        public bool TriggerInputChanged = false;
        /// <summary>
        /// Written under the attribute name InputType, and only when it is not Text.
        /// </summary>
        public InputType Type = InputType.Text;

        public Input(string id)
        {
            ID = id;
        }

        public Input(string id, string label)
        {
            ID = id;
            this.Label = label;
        }

        public override bool FocusAble()
        {
            return Enabled && !Invisible;
        }

        public override void WriteXmlAttributes(XmlWriter writer)
        {
            base.WriteXmlAttributes(writer);
            if (!String.IsNullOrEmpty(Label))
                writer.WriteAttributeString("Label", Label);
            if (this.LabelColor != Color.Empty)
                writer.WriteAttributeString("LabelColor", "#" + LabelColor.R.ToString("X2") + LabelColor.G.ToString("X2") + LabelColor.B.ToString("X2"));
            if (Multiline)
            {
                writer.WriteAttributeString("Multiline", Multiline.ToString());
                if (Lines.HasValue && Lines.Value > 1)
                    writer.WriteAttributeString("Lines", Lines.ToString());
            }
            // SelectAll defaults to true, so the attribute appears only as SelectAll="False".
            if( !SelectAll )
                writer.WriteAttributeString("SelectAll", SelectAll.ToString());
            if (!Enabled)
                writer.WriteAttributeString("Enabled", Enabled.ToString());
            if ( ClearButton )
                writer.WriteAttributeString("ClearButton", ClearButton.ToString());
            // A placeholder made only of spaces counts as empty and is not written, while Label is
            // checked only for empty, so whitespace labels are written.
            if( !String.IsNullOrWhiteSpace(Placeholder))
                writer.WriteAttributeString("Placeholder", Placeholder);
            if( TriggerInputChanged )
                writer.WriteAttributeString("TriggerInputChanged", TriggerInputChanged.ToString());
            if ( Type != InputType.Text )
                writer.WriteAttributeString("InputType", Type.ToString());
        }

        public override string WriteToXmlName()
        {
            return "Input";
        }
    }

    /// <summary>
    /// Abstraktní třída zajišťující validační logiku inputů.
    /// </summary>
    [Serializable]
    public abstract class ValidatableControl : Control
    {
        /// <summary>
        /// Starts false, so a new control writes Valid="False" until something sets it.
        /// </summary>
        public bool IsValidated { get; set; } = false;

        public ValidatableControl()
        {

        }

        /// <summary>
        /// ID, Text, Dock, Invisible and the children are copied by the base copy constructor; this
        /// adds only the validation flag.
        /// </summary>
        public ValidatableControl(ValidatableControl from) : base(from)
        {
            IsValidated = from.IsValidated;
        }

        public override void WriteXmlAttributes(XmlWriter writer)
        {
            base.WriteXmlAttributes(writer);
            // Works the opposite way to the other flags: the attribute appears only as
            // Valid="False", and a validated control writes nothing.
            if (!IsValidated)
                writer.WriteAttributeString("Valid", IsValidated.ToString());
        }
    }

    /// <summary>
    /// Plain text element. Its text is the inherited Text, which the base writes as a Text
    /// attribute and skips when blank.
    /// </summary>
    [Serializable]
    public class Label : Control
    {
        public bool Bold;
        public Color TextColor { get; set; } = Color.Empty;

        public Label(string text)
        {
            this.Text = text;
        }

        public Label()
        {

        }

        public Label(string id, string text)
        {
            ID = id;
            Text = text;
        }

        /// <summary>
        /// Makes a styled label with no ID and empty Text; the text can be assigned later through
        /// Text.
        /// </summary>
        public Label(Color textColor, bool bold = false)
        {
            this.TextColor = textColor;
            this.Bold = bold;
        }

        public override void WriteXmlAttributes(XmlWriter writer)
        {
            base.WriteXmlAttributes(writer);
            // Bold is written only when true; the colour uses the #RRGGBB form described at Input.
            if (Bold)
                writer.WriteAttributeString("Bold", Bold.ToString());
            if (this.TextColor != Color.Empty )
                writer.WriteAttributeString("TextColor", "#" + TextColor.R.ToString("X2") + TextColor.G.ToString("X2") + TextColor.B.ToString("X2"));
        }


        public override string WriteToXmlName()
        {
            return "Label";
        }
    }


    /// <summary>
    /// Element Html
    /// </summary>
    [Serializable]
    public class Html : Control
    {
        public string Content = "";

        public Html(string id, string contens)
        {
            ID = id;
            Content = contens;
        }


        public Html(string content)
        {
            Content = content;
        }

        public override void WriteXmlAttributes(XmlWriter writer)
        {
            base.WriteXmlAttributes(writer);
            if( !String.IsNullOrEmpty(Content))
                writer.WriteAttributeString("Content", Content.ToString());
        }

        /// <summary>
        /// Writes nothing when Content is empty or the element is invisible. Content goes out
        /// twice: escaped in the Content attribute and unescaped through WriteRaw as the element
        /// body, so it must already be well-formed XML for the output to stay well-formed. Child
        /// controls are never written.
        /// </summary>
        public override void WriteXmlElement(XmlWriter writer)
        {
            if (!String.IsNullOrEmpty(Content) && !Invisible)
            {
                writer.WriteStartElement(WriteToXmlName());
                WriteXmlAttributes(writer);
                writer.WriteRaw(Content);
                writer.WriteEndElement();
            }
        }

        public override string WriteToXmlName()
        {
            return "NestedHtml";
        }
    }


    [Serializable]
    public class Picture : Control
    {
        /// <summary>
        /// Three possible sources: Url is only written as an attribute, while Img or Data supplies
        /// the element body.
        /// </summary>
        public string Url;
        public System.Drawing.Image Img;
        public byte[] Data;

        public Picture(string id)
        {
            ID = id;
        }

        public Picture(string id, string url)
        {
            ID = id;
            Url = url;
        }
        public Picture(string id, byte[] data)
        {
            ID = id;
            Data = data;
        }

        public Picture(string id, System.Drawing.Image image)
        {
            ID = id;
            Img = image;
        }

        public override void WriteXmlAttributes(XmlWriter writer)
        {
            base.WriteXmlAttributes(writer);
            if (!String.IsNullOrEmpty(Url))
                writer.WriteAttributeString("Url", Url.ToString());
        }

        /// <summary>
        /// Img takes priority over Data when both are set; ImageConverter turns the image into its
        /// encoded bytes. An invisible picture, or one with no bytes, writes no element at all, so
        /// a picture that has only a Url is never written.
        /// </summary>
        public override void WriteXmlElement(XmlWriter writer)
        {
            byte[] arr = null;
            if( !Invisible )
            {
                if (Img != null)
                    arr = (byte[])(new System.Drawing.ImageConverter().ConvertTo(Img, typeof(byte[])));
                else
                    arr = Data;
            }
            if (arr != null && arr.Length > 0)
            {
                writer.WriteStartElement(WriteToXmlName());
                WriteXmlAttributes(writer);
                // The image bytes become the element's text as Base64.
                writer.WriteBase64(arr, 0, arr.Length);
                writer.WriteEndElement();
            }
        }

        public override string WriteToXmlName()
        {
            return "Picture";
        }
    }


    /// <summary>
    /// Plátno k dispozici má Data
    /// </summary>
    [Serializable]
    public class Canvas : Control
    {
        /// <summary>
        /// Width, Height and LineWidth are written only when they have a value;
        /// Nullable&lt;int&gt;.ToString gives the plain number.
        /// </summary>
        public System.Nullable<int> Width { get; set; }
        public System.Nullable<int> Height { get; set; }
        /// <summary>
        /// Tloustka čáry - vidět pouze v opbrázku jenž nese prvek Canvas
        /// </summary>
        public System.Nullable<int> LineWidth { get; set; }
        public Color LineColor { get; set; } = System.Drawing.Color.Empty;

        /// <summary>
        /// V podstatě podmnožina Pictures. Pokud je přiřazeno do paměti syrového obrázku, pak dojde k předvyplnění plátna
        /// </summary>
        public byte[] Data;

        public Canvas(string id)
        {
            ID = id;
        }

        public Canvas(string id, byte[] data)
        {
            this.ID = id;
            this.Data = data;
        }

        public override string WriteToXmlName()
        {
            return "Canvas";
        }


        public override void WriteXmlAttributes(XmlWriter writer)
        {
            base.WriteXmlAttributes(writer);
            // Line colour uses the same #RRGGBB form as Input.
            if (LineColor != Color.Empty)
                writer.WriteAttributeString("LineColor", "#" + LineColor.R.ToString("X2") + LineColor.G.ToString("X2") + LineColor.B.ToString("X2"));
            if ( Width != null )
                writer.WriteAttributeString("Width", Width.ToString());
            if ( Height != null)
                writer.WriteAttributeString("Height", Height.ToString());
            if (LineWidth != null)
                writer.WriteAttributeString("LineWidth", LineWidth.ToString());
        }

        /// <summary>
        /// Returns true only for canvas_captured, when the base64 text in column picture of row 0
        /// is decoded into a Bitmap and returned through image. canvas_reset and every other event
        /// return false with image null.
        /// </summary>
        public bool Captured(SwiftEvent udalost, Noris.Srv.Datastore inputParams, out System.Drawing.Image image)
        {
            bool first = false;
            image = null;
            switch (udalost)
            {
                case SwiftEvent.canvas_reset:
                    break;
                case SwiftEvent.canvas_captured:
                    first = true;
                    // A missing picture value falls back to "", which decodes to zero bytes, and
                    // the Bitmap constructor then throws. Text that is not valid base64 makes
                    // Convert.FromBase64String throw FormatException.
                    string item = inputParams.GetItemString(0, "picture", "");
                    image = new Bitmap(new System.IO.MemoryStream(Convert.FromBase64String(item)));
                    break;
                default:
                    // Other events are reported through Noris.Message.Warning, with the event and
                    // this type's name as arguments.
                    Noris.Message.Warning("GatWMS023252", udalost, this.GetType().ToString());
                    break;
            }
            return first;
        }
    }

    /// <summary>
    /// Prohlížeč,
    /// k dispozici má paging a filtering
    /// </summary>
    [Serializable]
    public class Browse : Control
    {
        /// <summary>
        /// Source of the Columns and DataRows that WriteXmlElement writes; while it is null, only
        /// the Browse element and its attributes are written.
        /// </summary>
        public SwiftDataStore DataStore;

        /// <summary>
        /// These flags can be set from outside but read only inside this class, where
        /// WriteXmlAttributes turns them into attributes.
        /// </summary>
        public bool EnableSorting { private get; set; } = true;
        public bool EnableSelecting { private get; set; } = true;
        public bool RowFilter { private get; set; } = false;
        protected SwiftDataStore _RowFilterDatastore;
        protected string _FilterValue;
        public bool ScanOnly { private get; set; } = false;
        public bool MultiSelect { private get; set; } = false;
        /// <summary>
        /// Three states: null writes no attribute, while true and false are written as "True" or
        /// "False".
        /// </summary>
        public System.Nullable<bool> SelectFirstRow = null;

        public bool ButtonOK { private get; set; } = false;
        public bool ButtonCancel { private get; set; } = false;
        public bool ButtonNew { private get; set; } = false;
        public bool ButtonDelete { private get; set; } = false;
        public bool ButtonCustom { private get; set; } = false;
        public string ButtonCustomLabel { private get; set; } = "Custom";
        public string SqlCode { protected get; set; } = "";
        public SwiftKeyValueList BrowseUserData { get; set; } = new SwiftKeyValueList();
        public Noris.Srv.StringArray SelectedRecords { protected get; set; } = null;
        public bool IncludeSelectedRecords { protected get; set; } = false;
        public int Template { protected get; set; }
        public int Folder { protected get; set; }
        public int BigFilter { protected get; set; }
        public int Page { get; set; } = 0;
        public int LowerBound { get; set; } = 0;
        public int UpperBound { get; set; } = 0;
        public int RowsCount { get; set; } = 0;
        public string FilterValue
        {
            get { return _FilterValue; }
            set { _FilterValue = value; Page = 0; } // Když se na serveru se změní FilterValue resetuje se paging
        }
        /// <summary>
        /// -1 means no column is sorted, so no Col gets a Sorting attribute until a column_sorted
        /// event arrives.
        /// </summary>
        protected int _SortedColumn = -1;
        protected bool _AscSorting = true;
        protected int _FilterColumn = 1; // 0. sloupec je RN, "filtrovat" sloupec 1. tj. Kód nebo co je tam prvně u tohoto objektu nadefinováno
        /// <summary>
        /// Undefined is replaced at the next WriteXmlAttributes by a default chosen from the filter
        /// column's type.
        /// </summary>
        protected FilterOperators _FilterOperator = FilterOperators.Undefined;
        protected bool _NavPrev = false;
        protected bool _NavNext = false;

        /// <summary>
        /// Řádkové operace
        /// </summary>
        public enum FilterOperators
        {
            Equal,
            NotEqual,
            GreaterThan,
            GreaterThanOrEqual,
            LessThanOrEqual,
            LessThan,
            Contains,
            DoesNotContain,
            DoesNotStartWith,
            StartsWith,
            Undefined,
            Like,
            startsWith,
        }

        /// <summary>
        /// Konstruktor pro browse vytvořený ze storu na straně serveru
        /// </summary>
        /// <param name="id"></param>
        /// <param name="ds"></param>
        public Browse(string id, Noris.Srv.Datastore ds)
        {
            // Works on a new table built from the datastore's DefaultView, so the rows follow that
            // view's current sort and row filter, and later changes to ds do not reach this
            // browse. With ds null the browse has no DataStore.
            ID = id;
            if (ds != null)
            {
                DataStore = new SwiftDataStore(ds.DefaultView.ToTable());
                DataStore.SqlSelect = ds.GetSqlSelect();
            }
        }

        /// <summary>
        /// Konstruktor pro sql browse, na straně serveru bude vytvořen Datastore jako výstup ze Srv.GetSqlDatastore(SqlCode)
        /// </summary>
        /// <param name="id"></param>
        /// <param name="sqlCode"></param>
        /// <param name="userData"></param>
        public Browse(string id, string sqlCode, Noris.Srv.KeyValueList userData)
        {
            // DataStore stays null here; only the SQL text and userData, wrapped in a new
            // SwiftKeyValueList, are kept.
            ID = id;
            SqlCode = sqlCode;
            BrowseUserData = new SwiftKeyValueList(userData);
        }

        /// <summary>
        /// Konstruktor pro šablonový browse, na straně serveru bude vytvořen Datastore jako výstup ze Srv.GetTemplateDatastore()
        /// </summary>
        /// <param name="id"></param>
        /// <param name="template"></param>
        /// <param name="folder"></param>
        /// <param name="rowFilter"></param>
        /// <param name="userData"></param>
        public Browse(string id, int template, int folder, Noris.Srv.Datastore rowFilter, Noris.Srv.KeyValueList userData)
        {
            // Keeps the template and folder numbers, and takes a table from the rowFilter
            // datastore's default view when one is given; DataStore stays null.
            ID = id;
            Template = template;
            Folder = folder;
            if( rowFilter != null )
                _RowFilterDatastore = new SwiftDataStore(rowFilter.DefaultView.ToTable());
            BrowseUserData = new SwiftKeyValueList(userData);
        }


        /// <summary>
        /// Most flags below are written only when they differ from their initializers, using
        /// bool.ToString.
        /// </summary>
        public override void WriteXmlAttributes(XmlWriter writer)
        {
            base.WriteXmlAttributes(writer);
            if (!EnableSorting)
                writer.WriteAttributeString("EnableSorting", EnableSorting.ToString());
            if (!EnableSelecting)
                writer.WriteAttributeString("EnableSelecting", EnableSelecting.ToString());
            if (MultiSelect)
                writer.WriteAttributeString("MultiSelect", MultiSelect.ToString());
            if (SelectFirstRow != null)
                writer.WriteAttributeString("SelectFirstRow", SelectFirstRow.ToString());
            // The row-filter attributes need a DataStore with at least two columns, because column
            // 0 is never a filter column. With RowFilter set but no such data, none of them is
            // written, not even ScanOnly.
            if (RowFilter && DataStore != null && DataStore.Columns.Count > 1 )
            {
                writer.WriteAttributeString("RowFilter", RowFilter.ToString());
                // Writing changes state: an out-of-range filter column is reset to 1 in the field
                // itself. With 4 columns, a stored 7 or 0 becomes 1, while 3 stays 3.
                if (_FilterColumn >= DataStore.Columns.Count || _FilterColumn < 1)
                    _FilterColumn = 1;
                writer.WriteAttributeString("FilterColumn", _FilterColumn.ToString());
                // An Undefined operator is set for good to StartsWith when the filter column is a
                // string column, and to Equal for any other type.
                if (_FilterOperator == FilterOperators.Undefined)
                {
                    _FilterOperator = FilterOperators.Equal;
                    if ( DataStore.Columns[_FilterColumn].DataType == typeof(string) )
                        _FilterOperator = FilterOperators.StartsWith;
                }

                writer.WriteAttributeString("FilterOperator", _FilterOperator.ToString());
                if (!String.IsNullOrWhiteSpace(FilterValue))
                    writer.WriteAttributeString("FilterValue", FilterValue);
                if (ScanOnly)
                    writer.WriteAttributeString("ScanOnly", ScanOnly.ToString());
            }
            if (ButtonOK)
                writer.WriteAttributeString("ButtonOK", ButtonOK.ToString());
            if (ButtonCancel)
                writer.WriteAttributeString("ButtonCancel", ButtonCancel.ToString());
            if (ButtonNew)
                writer.WriteAttributeString("ButtonNew", ButtonNew.ToString());
            if (ButtonDelete)
                writer.WriteAttributeString("ButtonDelete", ButtonDelete.ToString());
            // ButtonCustomLabel is written only together with ButtonCustom.
            if (ButtonCustom)
            {
                writer.WriteAttributeString("ButtonCustom", ButtonCustom.ToString());
                writer.WriteAttributeString("ButtonCustomLabel", ButtonCustomLabel);
            }
            if (_NavPrev)
                writer.WriteAttributeString("NavPrev", _NavPrev.ToString());
            if (_NavNext)
                writer.WriteAttributeString("NavNext", _NavNext.ToString());
        }

        /// <summary>
        /// The Browse element is always written, even when Invisible is true, because this override
        /// does not check it. The same loop that writes the columns also measures the display
        /// precision of each decimal and DateTime column over all rows. DataRows then formats every
        /// cell with that precision, so all values in a column share one format.
        /// </summary>
        public override void WriteXmlElement(XmlWriter writer)
        {
            writer.WriteStartElement(WriteToXmlName());
            WriteXmlAttributes(writer);
            if (DataStore != null)
            {
                writer.WriteStartElement("Columns");
                Dictionary<DataColumn, int> decimalPlaces = new Dictionary<DataColumn, int>();
                Dictionary<DataColumn, int> datePlaces = new Dictionary<DataColumn, int>();
                foreach (DataColumn c in DataStore.Columns)
                {
                    writer.WriteStartElement("Col");
                    writer.WriteAttributeString("Caption", c.Caption);
                    writer.WriteAttributeString("DataType", c.DataType.ToString());
                    // Columns whose name starts with an underscore are still sent but marked
                    // Invisible; _RGB is also given Type RGB.
                    if (c.ColumnName.StartsWith("_"))
                        writer.WriteAttributeString("Invisible", true.ToString());
                    if (c.ColumnName == "_RGB")
                        writer.WriteAttributeString("Type", "RGB");
                    // The column matching _SortedColumn by ordinal carries the current direction
                    // as ASC or DESC.
                    if (c.Ordinal == _SortedColumn)
                        writer.WriteAttributeString("Sorting", (_AscSorting ? "ASC" : "DESC"));
                    writer.WriteEndElement();
                    // k danému decimal sloupci nalezni "nejpřesnější" hodnotu
                    if (c.DataType.Name == "Decimal")
                    {
                        // places becomes the largest number of decimals in the column once
                        // trailing zeros are dropped. Dividing by 1 with 28 zeros normalizes the
                        // scale, so 2.500m becomes 2.5m with scale 1. The scale is read from bits
                        // 16 to 23 of the fourth element of decimal.GetBits. Column values 2.500
                        // and 0.125 give places 3.
                        int places = 0;
                        foreach (DataRow ro in DataStore.Rows)
                        {
                            // Cells are read with 0M as the fallback value, which has scale 0 and
                            // never raises places.
                            decimal value = Noris.Srv.Datastore.GetItemDecimal(ro, c.Ordinal, 0M);
                            decimal normalized = value / 1.0000000000000000000000000000m;
                            int[] bits = decimal.GetBits(normalized);
                            int scale = (bits[3] >> 16) & 0xFF;
                            if (scale > places)
                                places = scale;
                        }
                        decimalPlaces.Add(c,places);
                    }
                    // k danému dateTime sloupci nalezni "nejpřesnější" hodnotu
                    else if (c.DataType.Name == "DateTime")
                    {
                        // dateAccuracy ends as 0 when no value has a time part, 1 when some value
                        // has hours or minutes but none has seconds, and 2 when any value has
                        // seconds. Milliseconds alone count as 0; 08:30:00 gives 1.
                        int dateAccuracy = 0;
                        foreach (DataRow ro in DataStore.Rows)
                        {
                            int accuracy = 0;
                            System.Nullable<DateTime> value = Noris.Srv.Datastore.GetItem<System.Nullable<DateTime>>(ro, c.Ordinal);
                            if (value.HasValue)
                            {
                                if (value.Value.Second > 0)
                                    accuracy = 2;
                                else if (value.Value.Minute > 0)
                                    accuracy = 1;
                                else if (value.Value.Hour > 0)
                                    accuracy = 1;
                            }
                            if (accuracy > dateAccuracy)
                                dateAccuracy = accuracy;
                            // 2 is the highest level, so the scan can stop at the first value that
                            // has seconds.
                            if (dateAccuracy > 1)
                                break;
                        }
                        datePlaces.Add(c, dateAccuracy);
                    }
                }
                writer.WriteEndElement();
                writer.WriteStartElement("DataRows");
                foreach (DataRow r in DataStore.Rows)
                {
                    writer.WriteStartElement("DR");
                    foreach (DataColumn c in DataStore.Columns)
                    {
                        writer.WriteStartElement("DC");
                        switch (c.DataType.Name)
                        {
                            case "Decimal":
                                decimal value = Noris.Srv.Datastore.GetItemDecimal(r, c.Ordinal, 0M);
                                // Every decimal is padded to the column's places in the user's
                                // culture: with places 3, 2.5 is written as 2.500 with that
                                // culture's decimal separator.
                                writer.WriteValue(value.ToString("F" + decimalPlaces[c].ToString(), Noris.Current.UserCulture()));
                                break;
                            case "DateTime":
                                System.Nullable<DateTime> date = Noris.Srv.Datastore.GetItem<System.Nullable<DateTime>>(r, c.Ordinal);
                                if (date.HasValue)
                                {
                                    // Level 0 uses the short date "d", 1 the date with short time
                                    // "g", and 2 the date with long time "G", all in the user's
                                    // culture; null dates fall back to the raw cell text.
                                    string format = "d";
                                    if (datePlaces[c] == 1)
                                        format = "g";
                                    if (datePlaces[c] == 2)
                                        format = "G";
                                    writer.WriteValue(date.Value.ToString(format, Noris.Current.UserCulture()));
                                }
                                else
                                    writer.WriteValue(r[c].ToString());
                                break;
                            default:
                                // Other types use the cell's ToString, which for DBNull is an
                                // empty string.
                                writer.WriteValue(r[c].ToString());
                                break;
                        }
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        public override string WriteToXmlName()
        {
            return "Browse";
        }

        /// <summary>
        /// Creates a datastore from a spec of name,type pairs: f_index as int, and f_column,
        /// f_operator, f_value, sort and type as strings.
        /// </summary>
        public static Datastore CreateRowFilterDS()
        {
            return Noris.Srv.Datastore.CreateDatastore("f_index,int,f_column,string,f_operator,string,f_value,string,sort,string,type,string");
        }

        /// <summary>
        /// Only stores the filter for the next WriteXmlAttributes, which may still reset the column
        /// or replace Undefined. Going through FilterValue resets Page to 0, and no data is
        /// reloaded here.
        /// </summary>
        public void SetRowFilter(int column, FilterOperators operation, string value)
        {
            _FilterColumn = column;
            _FilterOperator = operation;
            FilterValue = value;
        }

        /// <summary>
        /// Applies one client event to the browse state. It returns the row value for row events
        /// and "" for all others; novy is true only for browse_new. Sort, filter and navigation
        /// events update the state and then call LoadData.
        /// </summary>
        public string ZpracujUdalost(ref bool closed, SwiftEvent udalost, Noris.Srv.Datastore inputParams, SwiftDimension dimension, out bool novy)
        {
            novy = false;
            string back = "";
            switch (udalost)
            {
                case SwiftEvent.column_sorted:
                    // A missing column_index defaults to 1. The same column again flips the
                    // direction, while a different column starts ascending: column 2 twice gives
                    // ASC then DESC, and then column 3 gives ASC.
                    int col = Convert.ToInt32(inputParams.GetItemString(0, "column_index", "1"));
                    if (col == _SortedColumn)
                        _AscSorting = !_AscSorting;
                    else
                    {
                        _AscSorting = true;
                        _SortedColumn = col;
                    }
                    // A new sort order starts again from the first page.
                    Page = 0;
                    LoadData();
                    break;
                case SwiftEvent.row_selected:
                case SwiftEvent.row_deleted:
                case SwiftEvent.row_edited:
                case SwiftEvent.row_customed:
                    // All four row events return the same row_value parameter; the caller tells
                    // them apart by the event.
                    back = inputParams.GetItemString(0, "row_value", "");
                    break;
                case SwiftEvent.browse_new:
                    novy = true;
                    break;
                case SwiftEvent.browse_filtered:
                    // Each filter part is optional, and only the parts present change state.
                    // filter_value takes priority over code_value, which is passed through
                    // ParsovaniCarovehoKodu together with code_type and the dimension.
                    if( inputParams.ColumnsContains("filter_column"))
                        _FilterColumn = Convert.ToInt32(inputParams.GetItemString(0, "filter_column", "1"));
                    if (inputParams.ColumnsContains("filter_operator"))
                        _FilterOperator = (FilterOperators)Enum.Parse(typeof(FilterOperators), inputParams.GetItemString(0, "filter_operator", ""), false);
                    // Assigning FilterValue resets Page to 0; when neither value column is sent,
                    // the current page is kept.
                    if ( inputParams.ColumnsContains("filter_value") )
                        FilterValue = inputParams.GetItemString(0, "filter_value", "");
                    else if (inputParams.ColumnsContains("code_value"))
                    {
                        string codeValue = inputParams.GetItemString(0, "code_value", "");
                        string codeType = inputParams.GetItemString(0, "code_type", "");
                        FilterValue = ParsovaniCarovehoKodu(codeType, codeValue, dimension);
                    }
                    LoadData();
                    break;
                case SwiftEvent.nav_next:
                case SwiftEvent.nav_prev:
                    // Page moves by exactly one per event, and this method does not clamp it.
                    if (udalost == SwiftEvent.nav_next)
                        Page++;
                    else
                        Page--;
                    LoadData();
                    break;
                default:
                    // Any other event is reported as a warning and changes no state.
                    Noris.Message.Warning("Unsupported event '%0' of object '%1'.", udalost, this.GetType().ToString());
                    break;

            }
            return back;
        }
        /// <summary>The ref form some callers use (same as the out form).</summary>
        public string ZpracujUdalost<T>(ref bool closed, SwiftEvent udalost, Noris.Srv.Datastore inputParams, SwiftDimension dimension, ref T novy)
        {
            // T must be bool, bool? or object: the result goes through an object box and a cast,
            // so any other T throws InvalidCastException.
            string back = ZpracujUdalost(ref closed, udalost, inputParams, dimension, out bool found);
            novy = (T)(object)found;
            return back;
        }

        /// <summary>
        /// Returns 0 here without touching DataStore; ZpracujUdalost calls it after each sort,
        /// filter or page change.
        /// </summary>
        public virtual int LoadData()
        {
            return 0;
        }

    }


    /// <summary>
    ///  Prvek s platnou hodnotou
    /// </summary>
    [Serializable]
    public abstract class Control
    {
        /// <summary>
        /// Only subclasses can set the ID. A blank ID is neither written as an attribute nor
        /// indexed by IdControls.
        /// </summary>
        public string ID { get; protected set; }
        public string Text { get; set; } = "";
        public bool Invisible { get; set; } = false;
        public DockType Dock { get; set; } = DockType.Top;
        /// <summary>
        /// A public list: AddChildControl and InsertChildControl skip nulls and duplicates, but
        /// direct edits to the list bypass those checks.
        /// </summary>
        public List<Control> Controls = new List<Control>();

        public Control()
        {

        }

        /// <summary>
        /// Copies the subtree deeply: each child is recreated with Activator.CreateInstance(type,
        /// child), so every child type needs a public constructor that accepts its own type,
        /// otherwise MissingMethodException is thrown. Only ID, Text, Dock and Invisible are copied
        /// here; other fields are copied only by subclass copy constructors such as
        /// ValidatableControl's.
        /// </summary>
        public Control(Control from)
        {
            ID = from.ID;
            Text = from.Text;
            Dock = from.Dock;
            Invisible = from.Invisible;
            foreach( Control c in from.Controls )
            {
                Control newControl = (Control)Activator.CreateInstance(c.GetType(), c);
                AddChildControl(newControl);
            }
        }

        /// <summary>
        /// Duplicates are found with List.Contains, so adding the same instance twice leaves a
        /// single entry at its first position.
        /// </summary>
        public void AddChildControl(Control child)
        {
            if (child != null && !Controls.Contains(child))
                Controls.Add(child);
        }

        /// <summary>
        /// Inserting at the front makes the child the first one written by WriteXmlElement.
        /// </summary>
        public void InsertChildControl(Control child)
        {
            if (child != null && !Controls.Contains(child))
                Controls.Insert(0, child);
        }

        /// <summary>
        /// The default is not focusable; Button and Input override this.
        /// </summary>
        public virtual bool FocusAble()
        {
            return false;
        }

        /// <summary>
        /// Empty by default. Every subclass that gets written supplies its own element name, since
        /// XmlWriter cannot start an element with an empty name.
        /// </summary>
        public virtual string WriteToXmlName()
        {
            return "";
        }

        public virtual void WriteXmlAttributes(XmlWriter writer)
        {    
            // ID and Text are skipped when null, empty or whitespace.
            if (!String.IsNullOrWhiteSpace(ID))
                writer.WriteAttributeString("ID", ID);
            if (!String.IsNullOrWhiteSpace(Text))
                writer.WriteAttributeString("Text", Text);
        }

        public virtual void WriteXmlElement(XmlWriter writer)
        {
            // An invisible control writes nothing, which also hides its whole subtree; null
            // children are skipped.
            if (!Invisible)
            {
                writer.WriteStartElement(WriteToXmlName());
                WriteXmlAttributes(writer);
                foreach (Control c in Controls)
                    if (c != null)
                        c.WriteXmlElement(writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// By default codeValue is returned unchanged. Browse calls this for code_value filters, so
        /// a subclass can override it to build the filter value from code_type, code_value and the
        /// dimension.
        /// </summary>
        public virtual string ParsovaniCarovehoKodu(string codeType, string codeValue, SwiftDimension dimension)
        {
            return codeValue;
        }

        /// <summary>
        /// Walks the subtree depth first, each parent before its children, and adds every control
        /// with a non-blank ID. A repeated ID raises Noris.Message.Error; if that call returns,
        /// Dictionary.Add then throws ArgumentException for the same key.
        /// </summary>
        protected void IdControls(Dictionary<string, Control> dic)
        {
            if (!String.IsNullOrWhiteSpace(ID))
            {
                if (dic.ContainsKey(ID))
                    Noris.Message.Error("Duplicitní identifikátor '%0' formulářového objektu.", ID);
                dic.Add(ID, this);
            }
            foreach (Control c in Controls)
                if (c != null)
                    c.IdControls(dic);
        }

        /// <summary>
        /// Searches this control and all its descendants, but only those with a non-blank ID, so a
        /// control without an ID is never found. The dictionary is rebuilt on every call, and a
        /// duplicate ID anywhere in the tree makes the check fail as described at IdControls.
        /// </summary>
        public bool ContainsControl(Control control)
        {
            Dictionary<string, Control> dic = new Dictionary<string, Control>();
            IdControls(dic);
            return dic.ContainsValue(control);
        }
    }

    /// <summary>
    /// Jednoduchá obálka nad DataTable
    /// </summary>
    [Serializable]
    public class SwiftDataStore
    {
        /// <summary>
        /// Columns and Rows below return this table's live collections, so any change made through
        /// them changes Table itself.
        /// </summary>
        public readonly System.Data.DataTable Table;

        /// <summary>
        /// Vytvoří SwiftDataStore nad DataTable
        /// </summary>
        /// <param name="table"></param>
        public SwiftDataStore(System.Data.DataTable table)
        {
            // The given table is kept as is, so the caller and this wrapper share the same
            // DataTable instance.
            Table = table;
        }

        public System.Data.DataColumnCollection Columns
        {
            get { return Table.Columns; }
        }

        public System.Data.DataRowCollection Rows
        {
            get { return Table.Rows; }
        }

        public string SqlSelect { get; set; }

        /// <summary>
        /// Writes straight into the row; a bad row index or an unknown column name throws from
        /// DataTable.
        /// </summary>
        public void SetItem(int row, string columnName, Object value)
        {
            Table.Rows[row][columnName] = value;
        }

        /// <summary>
        /// Vrací počet datových řádků
        /// </summary>
        /// <returns></returns>
        public int RowCount()
        {
            return Table.Rows.Count;
        }

        /// <summary>
        /// Vrací datovou buňku jako string
        /// </summary>
        /// <param name="row"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public string GetItemString(int row, string columnName)
        {
            // DBNull.ToString gives "", so a null cell and an empty string look the same here.
            return Table.Rows[row][columnName].ToString();
        }

        /// <summary>
        /// Reader datové buňky jako string
        /// </summary>
        /// <param name="row"></param>
        /// <param name="columnName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public string GetItemString(int row, string columnName, string defaultValue)
        {
            // Only DBNull is replaced by defaultValue; a non-null empty string is returned as it
            // is.
            if (Convert.IsDBNull(Table.Rows[row][columnName]))
                return defaultValue;
            else
                return Table.Rows[row][columnName].ToString();
        }

        /// <summary>
        /// Vraci datovou buňku jako string
        /// </summary>
        /// <param name="row"></param>
        /// <param name="columnIndex"></param>
        /// <returns></returns>
        public string GetItemString(int row, int columnIndex)
        {
            return Table.Rows[row][columnIndex].ToString();
        }

        /// <summary>
        /// Reader datové buňky jako string
        /// </summary>
        /// <param name="row"></param>
        /// <param name="columnIndex"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public string GetItemString(int row, int columnIndex, string defaultValue)
        {
            if (Convert.IsDBNull(Table.Rows[row][columnIndex]))
                return defaultValue;
            else
                return Table.Rows[row][columnIndex].ToString();
        }

        /// <summary>
        /// Convert.ToInt32 throws InvalidCastException on DBNull, parses string cells, and rounds
        /// fractions to the nearest even number, so 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        public Int32 GetItemInt32(int row, string columnName)
        {
            return Convert.ToInt32(Table.Rows[row][columnName]);
        }

        /// <summary>
        /// Same conversion, except that DBNull returns defaultValue instead of throwing.
        /// </summary>
        public Int32 GetItemInt32(int row, string columnName, Int32 defaultValue)
        {
            if (Convert.IsDBNull(Table.Rows[row][columnName]))
                return defaultValue;
            else
                return Convert.ToInt32(Table.Rows[row][columnName]);
        }

        public Int32 GetItemInt32(int row, int columnIndex)
        {
            return Convert.ToInt32(Table.Rows[row][columnIndex]);
        }

        public Int32 GetItemInt32(int row, int columnIndex, Int32 defaultValue)
        {
            if (Convert.IsDBNull(Table.Rows[row][columnIndex]))
                return defaultValue;
            else
                return Convert.ToInt32(Table.Rows[row][columnIndex]);
        }

        /// <summary>
        /// Convert.ToDecimal throws InvalidCastException on DBNull; the overloads with a default
        /// return it instead.
        /// </summary>
        public decimal GetItemDecimal(int row, string columnName)
        {
            return Convert.ToDecimal(Table.Rows[row][columnName]);
        }

        public decimal GetItemDecimal(int row, string columnName, decimal defaultValue)
        {
            if (Convert.IsDBNull(Table.Rows[row][columnName]))
                return defaultValue;
            else
                return Convert.ToDecimal(Table.Rows[row][columnName]);
        }

        public decimal GetItemDecimal(int row, int columnIndex)
        {
            return Convert.ToDecimal(Table.Rows[row][columnIndex]);
        }

        public decimal GetItemDecimal(int row, int columnIndex, decimal defaultValue)
        {
            if (Convert.IsDBNull(Table.Rows[row][columnIndex]))
                return defaultValue;
            else
                return Convert.ToDecimal(Table.Rows[row][columnIndex]);
        }

        /// <summary>
        /// Vrací index nějállého řádku, jenž koresponduje s filterem expression
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        public int FindRow(string expression)
        {
            // The expression uses DataColumn expression syntax, for example "ID = 5", and a
            // malformed one throws. The result is the index in Rows of the first row that Select
            // returns, or -1 when no row matches.
            System.Data.DataRow[] rows = Table.Select(expression);
            if (rows.Length > 0)
                return Table.Rows.IndexOf(rows[0]);
            else
                return -1;
        }

        /// <summary>
        /// Smaže řádek
        /// </summary>
        /// <param name="row"></param>
        public void DeleteRow(int row)
        {
            // RemoveAt removes the row at once instead of marking it deleted, so every later index
            // shifts down by one: after deleting row 2, the old row 3 is row 2.
            Table.Rows.RemoveAt(row);
        }

        public System.Data.DataRow NewRow()
        {
            // Returns a detached row with the table's schema; it is not part of Rows until it is
            // added to them.
            return Table.NewRow();
        }

        public string GetSqlSelect()
        {
            // Returns the same value as the SqlSelect property, which the server-datastore Browse
            // constructor fills.
            return SqlSelect;
        }
    }
}
