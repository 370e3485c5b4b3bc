// Stands in for the outside weather library (Garvelix.Aviation.Weather): the vertical visibility
// group of a report, e.g. "VV003" or "VV///".
namespace Garvelix.Aviation.Weather
{
	/// <summary>
	/// A vertical visibility into an obscured sky.
	/// </summary>
	public class VerticalVisibility
	{
		internal VerticalVisibility(int visibilityHundredsOfFeet)
		{
			VisibilityHundredsOfFeet = visibilityHundredsOfFeet;
		}

		/// <summary>Gets the vertical visibility in hundreds of feet, -1 when not assessable ("VV///").</summary>
		public int VisibilityHundredsOfFeet { get; private set; }
	}
}
