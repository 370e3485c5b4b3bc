// Stands in for the outside weather library (Garvelix.Aviation.Weather.Forecasts): a grid of
// forecast winds aloft for one level, read from the grid bytes of the wind forecast (layout in the
// README, "Wind grid format"), with bilinear interpolation between the grid points.
using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Weather.Forecasts
{
	/// <summary>
	/// Forecast winds at one level over a regular longitude/latitude grid.
	/// </summary>
	public class WindGrid
	{
		/// <summary>Bytes per grid point: direction and speed, each an unsigned 16-bit little-endian integer.</summary>
		private const int BytesPerPoint = 4;

		private readonly double west;
		private readonly double south;
		private readonly int lonCount;
		private readonly int latCount;
		private readonly double deltaLon;
		private readonly double deltaLat;
		private readonly Velocity[] points;

		/// <summary>
		/// Creates a grid of <paramref name="lonCount"/> by <paramref name="latCount"/> cells whose
		/// south-west corner is at the given longitude and latitude.
		/// </summary>
		/// <param name="west">Longitude of the west edge in degrees.</param>
		/// <param name="south">Latitude of the south edge in degrees.</param>
		/// <param name="lonCount">Number of cells from west to east.</param>
		/// <param name="latCount">Number of cells from south to north.</param>
		/// <param name="deltaLon">Cell width in degrees of longitude.</param>
		/// <param name="deltaLat">Cell height in degrees of latitude.</param>
		/// <param name="data">The grid bytes: (lonCount + 1) x (latCount + 1) points.</param>
		/// <exception cref="ArgumentException">The bytes don't hold the whole grid.</exception>
		public WindGrid(double west, double south, int lonCount, int latCount, double deltaLon, double deltaLat, byte[] data)
		{
			if (data == null)
				throw new ArgumentNullException("data");
			if (lonCount < 0 || latCount < 0 || !(deltaLon > 0) || !(deltaLat > 0))
				throw new ArgumentException("The grid has no extent.");

			int count = (lonCount + 1) * (latCount + 1);
			if (data.Length != count * BytesPerPoint)
				throw new ArgumentException("The wind grid data does not match the grid size.", "data");

			this.west = west;
			this.south = south;
			this.lonCount = lonCount;
			this.latCount = latCount;
			this.deltaLon = deltaLon;
			this.deltaLat = deltaLat;

			points = new Velocity[count];
			for (int i = 0; i < count; i++)
			{
				int offset = i * BytesPerPoint;
				int direction = data[offset] | (data[offset + 1] << 8);
				int speed = data[offset + 2] | (data[offset + 3] << 8);
				if (direction > 360)
					throw new ArgumentException("A wind direction is out of range.", "data");
				points[i] = new Velocity(direction % 360, speed);
			}
		}

		/// <summary>
		/// Gets the wind at a position, interpolated between the four surrounding grid points.
		/// </summary>
		/// <returns>The wind, or Velocity.Invalid outside the grid.</returns>
		public Velocity GetWind(EarthPosition position)
		{
			double x = (position.LongitudeInDegrees - west) / deltaLon;
			double y = (position.LatitudeInDegrees - south) / deltaLat;
			if (double.IsNaN(x) || double.IsNaN(y) || x < 0 || y < 0 || x > lonCount || y > latCount)
				return Velocity.Invalid;

			int column = Math.Min((int)x, Math.Max(lonCount - 1, 0));
			int row = Math.Min((int)y, Math.Max(latCount - 1, 0));
			double fx = x - column;
			double fy = y - row;
			int nextColumn = Math.Min(column + 1, lonCount);
			int nextRow = Math.Min(row + 1, latCount);

			Velocity southern = InterpolateWinds(Point(column, row), Point(nextColumn, row), fx);
			Velocity northern = InterpolateWinds(Point(column, nextRow), Point(nextColumn, nextRow), fx);
			return InterpolateWinds(southern, northern, fy);
		}

		private Velocity Point(int column, int row)
		{
			return points[row * (lonCount + 1) + column];
		}

		/// <summary>
		/// Blends two winds as vectors: <paramref name="progress"/> 0 gives the first, 1 the second.
		/// </summary>
		/// <returns>The blended wind; Velocity.Invalid when a wind that takes part is invalid.</returns>
		public static Velocity InterpolateWinds(Velocity wind1, Velocity wind2, double progress)
		{
			if (progress <= 0)
				return wind1;
			if (progress >= 1)
				return wind2;
			if (wind1 == Velocity.Invalid || wind2 == Velocity.Invalid || double.IsNaN(progress))
				return Velocity.Invalid;

			// Components of the vector pointing where the wind blows from.
			double a1 = wind1.Direction * Math.PI / 180.0;
			double a2 = wind2.Direction * Math.PI / 180.0;
			double east = (1 - progress) * wind1.Speed * Math.Sin(a1) + progress * wind2.Speed * Math.Sin(a2);
			double north = (1 - progress) * wind1.Speed * Math.Cos(a1) + progress * wind2.Speed * Math.Cos(a2);

			double speed = Math.Sqrt(east * east + north * north);
			if (speed < 1e-9)
				return new Velocity(0, 0);

			double direction = Math.Atan2(east, north) * 180.0 / Math.PI;
			if (direction < 0)
				direction += 360;
			return new Velocity(direction, speed);
		}

		/// <summary>
		/// Gets how a level is named in forecast requests and data: layer type "A" with the altitude
		/// in feet, or "F" with the flight level.
		/// </summary>
		/// <exception cref="NotSupportedException">The level is neither an altitude nor a flight level.</exception>
		public static void GetLayerDetails(VerticalPosition level, out string layerType, out string layerValue)
		{
			if (level.Type == VerticalPositionType.Altitude)
			{
				layerType = "A";
				layerValue = level.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
			else if (level.Type == VerticalPositionType.FlightLevel)
			{
				layerType = "F";
				layerValue = level.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
			else
			{
				throw new NotSupportedException();
			}
		}
	}
}
