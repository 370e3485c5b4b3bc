// Stands in for the terrain elevation service of the outside Garvelix.Aviation library, written
// from its callers in src/. Elevations come from grid files (*.terrain) in the charts and terrain
// folder, in this project's own plain format (README, "Terrain file format"); with no file there
// is no data and every elevation is NaN.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Terrain elevations, in feet, at points and over regions.
	/// </summary>
	public class TerrainElevationProvider
	{
		TerrainElevationGrid srtm30 = new TerrainElevationGrid();

		/// <summary>Raised when terrain files are loaded or dropped.</summary>
		public event EventHandler TerrainDataAvailabilityChanged;

		/// <summary>The 30 arc-second terrain grids.</summary>
		public TerrainElevationGrid Srtm30
		{
			get { return srtm30; }
		}

		/// <summary>
		/// Reads every terrain file (*.terrain) in the folder; files that are not terrain grids
		/// are skipped.
		/// </summary>
		internal static TerrainElevationGrid ReadTerrainFiles(string path)
		{
			TerrainElevationGrid grid = new TerrainElevationGrid();
			if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
			{
				string[] files = Directory.GetFiles(path, "*.terrain");
				Array.Sort(files, StringComparer.InvariantCultureIgnoreCase);
				foreach (string file in files)
				{
					try
					{
						using (Stream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
							grid.AddTile(TerrainElevationGrid.ReadTile(stream));
					}
					catch (EndOfStreamException) { }
					catch (InvalidDataException) { }
					catch (IOException) { }
					catch (UnauthorizedAccessException) { }
				}
			}
			return grid;
		}

		/// <summary>Puts the grids in place of those used before, telling when data comes or goes.</summary>
		internal void InstallTerrain(TerrainElevationGrid grid)
		{
			bool changed = grid.TileCount != 0 || srtm30.TileCount != 0;
			srtm30 = grid;
			if (changed && TerrainDataAvailabilityChanged != null)
				TerrainDataAvailabilityChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// The highest grid point of the grid cell holding the position, in feet; NaN without data.
		/// </summary>
		public float GetMaximumElevationFeet(EarthPosition position)
		{
			return srtm30.GetCellMaximum(position.LatitudeInDegrees, position.LongitudeInDegrees);
		}

		/// <summary>
		/// The elevation at the position, interpolated between the grid points around it, in
		/// feet; NaN without data.
		/// </summary>
		public float GetPreciseElevationFeet(EarthPosition position)
		{
			return srtm30.GetInterpolated(position.LatitudeInDegrees, position.LongitudeInDegrees);
		}

		/// <summary>
		/// Begins sampling terrain near the position at the given spacing between samples, in
		/// minutes of arc.
		/// </summary>
		public InterpolatedTerrainElevationProvider BeginInterpolatedData(EarthPosition position, double arcMinutes)
		{
			return new InterpolatedTerrainElevationProvider(srtm30, arcMinutes);
		}

		/// <summary>
		/// Rounds an elevation in feet up to the next hundred feet; no data (NaN) gives 0.
		/// </summary>
		public static int SimplifyElevation(float elevationFeet)
		{
			if (float.IsNaN(elevationFeet))
				return 0;
			return (int)(Math.Ceiling(elevationFeet / 100.0) * 100.0);
		}
	}

	/// <summary>
	/// Samples terrain at a fixed spacing, as for drawing terrain tiles: where samples are further
	/// apart than the grid points, each gives the highest point within half a spacing around it,
	/// so that no peak falls between samples; otherwise it interpolates.
	/// </summary>
	public class InterpolatedTerrainElevationProvider
	{
		TerrainElevationGrid grid;
		double spacingDegrees;
		double rowLatitude = double.NaN;

		internal InterpolatedTerrainElevationProvider(TerrainElevationGrid grid, double arcMinutes)
		{
			this.grid = grid;
			this.spacingDegrees = arcMinutes / 60.0;
		}

		/// <summary>
		/// Advises that the next samples lie along this latitude between the two longitudes.
		/// </summary>
		public void OptimizeForInterpolationAlongLatitude(double latitude, double west, double east)
		{
			// The grids are held in memory, so there is nothing to read ahead; the row is only
			// noted.
			rowLatitude = latitude;
		}

		/// <summary>The sampled elevation at the position in feet, NaN without data.</summary>
		public float GetTerrainElevation(EarthPosition position)
		{
			double latitude = position.LatitudeInDegrees;
			double longitude = position.LongitudeInDegrees;
			if (spacingDegrees > grid.FinestSpacing)
			{
				double half = spacingDegrees / 2;
				return grid.GetMaximum(latitude + half, longitude - half, latitude - half, longitude + half);
			}
			return grid.GetInterpolated(latitude, longitude);
		}
	}

	/// <summary>
	/// Regular grids of elevations in feet, each covering a rectangle of latitude and longitude.
	/// </summary>
	public class TerrainElevationGrid
	{
		/// <summary>Stored for grid points without data.</summary>
		internal const short NoData = short.MinValue;

		static readonly byte[] Magic = Encoding.ASCII.GetBytes("SKTR");

		internal class Tile
		{
			public double West, South, Spacing;
			public int Columns, Rows;
			public short[] Heights;

			public double East { get { return West + (Columns - 1) * Spacing; } }
			public double North { get { return South + (Rows - 1) * Spacing; } }

			public bool Covers(double latitude, double longitude)
			{
				return latitude >= South && latitude <= North && longitude >= West && longitude <= East;
			}

			public float At(int row, int column)
			{
				short h = Heights[row * Columns + column];
				return h == NoData ? float.NaN : h;
			}
		}

		List<Tile> tiles = new List<Tile>();

		internal int TileCount { get { return tiles.Count; } }

		internal double FinestSpacing
		{
			get
			{
				double finest = double.PositiveInfinity;
				foreach (Tile tile in tiles)
					finest = Math.Min(finest, tile.Spacing);
				return finest;
			}
		}

		internal void AddTile(Tile tile)
		{
			tiles.Add(tile);
		}

		internal static Tile ReadTile(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);
			byte[] magic = reader.ReadBytes(Magic.Length);
			if (magic.Length != Magic.Length || magic[0] != Magic[0] || magic[1] != Magic[1] || magic[2] != Magic[2] || magic[3] != Magic[3])
				throw new InvalidDataException("Not a terrain grid.");
			Tile tile = new Tile();
			tile.West = reader.ReadDouble();
			tile.South = reader.ReadDouble();
			tile.Spacing = reader.ReadDouble();
			tile.Columns = reader.ReadInt32();
			tile.Rows = reader.ReadInt32();
			if (tile.Columns < 2 || tile.Rows < 2 || !(tile.Spacing > 0) || (long)tile.Columns * tile.Rows > int.MaxValue / 2)
				throw new InvalidDataException("Bad terrain grid size.");
			tile.Heights = new short[tile.Columns * tile.Rows];
			for (int i = 0; i < tile.Heights.Length; i++)
				tile.Heights[i] = reader.ReadInt16();
			return tile;
		}

		Tile Find(double latitude, double longitude)
		{
			foreach (Tile tile in tiles)
				if (tile.Covers(latitude, longitude))
					return tile;
			return null;
		}

		/// <summary>Row and column of the grid cell holding the point, kept inside the tile.</summary>
		static void Locate(Tile tile, double latitude, double longitude, out int row, out int column, out double fy, out double fx)
		{
			double y = (latitude - tile.South) / tile.Spacing;
			double x = (longitude - tile.West) / tile.Spacing;
			row = Math.Min((int)Math.Floor(y), tile.Rows - 2);
			column = Math.Min((int)Math.Floor(x), tile.Columns - 2);
			fy = y - row;
			fx = x - column;
		}

		internal float GetCellMaximum(double latitude, double longitude)
		{
			Tile tile = Find(latitude, longitude);
			if (tile == null)
				return float.NaN;
			int row, column;
			double fy, fx;
			Locate(tile, latitude, longitude, out row, out column, out fy, out fx);
			float max = float.NaN;
			for (int r = row; r <= row + 1; r++)
				for (int c = column; c <= column + 1; c++)
				{
					float h = tile.At(r, c);
					if (!float.IsNaN(h) && (float.IsNaN(max) || h > max))
						max = h;
				}
			return max;
		}

		internal float GetInterpolated(double latitude, double longitude)
		{
			Tile tile = Find(latitude, longitude);
			if (tile == null)
				return float.NaN;
			int row, column;
			double fy, fx;
			Locate(tile, latitude, longitude, out row, out column, out fy, out fx);
			float sw = tile.At(row, column), se = tile.At(row, column + 1);
			float nw = tile.At(row + 1, column), ne = tile.At(row + 1, column + 1);
			double south = sw + (se - sw) * fx;
			double north = nw + (ne - nw) * fx;
			return (float)(south + (north - south) * fy);
		}

		internal float GetMaximum(double north, double west, double south, double east)
		{
			float max = float.NaN;
			foreach (Tile tile in tiles)
			{
				if (south > tile.North || north < tile.South || west > tile.East || east < tile.West)
					continue;
				// Every grid point inside the rectangle, and the corners of the cells the
				// rectangle's edges cut.
				int r0 = Math.Max(0, (int)Math.Floor((south - tile.South) / tile.Spacing));
				int r1 = Math.Min(tile.Rows - 1, (int)Math.Ceiling((north - tile.South) / tile.Spacing));
				int c0 = Math.Max(0, (int)Math.Floor((west - tile.West) / tile.Spacing));
				int c1 = Math.Min(tile.Columns - 1, (int)Math.Ceiling((east - tile.West) / tile.Spacing));
				for (int r = r0; r <= r1; r++)
					for (int c = c0; c <= c1; c++)
					{
						float h = tile.At(r, c);
						if (!float.IsNaN(h) && (float.IsNaN(max) || h > max))
							max = h;
					}
			}
			return max;
		}

		/// <summary>The highest terrain within the region, in feet; NaN without data.</summary>
		public float GetMaximumElevation(EarthClippingRegion region)
		{
			return GetMaximum(region.FurthestNorth, region.FurthestWest, region.FurthestSouth, region.FurthestEast);
		}
	}
}
