// Stands in for the outside weather library (Garvelix.Aviation.Weather): the surface wind group of
// a METAR or TAF, e.g. "27015G25KT 240V300" or "VRB03KT", decoded by ReportDecoder.
namespace Garvelix.Aviation.Weather
{
	/// <summary>
	/// How the wind direction of a report is given.
	/// </summary>
	public enum WindDirectionType
	{
		/// <summary>A mean direction in degrees, e.g. "270".</summary>
		Values,
		/// <summary>Variable direction ("VRB"); only the range, if any, is known.</summary>
		Variable
	}

	/// <summary>
	/// A decoded surface wind. Speeds are in knots whatever unit the report used.
	/// </summary>
	public class WindInformation
	{
		internal WindInformation(WindDirectionType directionType, int direction, int speed, int gustSpeed)
		{
			DirectionType = directionType;
			Direction = direction;
			Speed = speed;
			GustSpeed = gustSpeed;
			// A variable wind with no "dddVddd" group varies all round.
			VariableStart = directionType == WindDirectionType.Variable ? 0 : direction;
			VariableEnd = directionType == WindDirectionType.Variable ? 360 : direction;
		}

		/// <summary>Gets how the direction is given.</summary>
		public WindDirectionType DirectionType { get; private set; }

		/// <summary>Gets the mean direction the wind blows from, in degrees true (0 when variable).</summary>
		public int Direction { get; private set; }

		/// <summary>Gets the mean speed in knots.</summary>
		public int Speed { get; private set; }

		/// <summary>Gets the gust speed in knots, 0 when no gusts were reported.</summary>
		public int GustSpeed { get; private set; }

		/// <summary>Gets the first direction of the variation range ("dddVddd").</summary>
		public int VariableStart { get; internal set; }

		/// <summary>Gets the last direction of the variation range.</summary>
		public int VariableEnd { get; internal set; }
	}
}
