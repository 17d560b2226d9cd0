/*
 * Option enums for building requests. Several members are aliases that share a value with another
 * member, such as AdHoc and Browse with IdDefined, so converting such a value back to a name may
 * give any of them.
 */
namespace XmlCommunicator
{
	public enum BrowseLookUp
	{
		userDefault,
		IdDefined,
		AdHoc = IdDefined, Browse = IdDefined
	}
	
	public enum BrowseType
	{
		Template,
		View,
		DefaultBrowse = Template, Table = Template
	}
	
	public enum SortDirection
	{
		None,
		Ascending,
		Descending
	}
	
	public enum LikeOperator
	{
		Contains,
		DoesNotContain,
		StartsWith,
		DoesNotStartWith,
		NotContains = DoesNotContain, Begin = StartsWith, NotBegin = DoesNotStartWith
	}
	
	public enum CompareOperator 
	{
		Equal,
		NotEqual,
		LessThan,
		LessThanOrEqual,
		GreaterThan,
		GreaterThanOrEqual,
		/// <summary>
		/// None is -1 and sits outside the 0-based range, so it never collides with Equal, which is
		/// also the value of a default CompareOperator.
		/// </summary>
		None = -1,
		Greater = GreaterThan, GreaterOrEqual = GreaterThanOrEqual, Lesser = LessThan, LesserOrEqual = LessThanOrEqual, Defined = Equal
	}
	
	public enum AHLogicalOperator 
	{
		And,
		Or
	};
	
	public enum AHRowType 
	{
		Master,
		Slave,
		/// <summary>
		/// Base and Bran both equal Master, so only two distinct values exist.
		/// </summary>
		Base = Master, Bran = Master
	};
	
	public enum AHOperator 
	{
		equal,
		greaterThan,
		greaterThanOrEqual,
		lessThan,
		lessThanOrEqual,
		notEqual,
		between,
		contains,
		doesNotContain,
		doesNotStartWith,
		startsWith,
		notNull,
		Null,
		Rovno = equal, OpEqual = equal
	};
	
	public enum SlavesAction 
	{
	    Replace,
		Synchronize,
		Insert,
		Update,
		Delete
	}
	
	public enum RelationAction
	{
		replace,
		add,
		remove
	}
	
	public enum RelationSide
	{
		Left,
		Right,
		Master = Left
	}
	
	/// <summary>
	/// Printer is 0 and therefore the default value.
	/// </summary>
	public enum Print
	{
		Printer, // 0
		File
	}
	
}
