/*
 * Describes one relation, identified by id or name, with an orientation, an action and a list of
 * Record items, and writes it as a RELATION element. Every constructor chains down to the
 * four-argument one, which stores id, orientation, trigger flag and action. The shorter forms
 * default the action to replace. Two of them also add records built from a class id, a folder id
 * and one or more subject ids. WriteRelation prefers the id over the name and throws
 * ArgumentException when neither can be used.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Xml;

namespace XmlCommunicator
{
    public class Relation 
    {
        /// <summary>
        /// Always overwritten by the constructor. Only values above 0 are written; 0 or a negative
        /// id falls back to RelName.
        /// </summary>
        private int RelId = -1;
        
        private string _RelName = string.Empty;
        private RelationSide _Orientation;
        private List<Record> _Records = new List<Record>();
        private bool _TriggerItemChangeEvents;
        private RelationAction _Action;


        public List<Record> Records { get { return _Records; } }

        public string RelName
        {
            get { return _RelName; }
            set { _RelName = value; }
        }
        public int RelationID
        {
            get { return RelId; }
        }

        public RelationAction Action { get { return _Action; } }

        public RelationSide Orientation
        {
            get { return _Orientation; }
        }

        public bool TriggerItemChangeEvents
        {
            get { return _TriggerItemChangeEvents; }
            set { _TriggerItemChangeEvents = value;}
        }

        /// <summary>
        /// Null SqlInt32 ids are skipped. For example, ids {5, Null, 7} yield two records with
        /// subject ids 5 and 7, both sharing classId and folderId.
        /// </summary>
        public Relation(int relId, RelationSide orientation, bool triggerItemChangeEvents, int classId, int folderId, IEnumerable<SqlInt32> subjectIds) : this(relId,orientation,triggerItemChangeEvents)
        {
            foreach (SqlInt32 id in subjectIds) {
                if(!id.IsNull) {
                    Record record = new Record();
                    record.SubjectID = id.Value;
                    record.ClassID = classId;
                    record.FolderID =  folderId;
                    _Records.Add(record);
                }
            }
        }

         public Relation(int relId, RelationSide orientation,  bool triggerItemChangeEvents, int classId, int folderId, int subjectId ) : this (relId,orientation,triggerItemChangeEvents) {
            Record record = new Record();
            record.SubjectID = subjectId;
            record.ClassID = classId;
            record.FolderID =  folderId;
            _Records.Add(record);
        }


        /// <summary>
        /// Defaults Action to replace. Action has no setter, so any other action needs the
        /// four-argument constructor.
        /// </summary>
        public Relation(int relId, RelationSide orientation, bool triggerItemChangeEvents) : this(relId,orientation,triggerItemChangeEvents, RelationAction.replace) {
            
        }

        public Relation(int relId, RelationSide orientation, bool triggerItemChangeEvents, RelationAction action ) {
            RelId = relId;
            _Orientation = orientation;
            _TriggerItemChangeEvents = triggerItemChangeEvents;
            _Action = action;
        }

        
        internal void WriteRelation(XmlWriter wr){
            wr.WriteStartElement("RELATION");
            if(RelId > 0) wr.WriteAttributeString("RELID",RelId.ToString());
            else if(!string.IsNullOrEmpty(_RelName)) wr.WriteAttributeString("RELNAME",_RelName);
            else throw new ArgumentException("Číslo vztahu nebo nazev musí být zadán");
            // Any orientation other than Right is written as "L".
            wr.WriteAttributeString("ORIENTATION",  ( _Orientation == RelationSide.Right? "R":"L" ) );
            // When false the attribute is left out, not written as "false".
            if(_TriggerItemChangeEvents) wr.WriteAttributeString("triggerItemChangeEvents","true"); 
            // The enum member name is written as is, e.g. "replace".
            wr.WriteAttributeString("action",_Action.ToString());
            foreach(Record rec in _Records) {
                rec.WriteRecord(wr);
            }
            // An explicit end tag is written even when there are no records.
            wr.WriteFullEndElement();// Close RELATION
        }

    }

}
