// Stands in for the ERP application server: its ServiceGate request processing (Noris.Srv.ServiceGate).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Noris.Srv.ServiceGate
{
    /// <summary>The data stores a ServiceGate request carried (USERDATA).</summary>
    public partial class ServiceGateUserData
    {
        private readonly List<Datastore> _Datastores;

        public ServiceGateUserData(IEnumerable<Datastore> datastores) { _Datastores = new List<Datastore>(datastores); }

        public List<Datastore> GetDatastores() => new List<Datastore>(_Datastores);
    }

    /// <summary>
    /// Processes a ServiceGate request in the server: INSERTUPDATE writes each RECORD (its
    /// ATTRIBUTEs into the header, SLAVES/SLAVE into entry rows) to an instance of CLASSID —
    /// the stored record SUBJECTID, or a new one — and DELETE removes each RECORD. The answer is
    /// INSERTUPDATERESULT / DELETERESULT with STATE SUCCESS and the RECORDs written, or STATE
    /// FAIL with DETAIL/TEXT.
    /// </summary>
    public partial class ServiceGateProcessor
    {
        public string ProcessRequest(string xmlIn)
        {
            XElement request = XDocument.Parse(xmlIn).Root;
            XElement result = new XElement(request.Name.LocalName + "RESULT");
            try
            {
                XElement records = new XElement("RESULTEDRECORDS");
                foreach (XElement record in request.Elements("RECORD"))
                    records.Add(request.Name.LocalName == "DELETE" ? Delete(record) : InsertUpdate(record));
                result.Add(new XAttribute("STATE", "SUCCESS"), records);
            }
            catch (Exception ex) when (ex is NrsException || ex is FormatException || ex is ArgumentException || ex is InvalidCastException)
            {
                result.Add(new XAttribute("STATE", "FAIL"), new XElement("DETAIL", new XAttribute("LEVEL", "APPLICATION"), new XElement("TEXT", ex.Message)));
            }
            return result.ToString();
        }

        private static int Int(XElement e, string name) => e.Attribute(name) == null ? 0 : int.Parse(e.Attribute(name).Value);

        private static XElement InsertUpdate(XElement record)
        {
            int classNumber = Int(record, "CLASSID");
            int subject = Int(record, "SUBJECTID");
            using (INrsInstance inst = subject > 0 ? NrsInstance.GetInstance(classNumber, subject) : NrsInstance.GetInstance(classNumber))
            {
                if (Int(record, "FOLDERID") > 0) ((NrsInstance)inst).FolderNumber = Int(record, "FOLDERID");
                if (record.Attribute("NAME") != null) inst.Name = record.Attribute("NAME").Value;
                if (record.Attribute("REFERENCE") != null) inst.Reference = record.Attribute("REFERENCE").Value;
                foreach (XElement attribute in record.Elements("ATTRIBUTE"))
                    inst.Master.SetItem(0, attribute.Attribute("name").Value, attribute.Value);
                foreach (XElement slave in record.Elements("SLAVES").Elements("SLAVE"))
                {
                    int row = inst.Entries.InsertRow();
                    foreach (XElement attribute in slave.Elements("ATTRIBUTE"))
                        inst.Entries.SetItem(row, attribute.Attribute("name").Value, attribute.Value);
                }
                inst.Update();
                return new XElement("RECORD", new XAttribute("CLASSID", classNumber), new XAttribute("SUBJECTID", inst.RecordNumber));
            }
        }

        private static XElement Delete(XElement record)
        {
            NrsInstance.Delete(Int(record, "CLASSID"), Int(record, "SUBJECTID"));
            return new XElement(record);
        }
    }
}
