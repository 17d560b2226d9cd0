/*
 * A two-list dialog in which the user moves keys between an "All" list and a "Selected" list. The
 * caller creates it with a title and an up/down-button flag, and sets AllItems and SelectedKeys
 * before the page initializes. SetControlParams labels and configures the list control, and
 * InitDynamicPage splits AllItems into the two lists. On the OK button, the keys from the target
 * list replace SelectedKeys and Cancelled becomes false. Callers should read SelectedKeys only
 * when Cancelled is false.
 */
using System.Collections.Generic;
using System.Data;
using Noris.Srv;
using Noris.UI;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Dialog with two list boxes for choosing
    /// selected items out of all items.
    /// </summary>
    public class DoubleListBox : NrsDynamicPage
    {
        /// <summary>
        /// Links SetControlParams, InitDynamicPage and ItemButtonClicked to the same list control
        /// on the page template.
        /// </summary>
        private const string _ControlId = "cb_doublelb";

        private string _title;
        private bool _upDownButtons;

        /// <summary>
        /// All offered items (key, text).
        /// </summary>
        public Dictionary<string, string> AllItems { private get; set; }

        /// <summary>
        /// Keys of the selected items.
        /// </summary>
        public StringArray SelectedKeys { get; set; }

        /// <summary>
        /// False only when the dialog was confirmed.
        /// </summary>
        public bool Cancelled { get; private set; } = true;

        public DoubleListBox(string title, bool upDownButtons)
        {
            Template = "/App/Cyvelin/WMS/Forms/w_DoubleLB.page.xml";
            _title = title;
            _upDownButtons = upDownButtons;
        }

        public override void PreInitDynamicPage(PreInitDynamicPageEventArgs e)
        {
            e.WindowStyle = Noris.UI.Window.WindowStyles.Dialog;
        }

        /// <summary>
        /// Configures only the DoubleLB whose id matches _ControlId. Any other control gets just
        /// the base settings.
        /// </summary>
        public override void SetControlParams(NrsDynPageControl dpc)
        {
            base.SetControlParams(dpc);

            DoubleLB listBox = dpc as DoubleLB;
            if (listBox != null && listBox.ControlId == _ControlId)
            {
                listBox.LabelSource = "All";
                listBox.LabelTarget = "Selected";
                listBox.UpDownButtons = _upDownButtons;
            }
        }

        /// <summary>
        /// Source list: each AllItems key not in SelectedKeys, in dictionary enumeration order.
        /// Target list: SelectedKeys in their own order, skipping keys absent from AllItems.
        /// Example: AllItems {A,B,C} and SelectedKeys [C,X] give source A,B and target C.
        /// </summary>
        public override void InitDynamicPage(InitDynamicPageEventArgs e)
        {
            e.OnCloseQuery = false;

            DoubleLB listBox = ChildControls.Get<DoubleLB>(_ControlId);
            DataRow row;

            Datastore source = Datastore.CreateDatastore("code,string,value,string");
            foreach (string key in AllItems.Keys)
            {
                if (!SelectedKeys.Contains(key))
                {
                    source.InsertRow(out row);
                    row["code"] = key;
                    row["value"] = AllItems[key];
                }
            }
            listBox.CodeTableSource.CodeTabDs = (DataTable)source;

            Datastore target = Datastore.CreateDatastore("code,string,value,string");
            foreach (string key in SelectedKeys)
            {
                if (AllItems.ContainsKey(key))
                {
                    target.InsertRow(out row);
                    row["code"] = key;
                    row["value"] = AllItems[key];
                }
            }
            listBox.CodeTableTarget.CodeTabDs = (DataTable)target;
        }

        public override string GetTitle()
        {
            return _title;
        }

        /// <summary>
        /// Buttons other than ButtonOK get only the base handling, so SelectedKeys and Cancelled
        /// keep their values.
        /// </summary>
        protected override void ItemButtonClicked(ItemButtonClickedEventArgs e)
        {
            base.ItemButtonClicked(e);

            if (e.ActualItem != "ButtonOK")
            {
                return;
            }

            DoubleLB listBox = ChildControls.Get<DoubleLB>(_ControlId);
            StringArray selected;
            listBox.FormGetSelectedItems(out selected);
            SelectedKeys = selected;
            Cancelled = false;
            Close();
        }
    }
}
