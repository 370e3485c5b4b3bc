using System;
using System.Globalization;

/// <summary>
/// This assembly attribute denotes a date. It is used to
/// mark the date of the release.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
internal class AssemblyDateAttribute : Attribute
{
	/// <summary>
	/// Date for this assembly.
	/// </summary>
	private DateTime date;
	
	/// <summary>
	/// Creates a new instance of this class.
	/// </summary>
	/// <param name="dateString">Date to use in yyyy/MM/dd format.</param>
	public AssemblyDateAttribute(string dateString)
	{
		// The invariant culture and exact pattern make parsing independent of the machine's
		// locale. A string in any other shape, such as "2014-03-01", throws when the attribute is
		// read.
		date = DateTime.ParseExact(dateString, "yyyy/MM/dd", CultureInfo.InvariantCulture);
	}
	
	/// <summary>
	/// Gets the date for this attribute.
	/// </summary>
	public DateTime Date
	{
		get
		{
			return date;
		}
	}
}
