namespace WMS
{
	/// <summary>
	/// Class numbers of the data objects the functions work with, named ns + number.
	/// </summary>
	public enum DataObjectType
	{
		ns_2 = 2,
		ns211 = 211,
		ns_214 = 214,
		ns445 = 445,
		ns22163 = 22163,
		ns22164 = 22164,
		ns22264 = 22264,
		ns22265 = 22265,
		ns22351 = 22351
	}

	/// <summary>
	/// Class numbers under which server functions are called.
	/// </summary>
	public enum XMLVersions
	{
		Rev211 = 211,
		Rev22264 = 22264
	}

	/// <summary>
	/// Class numbers used by the client.
	/// </summary>
	public enum Tridy
	{
		Umisteni = 414
	}
}

namespace WMS
{
	/// <summary>
	/// Server functions called by number. The functions found by an item's identifier (F22105) have
	/// the numbers 012's registration gives them.
	/// </summary>
	public enum XMLFunctions
	{
		ZiskejInfoChybejiciPolozkaDleIdentifikatoru = 23150,
		PrevodDleIdentifikatoru = 23151,
		MeziskladovyPrevodDleIdentifikatoru = 23152,
		PrevodDoVyrobyDleIdentifikatoru = 23153,
		NavrhVydejuNaPrevodDoVyrobyInformace = 23154,
		/// <summary>Print of documents of a class through a template, as FTiskStitkuMT calls it.</summary>
		Tisk = 22874
	}

	/// <summary>
	/// Classes of the relations whose functions are called.
	/// </summary>
	public enum XMLRelationEnum
	{
		/// <summary>WMS items: the Kardex call is made on this class (see FormTabPage).</summary>
		parametry = 22265
	}
}
