using System;
using System.Collections.Generic;
using System.Xml;

namespace XmlCommunicator
{
    /// <summary>
    /// Definition for all possible entites in relations.
    /// </summary>
    public class AdHocFilter
    {
        /// <summary>
        /// Sets and creates new relation between two classes and inserts it into Entities collection.
        /// </summary>
        /// <param name="EntityID">EntityID of the relation.</param>
        /// <param name="ClassID">ClassID of the relation.</param>
        /// <param name="RelationID">RelationID of the relation.</param>
        /// <param name="RelSide">RelationSide of the relatin.</param>
        public void NewRelation(int EntityID, int ClassID, int RelationID, RelationSide RelSide)
        {
            // Each call adds a new entity even if the same EntityID is already present.
            AHRelation rel = new AHRelation(RelationID, RelSide);
            AHEntity entity = new AHEntity(EntityID, ClassID, rel);
            _Entities.Add(entity);
        }

        /// <summary>
        /// Sets and creates new child relation between two classes and inserts it into Entities collection.
        /// </summary>
        /// <param name="EntityID">EntityID of the relation.</param>
        /// <param name="ClassID">ClassID of the relation.</param>
        /// <param name="RelationID">RelationID of the relation.</param>
        /// <param name="RelSide">RelationSide of the relatin.</param>
        /// <param name="parentID">Parent relation ID of the relation.</param>
        public void NewChildRelation(int EntityID, int ClassID, int RelationID, RelationSide RelSide, int parentID)
        {
            AHRelation rel = new AHRelation(RelationID, RelSide);
            // ParentID links this entity to another entity's ID in the written XML; it is written
            // only when greater than 0.
            AHEntity entity = new AHEntity(EntityID, ClassID, rel, parentID);
            _Entities.Add(entity);
        }        

        /// <summary>
        /// Defines or updates main class with the Relation definition.
        /// </summary>
        /// <param name="entityID">EntityID of the relation.</param>
        /// <param name="RelationID">RelationID of the relation.</param>
        /// <param name="RelSide">RelationSide of the relatin.</param>
        /// <param name="filterOperator">Operator of the relation filter.</param>
        /// <param name="value1">First value to compare with filter.</param>
        /// <param name="value2">Second value to compare with the filter.</param>
        public void AddFilterRelation(int entityID, int RelationID, RelationSide RelSide, AHOperator filterOperator, object value1, object value2)
        {
            AHItem item = new AHItem();
            item.EntityID = entityID;
            item.Operator = filterOperator;
            // Values are stored as text from ToString, so numbers and dates take the current
            // culture's format.
            item.Value1 = value1 == null ? null : value1.ToString();
            item.Value2 = value2 == null ? null : value2.ToString();

            AHRelation rel = new AHRelation(RelationID, RelSide);
            // A relation item has no Attribute, which is what makes WriteFilter write its relation
            // branch.
            item.Relation = rel;

            _Items.Add(item);

        }

        /// <summary>
        /// Defines or updates main class with Attribute definition.
        /// </summary>
        /// <param name="entityID">EntityID of the attribute.</param>
        /// <param name="classID">ClassID of the attribute.</param>
        /// <param name="rowType">RowType of the attribute.</param>
        /// <param name="colName">Modified XML attribute name.</param>
        /// <param name="filterOperator">Operator of the attribute filter.</param>
        /// <param name="value1">First value to compare with filter.</param>
        /// <param name="value2">Second value to compare with the filter.</param>
        public void AddFilterAttribute(int entityID, int classID, AHRowType rowType, string colName, AHOperator filterOperator, object value1, object value2 = null)
        {
            AHItem item = new AHItem();
            item.EntityID = entityID;
            item.Operator = filterOperator;
            item.Value1 = value1 == null ? null : value1.ToString();
            item.Value2 = value2 == null ? null : value2.ToString();

            // When an item has both parts, the writer uses the attribute and ignores any relation.
            AHAttribute attr = new AHAttribute();
            attr.Name = colName;
            attr.RowType = rowType;
            attr.ClassID = classID;
            item.Attribute = attr;

            _Items.Add(item);
        }

        /// <summary>
        /// ClassID.
        /// </summary>
        public int ClassID { get { return _ClassID; } set { _ClassID = value; } }

        /// <summary>
        /// FolderID.
        /// </summary>
        public int FolderID { get { return _FolderID; } set { _FolderID = value; } }

        /// <summary>
        /// Collection of all defined entities in relations.
        /// </summary>
        public List<AHEntity> Entities { get { return _Entities; } set { _Entities = value; } }

        /// <summary>
        /// Collection of all defined items for filter.
        /// </summary>
        public List<AHItem> Items { get { return _Items; } set { _Items = value; } }

        private int _ClassID = 0;
        private int _FolderID = 0;
        private List<AHEntity> _Entities = new List<AHEntity>();
        private List<AHItem> _Items = new List<AHItem>();

        /// <summary>
        /// Creates new AdHocFilter instance.
        /// </summary>
        public AdHocFilter() {}

