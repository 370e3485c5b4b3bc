// Stands in for the outside weather library (Garvelix.Aviation.Weather): a horizontal visibility
// group of a report, e.g. "9999", "4000NE", "1 1/2SM" or the visibility implied by "CAVOK".
namespace Garvelix.Aviation.Weather
{
	/// <summary>
	/// A horizontal visibility in metres, optionally towards one compass direction.
	/// </summary>
	public class VisibilityInformation
	{
		internal VisibilityInformation(float value, string direction)
		{
			Value = value;
			Direction = direction;
		}

		/// <summary>Gets the visibility in metres ("9999", 10 km or more, reads 10000).</summary>
		public float Value { get; private set; }

		/// <summary>Gets a value indicating whether the visibility is towards one direction.</summary>
		public bool DirectionSpecified
		{
			get { return Direction != null; }
		}

		/// <summary>Gets the compass direction ("N", "NE" ... "NW"), or null when none.</summary>
		public string Direction { get; private set; }
	}
}
