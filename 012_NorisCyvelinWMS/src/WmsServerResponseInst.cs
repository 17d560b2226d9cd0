/*
 * Runs a server-side WMS form session. The current Swift.SwiftForm is stored as a
 * binary-serialized snapshot in client snapshot records, which are chained by their caller
 * attribute. Reset creates the first snapshot and form, and Duplicate reloads the form from a
 * stored snapshot. ZpracujParametry then handles a client event: it pushes new forms onto the
 * chain or returns to callers, and writes the form as XML into this record. _Form and
 * _ClientSnapshot are shared state, and Reset or Duplicate must run first so that _Form is set.
 */
using Noris.LCS.Base;
using Noris.Srv;
using Noris.UI.Window;
using Noris.UI;
using Noris.Cyvelin.WMS.Stores;
using System.Data;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml;

namespace Noris.Cyvelin.WMS
{
    public class WmsServerResponseInst : NrsInstance
    {
        public static int CisloTridy = 22429;
        public static int CisloPoradace = 22408;
        /// <summary>
        /// Disables the NEW command under the first menu-bar entry, if that command is found.
        /// </summary>
        public static void SetWindowParams(WindowParamsEventArgs e)
        {
            Menu menu = e.Menu;
            MenuItem rootItem = menu.MenuBar[0];
            MenuItem item = null;

            item = rootItem.Find("NEW", MenuItem.ItemTypes.COMMAND);
            if (item != null)
                item.Enable = false;
        }

        /// <summary>
        /// _Form is the active form and _ClientSnapshot is the number of the snapshot record that
        /// stores it; the two change together whenever a form is pushed or popped.
        /// </summary>
        private Swift.SwiftForm _Form = null;
        private int _ClientSnapshot = 0;

        protected override void ResetAfter (ResetEventArgs e)
        {
            // A missing user-data value yields 0.
            int iSklad = e.UserData.GetInt32("sklad", 0);
            int iModul = e.UserData.GetInt32("modul", 0);
            int iUzivatel = e.UserData.GetInt32("uzivatel", 0);

            Master.SetItem(0, "datum_vzniku", Globals.GetDate());
            Master.SetItem(0, "sklad", iSklad);
            Master.SetItem(0, "modul", iModul);
            Master.SetItem(0, "uzivatel", iUzivatel);

            // Creates the root snapshot record for the warehouse and builds the starting FModul
            // form.
            using (INrsInstance ser = NrsInstance.GetInstance(WmsClientSnapshotInst.CisloTridy, WmsClientSnapshotInst.CisloPoradace))
            {
                ser.Reset();
                ser.Master.SetItem(0, "sklad", iSklad);
                ser.Update();
                _ClientSnapshot = ser.RecordNumber;
                _Form = new FModul(iSklad, iUzivatel, iModul);
            }
        }

        protected override void DuplicateAfter(DuplicateEventArgs e)
        {
            // A duplicated record carries the snapshot number of its source, and a zero number
            // raises an error message before the snapshot is read.
            _ClientSnapshot = Master.GetItemInt32(0, "wms_client_snapshot", 0);
            if (_ClientSnapshot == 0)
                Message.Error("GatWMS023269");

            byte[] buf = SqlSelect.GetAttribute<byte[]>(WmsClientSnapshotInst.CisloTridy, _ClientSnapshot, "snapshot");
            _Form = (Swift.SwiftForm)_ByteArrayToObject(buf);
        }