        /// <summary>
        /// Creates new AdHocFilter instance with FolderID and ClassID.
        /// </summary>
        /// <param name="folderID">FolderID.</param>
        /// <param name="classID">ClassID.</param>
        public AdHocFilter(int folderID, int classID) {
            _FolderID = folderID;
            _ClassID = classID;
        }

        /// <summary>
        /// Writes AHFilter. Called by XmlRequest.
        /// </summary>
        /// <param name="wr">XmlWriter.</param>
        internal virtual void WriteFilter(XmlWriter wr) {
            wr.WriteStartElement("FILTER");
            
            // A 0 or negative FolderID or ClassID means the attribute is left out, not written as
            // "0".
            if (_FolderID > 0) wr.WriteAttributeString("FOLDERID", _FolderID.ToString());
            wr.WriteStartElement("definition");
            
            if (_ClassID > 0) wr.WriteAttributeString("classId", _ClassID.ToString());
            // An empty collection writes no wrapper element at all, rather than an empty one.
            if (Entities.Count > 0) {
                wr.WriteStartElement("entities");
                foreach (AHEntity entity in Entities) {
                    wr.WriteStartElement("entity");
                    if (entity.EntityID > 0) wr.WriteAttributeString("id", entity.EntityID.ToString());
                    if (entity.ClassID > 0) wr.WriteAttributeString("classId", entity.ClassID.ToString());

                    if (entity.ParentID > 0) wr.WriteAttributeString("parentId", entity.ParentID.ToString());
                    if (entity.Relation != null)
                    {
                        wr.WriteStartElement("relation");
                        if (entity.Relation.RelationID > 0) wr.WriteAttributeString("id", entity.Relation.RelationID.ToString());
                        // The first RelationSide value (0) is written as "left"; every other value
                        // becomes "right".
                        wr.WriteAttributeString("side", entity.Relation.RelationSide == 0 ? "left" : "right");
                        wr.WriteEndElement();
                    }
                    wr.WriteEndElement();
                }
                wr.WriteEndElement();
            }
            if (Items.Count > 0) {
                wr.WriteStartElement("items");
                foreach (AHItem item in Items) {
                    wr.WriteStartElement("item");
                    if (item.EntityID > 0) wr.WriteAttributeString("entityId", item.EntityID.ToString());
                    if (item.Attribute != null)
                    {
                        // An attribute with no name writes nothing, so the item keeps only its
                        // condition.
                        if (!String.IsNullOrEmpty(item.Attribute.Name))
                        {
                            wr.WriteStartElement("attribute");
                            wr.WriteAttributeString("name", item.Attribute.Name);
                            // The first row type (0) is written as "master" and every other value
                            // as "slave".
                            wr.WriteAttributeString("rowType", item.Attribute.RowType == 0 ? "master" : "slave");
                            if (item.Attribute.ClassID > 0) wr.WriteAttributeString("classId", item.Attribute.ClassID.ToString());
                            wr.WriteEndElement();
                        }
                    }
                    else if (item.Relation != null)
                    {
                            wr.WriteStartElement("relation");
                            if (item.Relation.RelationID > 0) wr.WriteAttributeString("id", item.Relation.RelationID.ToString());
                            wr.WriteAttributeString("side", item.Relation.RelationSide == 0 ? "left" : "right");
                            wr.WriteEndElement();
                    }

                    // The element is chosen by the operator group, and the enum member name is
                    // sent as the operator text. An operator not listed here writes no condition
                    // element.
                    switch (item.Operator)
                    {
                        case AHOperator.equal:
                        case AHOperator.greaterThan:
                        case AHOperator.greaterThanOrEqual:
                        case AHOperator.lessThan:
                        case AHOperator.lessThanOrEqual:
                        case AHOperator.notEqual:
                        case AHOperator.contains:
                        case AHOperator.doesNotContain:
                        case AHOperator.doesNotStartWith:
                        case AHOperator.startsWith:
                            wr.WriteStartElement("compareCondition");
                            wr.WriteAttributeString("operator", FilterCondition.OperatorName(item.Operator));
                            wr.WriteStartElement("valueToCompare");
                            // Only Value1 is used here; Value2 is ignored for compare operators.
                            wr.WriteValue(item.Value1);
                            wr.WriteEndElement();
                            wr.WriteEndElement();
                            break;

                        // Value1 is the lower bound and Value2 the upper bound.
                        case AHOperator.between:
                            wr.WriteStartElement("rangeCondition");
                            wr.WriteAttributeString("operator", item.Operator.ToString());
                            wr.WriteStartElement("minValue");
                            wr.WriteValue(item.Value1);
                            wr.WriteEndElement();
                            wr.WriteStartElement("maxValue");
                            wr.WriteValue(item.Value2);
                            wr.WriteEndElement();
                            wr.WriteEndElement();
                            break;

                        // These conditions need no value, so both values are ignored.
                        case AHOperator.notNull:
                        case AHOperator.Null:
                            wr.WriteStartElement("requiredFieldCondition");
                            wr.WriteAttributeString("operator", item.Operator.ToString());
                            wr.WriteEndElement();
                            break;
                    }

                    wr.WriteEndElement();
                }
                wr.WriteEndElement();
            }
            // This closes "definition" and then "FILTER", matching the two start elements at the
            // top.
            wr.WriteEndElement();
            wr.WriteEndElement();
        }
    }

