using System;
using System.Collections.Generic;
using System.Xml;

namespace XmlCommunicator
{
    /// <summary>
    /// Implementation of Record with all writing methods.
    /// </summary>
    public class Record
    {
        private int _SubjectID;
        private int _ClassID;
        private string _ClassName;
        private string _Name;
        private string _Reference;
        /// <summary>
        /// This starts as empty so the keyAttributes attribute is left out unless it is set.
        /// </summary>
        private string _keyAttributes = string.Empty;
        private int _FolderID;
        private string _FolderName;
        private List<Attribute> _Attributes = new List<Attribute>();
        private List<Relation> _Realtions = new List<Relation>();
        /// <summary>
        /// The slave collection always exists, so WriteRecord can call WriteSlave without a null
        /// check.
        /// </summary>
        internal Slaves _Polozky = new Slaves();

        /// <summary>
        /// SubjectID of the record.
        /// </summary>
        public int SubjectID { get { return _SubjectID; } set { _SubjectID = value; } }

        /// <summary>
        /// ClassID of the record.
        /// </summary>
        public int ClassID { get { return _ClassID; } set { _ClassID = value; } }

        /// <summary>
        /// ClassName of the record.
        /// </summary>
        public string ClassName { get { return _ClassName; } set { _ClassName = value; } }

        /// <summary>
        /// Name of the record. Usually first attribute of the class.
        /// </summary>
        public string NAME { get { return _Name; } set { _Name = value; } }

        /// <summary>
        /// Reference value.
        /// </summary>
        public string REFERENCE { get { return _Reference; } set { _Reference = value; } }

        /// <summary>
        /// String with key attributes.
        /// </summary>
        public string KeyAttributes { get { return _keyAttributes; } set { _keyAttributes = value; } }

        /// <summary>
        /// FolderID of the record.
        /// </summary>
        public int FolderID { get { return _FolderID; } set { _FolderID = value; } }

        /// <summary>
        /// FolderName of the record.
        /// </summary>
        public string FolderName { get { return _FolderName; } set { _FolderName = value; } }

        /// <summary>
        /// List of the Attribures.
        /// </summary>
        public List<Attribute> Attributes { get { return _Attributes; } set { _Attributes = value; } }

        /// <summary>
        /// List of the Relations.
        /// </summary>
        public List<Relation> Relations { get { return _Realtions; } set { _Realtions = value; } }
        
        internal Slaves Entries { get { return _Polozky; } set { _Polozky = value; } }

        /// <summary>
        /// Creates new Record instance.
        /// </summary>
        public Record() { }

        /// <summary>
        /// Creates new Record instance.
        /// </summary>
        /// <param name="classnumber">ClassID.</param>
        /// <param name="subjectID">SubjectID.</param>
        public Record(int classnumber, int subjectID)
        {
            this._SubjectID = subjectID;
            _ClassID = classnumber;
        }

        internal virtual void WriteRecord(XmlWriter wr)
        {
            wr.WriteStartElement("RECORD");
            // Zero IDs and empty strings are left out, so a record with only a ClassID has no
            // SUBJECTID and is sent without one.
            if (_ClassID > 0) wr.WriteAttributeString("CLASSID", _ClassID.ToString());
            if (!String.IsNullOrEmpty(_ClassName)) wr.WriteAttributeString("CLASSNAME", _ClassName);
            if (_SubjectID > 0) wr.WriteAttributeString("SUBJECTID", _SubjectID.ToString());
            if (_FolderID > 0) wr.WriteAttributeString("FOLDERID", _FolderID.ToString());
            if (!String.IsNullOrEmpty(_Name)) wr.WriteAttributeString("NAME", _Name);
            if (!String.IsNullOrEmpty(_Reference)) wr.WriteAttributeString("REFERENCE", _Reference);
            if (!String.IsNullOrEmpty(_keyAttributes)) wr.WriteAttributeString("keyAttributes", _keyAttributes);

            // Within a RECORD, the order is attributes, then relations, then slave entries.
            foreach (Attribute attr in _Attributes)
            {
                attr.WriteAttribute(wr);
            }
            foreach (Relation rltn in _Realtions)
            {
                rltn.WriteRelation(wr);
            }
            _Polozky.WriteSlave(wr);
            wr.WriteEndElement();
        }
    }

    /// <summary>
    /// Attribute of a record.
    /// </summary>
    public class Attribute
    {
        /// <summary>
        /// Name of the attribute.
        /// </summary>
        public string Name;
        /// <summary>
        /// Value of the attribute.
        /// </summary>
        public string Value;

        /// <summary>
        /// Whether item change events are triggered for the attribute.
        /// </summary>
        public bool TriggerItemChangeEvents = false;

        /// <summary>
        /// Creates new Attribute instance.
        /// </summary>
        /// <param name="name">Attribute name.</param>
        /// <param name="value">Attribute value.</param>
        /// <param name="triggerItemChangeEvents">Writing switch.</param>
        public Attribute(string name, string value, bool triggerItemChangeEvents)
        {
            this.Name = name;
            this.Value = value;
            this.TriggerItemChangeEvents = triggerItemChangeEvents;
        }

        internal void WriteAttribute(XmlWriter r)
        {
            r.WriteStartElement("ATTRIBUTE");
            r.WriteAttributeString("name", Name);
            // The flag is written only when true; false is expressed by leaving the attribute out.
            if (TriggerItemChangeEvents) r.WriteAttributeString("triggerItemChangeEvents", "true");
            // Invalid XML characters are stripped from the value so that CheckCharacters does not
            // throw. A null value throws here.
            r.WriteString(XmlRequest.CleanInvalidXmlChars(Value));
            // A full end element keeps an empty value as an open and close tag pair rather than a
            // self-closing element.
            r.WriteFullEndElement();
        }
    }
}
