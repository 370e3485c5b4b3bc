using System;
using System.IO;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Geoid heights from a worldwide 15-minute grid file in the layout of WW15MGH.DAC (EGM96):
	/// 721 rows of 1440 big-endian 16-bit heights in centimetres, rows from 90N down to 90S and
	/// columns eastward from 0E, 0.25 degrees apart. Heights between grid points are
	/// interpolated bilinearly.
	/// </summary>
	internal class GeoidLookupTable
	{
		const int Rows = 721;
		const int Columns = 1440;
		const double Spacing = 0.25;
		const float FeetPerMetre = 3.28084f;

		readonly short[] heights;

		/// <summary>
		/// Loads the whole grid from the file.
		/// </summary>
		public GeoidLookupTable(string filename)
		{
			byte[] data = File.ReadAllBytes(filename);
			if (data.Length < Rows * Columns * 2)
			{
				throw new InvalidDataException("The geoid file " + filename + " is not a complete 15-minute grid.");
			}
			this.heights = new short[Rows * Columns];
			for (int i = 0; i < this.heights.Length; i++)
			{
				this.heights[i] = (short)((data[2 * i] << 8) | data[2 * i + 1]);
			}
		}

		/// <summary>
		/// Converts an altitude above the WGS84 ellipsoid to one above mean sea level by taking
		/// away the geoid height at the position. Altitudes are in feet, the position in degrees.
		/// </summary>
		public float CorrectEllipsoidAltitude(double longitude, double latitude, float altitudeFeet)
		{
			return altitudeFeet - (float)(GeoidHeightMetres(longitude, latitude) * FeetPerMetre);
		}

		double GeoidHeightMetres(double longitude, double latitude)
		{
			// Row 0 is 90N; the column counts east from 0E, wrapping at 360.
			double row = (90.0 - Math.Max(-90.0, Math.Min(90.0, latitude))) / Spacing;
			double column = (((longitude % 360.0) + 360.0) % 360.0) / Spacing;

			int row0 = Math.Min((int)Math.Floor(row), Rows - 2);
			int column0 = (int)Math.Floor(column) % Columns;
			int column1 = (column0 + 1) % Columns;
			double rowFraction = row - row0;
			double columnFraction = column - Math.Floor(column);

			double north = Height(row0, column0) + (Height(row0, column1) - Height(row0, column0)) * columnFraction;
			double south = Height(row0 + 1, column0) + (Height(row0 + 1, column1) - Height(row0 + 1, column0)) * columnFraction;
			return (north + (south - north) * rowFraction) / 100.0;
		}

		double Height(int row, int column)
		{
			return this.heights[row * Columns + column];
		}
	}
}
