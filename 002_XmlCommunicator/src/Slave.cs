/*
 * Serializes slave entries. Slaves wraps its list of Slave items in a SLAVES element with an
 * optional action attribute. Each Slave writes its entry id and row, then its attributes, then its
 * relations inside a SLAVE element. Nothing at all is written when the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace XmlCommunicator
{
    public class Slaves
    {
        private SlavesAction _action;

        public SlavesAction Action
        {
            get { return _action; }
            set { _action = value; }
        }
        public List<Slave> Entries
        {
            get { return _Slaves; }
            // Must not be set to null, because WriteSlave reads Count without a check.
            set { _Slaves = value; }
        }


        private List<Slave> _Slaves = new List<Slave>();
        
        public Slaves(SlavesAction action)
        {
            _action = action;
        }
        /// <summary>
        /// The default action is Replace, which WriteSlave never writes as an attribute.
        /// </summary>
        public Slaves()
            : this(SlavesAction.Replace)
        {
        }





            internal
        void WriteSlave(XmlWriter wr) {
            if (_Slaves.Count > 0) {
                wr.WriteStartElement("SLAVES");

                // Only non-Replace actions are written, as the lower-cased member name.
                if (_action != SlavesAction.Replace) wr.WriteAttributeString("action", _action.ToString().ToLower());
                    foreach (Slave slave in _Slaves) 
                        slave.WriteSlave(wr);

                wr.WriteFullEndElement();
            }
            
            
        }
    }

    
    public class Slave
    {        
        private int _EntryID;
        public int EntryID
        {
            get { return _EntryID; }
            set { _EntryID = value; }
        }

        private int _row;
        /// <summary>
        /// Nemusí se zadávat.
        /// </summary>
        public int ROW
        {
            get { return _row; }
            set { _row = value; }
        }

        private List<Attribute> _Attributes = new List<Attribute>();
        public List<Attribute> Attributes
        {
            get{ return _Attributes; }
        }

        private List<Relation> _Relations = new List<Relation>();
        public List<Relation> Relations
        {
            get{ return _Relations; }
        }


        internal
        void WriteSlave(XmlWriter wr) {
            wr.WriteStartElement("SLAVE");

            // ENTRYID and ROW are written only when positive, so leaving either at 0 omits it.
            if(_EntryID > 0) wr.WriteAttributeString("ENTRYID",_EntryID.ToString());
            if(_row > 0 ) wr.WriteAttributeString("ROW", _row.ToString() );
            
            // Write attributes
            foreach(Attribute attr in _Attributes) {
                // Attribute elements always come before RELATION elements inside SLAVE.
                attr.WriteAttribute(wr);
            }
            // Write relations
            foreach(Relation rel in _Relations) {
                // A Relation with neither a positive id nor a name throws ArgumentException here,
                // leaving the writer inside an open SLAVE element.
                rel.WriteRelation(wr);
            }
            wr.WriteFullEndElement();// Close SLAVE

        }
    }

}
