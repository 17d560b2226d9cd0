/*
 * Models one row-filter condition, an operator plus a value. It is written as a condition element
 * whose operator attribute is an enum member name and whose child element holds the value's
 * ToString text. The two subclasses supply the element names and their own operator enum. A
 * compare condition whose operator is None writes an empty operator attribute.
 */
using System.Xml;

namespace XmlCommunicator
{
    public abstract class FilterCondition
    {
        protected object _value;

        internal abstract string ConditionElementName { get;  }
        internal abstract string  ValueElementName { get; }
        public abstract string GetCondition();

        /// <summary>
        /// The operator's first declared name: aliases share its value and must not change the text sent.
        /// </summary>
        internal static string OperatorName(System.Enum op)
        {
            // Uses reflection to scan the enum's public static fields and returns the name of the
            // first one whose boxed value equals op. A value with no named member, such as a cast
            // integer, leaves Find with null, so reading Name throws NullReferenceException.
            return System.Array.Find(op.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static), f => f.GetValue(null).Equals(op)).Name;
        }

        public object FilterValue
        {
            get { return _value;}
        }

        internal
        void WriteRowFilterItem(XmlWriter wr)
        {
            wr.WriteStartElement(ConditionElementName);
            wr.WriteAttributeString("operator", GetCondition());
            // _value must be non-null; RowFilterItem checks FilterValue before calling. ToString
            // uses the current culture, so numbers and dates are written in that culture's format.
            wr.WriteElementString(ValueElementName, _value.ToString()); 
            wr.WriteFullEndElement();//Close ConditionElementName
        }
    }

    public sealed class LikeFilterCondition : FilterCondition
    {
        private LikeOperator _op;

        public LikeOperator Operator
        {
            get { return _op; }
            set { _op = value; }
        }


        public LikeFilterCondition() {
            // A new like condition defaults to StartsWith and has no value until one is given.
            _op = LikeOperator.StartsWith;
        }
        public LikeFilterCondition(LikeOperator likeoperator, object value)
            : this()
        {
            _op = likeoperator;
            _value = value;
        }


        internal override string ConditionElementName
        {
            get { return "likeCondition"; }
        }

        internal override string ValueElementName
        {
            get { return "value"; }
        }

        public override string GetCondition()
        {
            return OperatorName(_op);
        }
    }


    public sealed class CompareFilterCondition : FilterCondition
    {
        public CompareFilterCondition() {
            // A new compare condition defaults to Equal.
            _op = CompareOperator.Equal;
        }
        public CompareFilterCondition(CompareOperator compareOperator, object value)
            : this()
        {
            _op = compareOperator;
            _value = value;
        }

        private CompareOperator _op;
        public CompareOperator Operator
        {
            get { return _op; }
            set { _op = value; }
        }

        internal override string ConditionElementName
        {
            get { return "compareCondition"; }
        }

        internal override string ValueElementName
        {
            get { return "valueToCompare"; }
        }

        public override string GetCondition()
        {
            // None maps to an empty string instead of an enum name.
            if (_op == CompareOperator.None)
                return string.Empty;
            else 
                return OperatorName(_op); 
        }
    }
}