    /// <summary>
    /// Definition for definition of Attribute and AHItem.
    /// </summary>
    public class AHAttribute
    {
        private string _Name;
        private AHRowType _RowType;
        private int _ClassID;

        /// <summary>
        /// Attribute name.
        /// </summary>
        public string Name { get { return _Name; } set { _Name = value; } }
        /// <summary>
        /// Row type of the Attribute.
        /// </summary>
        public AHRowType RowType { get { return _RowType; } set { _RowType = value; } }
        /// <summary>
        /// ClassID of the Attribute.
        /// </summary>
        public int ClassID { get { return _ClassID; } set { _ClassID = value; } }
    }

    /// <summary>
    /// Definition of the AHItem.
    /// </summary>
    public class AHItem
    {
        private int _EntityID;
        /// <summary>
        /// LogicalOperator is kept on the item, but WriteFilter does not write it.
        /// </summary>
        private AHLogicalOperator _LogicalOperator;
        private AHAttribute _Attribute;
        private AHRelation _Relation;
        private AHOperator _Operator;
        private string _ValueToCompare1;
        private string _ValueToCompare2;

        /// <summary>
        /// EntityID of the item.
        /// </summary>
        public int EntityID { get { return _EntityID; } set { _EntityID = value; } }
        
        /// <summary>
        /// Logical operator of the item.
        /// </summary>
        public AHLogicalOperator LogicalOperator { get { return _LogicalOperator; } set { _LogicalOperator = value; } }
        
        /// <summary>
        /// Attribute of the item.
        /// </summary>
        public AHAttribute Attribute { get { return _Attribute; } set { _Attribute = value; } }
        
        /// <summary>
        /// Relation of the item.
        /// </summary>
        public AHRelation Relation { get { return _Relation; } set { _Relation = value; } }
        
        /// <summary>
        /// Operator of the item.
        /// </summary>
        public AHOperator Operator { get { return _Operator; } set { _Operator = value; } }

        /// <summary>
        /// Value to compare with.
        /// </summary>
        public string Value1 { get { return _ValueToCompare1; } set { _ValueToCompare1 = value; } }
        
        /// <summary>
        /// Value to compare with.
        /// </summary>
        public string Value2 { get { return _ValueToCompare2; } set { _ValueToCompare2 = value; } }
    }

    /// <summary>
    /// Definition of the Entity.
    /// </summary>
    public class AHEntity
    {
        private int _EntityID;
        private int _ClassID;
        private int _ParentID;
        private AHRelation _Relation;

        /// <summary>
        /// Creates new instance of an entity.
        /// </summary>
        /// <param name="entityID">EntityID.</param>
        /// <param name="classID">ClassID of the entity.</param>
        /// <param name="relation">AHRelation of the entity.</param>
        public AHEntity(int entityID, int classID, AHRelation relation)
        {
            _EntityID = entityID;
            _ClassID = classID;
            _Relation = relation;
        }

        /// <summary>
        /// Creates new instance of an entity with ParentID.
        /// </summary>
        /// <param name="entityID">EntityID.</param>
        /// <param name="classID">ClassID of the entity.</param>
        /// <param name="relation">AHRelation of the entity.</param>
        /// <param name="parentID">ParentID of the entity.</param>
        public AHEntity(int entityID, int classID, AHRelation relation, int parentID) : this(entityID, classID, relation) {
            // The other fields are set by the three-argument constructor chained before this body
            // runs.
            _ParentID = parentID;
        }

        /// <summary>
        /// EntityID of the entity.
        /// </summary>
        public int EntityID { get { return _EntityID; } set { _EntityID = value; } }

        /// <summary>
        /// ClassID of the entity.
        /// </summary>
        public int ClassID { get { return _ClassID; } set { _ClassID = value; } }
        
        /// <summary>
        /// Parent entity ID.
        /// </summary>
        public int ParentID { get { return _ParentID; } set { _ParentID = value; } }

        /// <summary>
        /// Relation for the entity.
        /// </summary>
        public AHRelation Relation { get { return _Relation; } set { _Relation = value; } }
    }

    /// <summary>
    /// Definition of the Relation.
    /// </summary>
    public class AHRelation
    {
        private int _RelationID;
        private RelationSide _RelationSide;

        /// <summary>
        /// Creates new AHRelation instance.
        /// </summary>
        public AHRelation() { }

        /// <summary>
        /// Creates new AHRelation instance.
        /// </summary>
        /// <param name="relationID">RelationID.</param>
        /// <param name="relationSide">RelationSide.</param>
        public AHRelation(int relationID, RelationSide relationSide)
        {
            _RelationID = relationID;
            _RelationSide = relationSide;
        }

        /// <summary>
        /// RelationID.
        /// </summary>
        public int RelationID { get { return _RelationID; } set { _RelationID = value; } }
        
        /// <summary>
        /// RelationSide.
        /// </summary>
        public RelationSide RelationSide { get { return _RelationSide; } set { _RelationSide = value; } }

    }

}