        /// <summary>
        /// Returns true only when the form completed the event and the chain unwound to a snapshot
        /// whose caller is 0. Opening a new form, or stopping at a caller that is not yet complete,
        /// returns false.
        /// </summary>
        public bool ZpracujParametry(Datastore inputParams, Datastore formValues)
        {
            bool bResult = false;
            int iCaller = 0;
            int iSklad = _Form.Sklad;

            // a) nejprve stant funkci Zpracuj udalost, ktera v kanale klienta je vzdycky CID > 0
            if (inputParams.GetItemInt32(0, "CID", 0) > 0)
            {
                Swift.SwiftForm oNewForm = null;
                bResult = _Form.ZpracujUdalost(inputParams, formValues, out oNewForm);

                // A new form from the event is pushed, and the false result keeps the unwinding
                // loop from running.
                if (oNewForm != null)
                {
                    _NewForm(oNewForm);
                    bResult = false;
                }
                else
                {
                    iCaller = SqlSelect.GetAttributeInt32
                        (WmsClientSnapshotInst.CisloTridy, _ClientSnapshot, "caller");

                    // Each pass closes the finished snapshot and resumes its caller. Example:
                    // chain 30 → 20 → 10, where the caller of 10 is 0. If 30 and then 20 complete,
                    // both are closed, and the loop ends on 10 with iCaller 0.
                    while (bResult && iCaller > 0)
                    {
                        SqlSelect.ExecuteNonQuery($@"update lcs.wms_client_snapshot set closed = 'A' where cislo_nonsubjektu = {Format.ToSql(_ClientSnapshot)}");
                        _ClientSnapshot = iCaller;

                        byte[] buf = SqlSelect.GetAttribute<byte[]>(WmsClientSnapshotInst.CisloTridy, iCaller, "snapshot");

                        // Read before _Form is replaced, because the key and parameters belong to
                        // the form that just finished.
                        string flowKey = _Form.FlowKey;
                        Swift.SwiftKeyValueList flowParams = _Form.FlowParams;
                        _Form = (Swift.SwiftForm)_ByteArrayToObject(buf);

                        bResult = _Form.ZpracujComeBack(flowKey, flowParams, out oNewForm);
                        if (oNewForm != null)
                        {
                            _NewForm(oNewForm);
                            bResult = false;
                        }
                        // iCaller now equals _ClientSnapshot, so this reads the caller of the
                        // resumed snapshot.
                        iCaller = SqlSelect.GetAttributeInt32
                            (WmsClientSnapshotInst.CisloTridy, iCaller, "caller");
                    }
                }
            }

            // b) potom vytvorit XML s pozadavky pro klienta
            StringBuilder builder = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = Encoding.UTF8;

            using (XmlWriter writer = XmlWriter.Create(builder, settings))
            {
                writer.WriteStartDocument();
                _Form.WriteXmlElement(writer);
                writer.WriteEndDocument();
            }
            string wmsForm = builder.ToString();
            Master.SetItem(0, "form", wmsForm);
            // Also saves the current form back into its snapshot, so the next request resumes from
            // this state.
            Master.SetItem(0, "wms_client_snapshot", _ClientSnapshot);

            SqlSelect.SetAttribute(WmsClientSnapshotInst.CisloTridy, _ClientSnapshot, "snapshot", _ObjectToByteArray(_Form));

            bool bResponse = bResult && iCaller == 0;

            // When the response is not final and the config flag is "A", a change of warehouse
            // during processing is reported with both references.
            if (!bResponse && WmsConfig.Current.oznamovat_zmeny_skladu == "A" && iSklad != 0 && iSklad != _Form.Sklad)
                Message.Warning("GatWMS023253", SqlSelect.GetReference(iSklad), SqlSelect.GetReference(_Form.Sklad));
            return bResponse;
        }

        /// <summary>
        /// Saves the current form, then pushes newForm as a new snapshot whose caller is the
        /// current one. A ChildForm is pushed on top of it in the same way.
        /// </summary>
        private void _NewForm(Swift.SwiftForm newForm)
        {
            byte[] buf = _ObjectToByteArray(_Form);
            SqlSelect.SetAttribute(WmsClientSnapshotInst.CisloTridy, _ClientSnapshot, "snapshot", buf);

            _NewSnapshot(newForm);

            if (newForm.ChildForm != null)
            {
                // At this point _Form is newForm, and it is stored in its own snapshot before the
                // child is pushed.
                SqlSelect.SetAttribute(WmsClientSnapshotInst.CisloTridy, _ClientSnapshot, "snapshot", _ObjectToByteArray(_Form));
                _NewSnapshot(newForm.ChildForm);
            }
        }

        /// <summary>
        /// Duplicates the current snapshot record, links it back through caller, and makes the new
        /// record and newForm current.
        /// </summary>
        private void _NewSnapshot(Swift.SwiftForm newForm)
        {
            using (INrsInstance last = NrsInstance.GetInstance(WmsClientSnapshotInst.CisloTridy, WmsClientSnapshotInst.CisloPoradace))
            {
                last.Duplicate(_ClientSnapshot);
                last.Master.SetItem(0, "caller", _ClientSnapshot);
                last.Update();
                _ClientSnapshot = last.RecordNumber;
                _Form = newForm;
            }
        }
       
        /// <summary>
        /// Null input returns null; otherwise the object graph is serialized with BinaryFormatter.
        /// </summary>
        private byte[] _ObjectToByteArray(object obj)
        {
            if (obj == null)
                return null;
            BinaryFormatter bf = new BinaryFormatter();
            using (var ms = new MemoryStream())
            {
                bf.Serialize(ms, obj);
                return ms.ToArray();
            }
        }

        private object _ByteArrayToObject(byte[] arrBytes)
        {
            using (MemoryStream memStream = new MemoryStream())
            {
                BinaryFormatter binForm = new BinaryFormatter();
                memStream.Write(arrBytes, 0, arrBytes.Length);
                // The stream must be rewound after writing, or Deserialize would start at the end.
                memStream.Seek(0, SeekOrigin.Begin);
                object obj = binForm.Deserialize(memStream);
                return obj;
            }
        }
    }
}
