// Stands in for the entity loaders of the outside Garvelix.Aviation library, written from their
// callers in src/. Each reads packed files of this project's own plain chart format (README,
// "Chart file format"): little-endian BinaryReader fields, positions as latitude then longitude
// in degrees (two doubles), point lists as an Int32 count then the positions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders
{
	/// <summary>Reading of the fields the chart records share.</summary>
	internal static class ChartRecords
	{
		public static BinaryReader CreateReader(Stream stream)
		{
			return new BinaryReader(stream, Encoding.UTF8);
		}

		public static int ReadCount(BinaryReader reader)
		{
			int count = reader.ReadInt32();
			if (count < 0)
				throw new InvalidDataException("Negative record count.");
			return count;
		}

		public static EarthPosition ReadPosition(BinaryReader reader)
		{
			double latitude = reader.ReadDouble();
			double longitude = reader.ReadDouble();
			return new EarthPosition(longitude, latitude);
		}

		public static EarthPosition[] ReadPoints(BinaryReader reader)
		{
			EarthPosition[] points = new EarthPosition[ReadCount(reader)];
			for (int i = 0; i < points.Length; i++)
				points[i] = ReadPosition(reader);
			return points;
		}

		public static VerticalPosition ReadVerticalPosition(BinaryReader reader)
		{
			VerticalPositionType type = (VerticalPositionType)reader.ReadInt32();
			return new VerticalPosition(type, reader.ReadInt32());
		}

		public static EntityPackage<T> ReadAll<T>(Stream stream, Func<BinaryReader, T> readRecord) where T : Entity
		{
			BinaryReader reader = CreateReader(stream);
			int count = ReadCount(reader);
			List<T> entities = new List<T>();
			for (int i = 0; i < count; i++)
				entities.Add(readRecord(reader));
			return new EntityPackage<T>(entities);
		}

		/// <summary>Aerodromes: identifier, local identifier, name, position, elevation (feet, NaN if none), traffic type, usage, availability.</summary>
		public static Aerodrome ReadAerodrome(BinaryReader reader)
		{
			string identifier = reader.ReadString();
			string localIdentifier = reader.ReadString();
			string name = reader.ReadString();
			EarthPosition position = ReadPosition(reader);
			float elevation = reader.ReadSingle();
			AirfieldPrimaryTrafficType trafficType = (AirfieldPrimaryTrafficType)reader.ReadInt32();
			AirfieldOwnership usageType = (AirfieldOwnership)reader.ReadInt32();
			AirfieldAvailability availability = (AirfieldAvailability)reader.ReadInt32();
			return new Aerodrome(identifier, localIdentifier, name, position, elevation, trafficType, usageType, availability,
				null, null, null, null, null, null, null, null, null, null, null);
		}

		/// <summary>Radio aids: identifier, location, position, type, elevation (feet), magnetic declination, frequency (decimal), coverage (nm).</summary>
		public static RadioAid ReadRadioAid(BinaryReader reader)
		{
			string identifier = reader.ReadString();
			string location = reader.ReadString();
			EarthPosition position = ReadPosition(reader);
			RadioAidType type = (RadioAidType)reader.ReadInt32();
			int elevation = reader.ReadInt32();
			double declination = reader.ReadDouble();
			decimal frequency = reader.ReadDecimal();
			double coverage = reader.ReadDouble();
			return new RadioAid(identifier, location, position, type, elevation, declination, frequency, coverage);
		}

		/// <summary>Visual reporting points: position, identifier, name, type, flags, associated aerodrome.</summary>
		public static VisualReportingPoint ReadVisualReportingPoint(BinaryReader reader)
		{
			EarthPosition position = ReadPosition(reader);
			string identifier = reader.ReadString();
			string name = reader.ReadString();
			VisualReportingPointType type = (VisualReportingPointType)reader.ReadInt32();
			WaypointFlags flags = (WaypointFlags)reader.ReadInt32();
			string associatedEntity = reader.ReadString();
			return new VisualReportingPoint(position, identifier, name, type, flags, associatedEntity);
		}

		/// <summary>Instrument reporting points: identifier, position.</summary>
		public static InstrumentReportingPoint ReadInstrumentReportingPoint(BinaryReader reader)
		{
			string identifier = reader.ReadString();
			return new InstrumentReportingPoint(identifier, ReadPosition(reader));
		}

		/// <summary>
		/// The control rectangle of a packed file name, "x.c(west,south,width,height).y" in whole
		/// degrees, or null when the name has none.
		/// </summary>
		public static EarthClippingRegion GetCoordinateControl(string filename)
		{
			int pos = filename.IndexOf(".c(", StringComparison.InvariantCultureIgnoreCase);
			if (pos == -1)
				return null;
			int end = filename.IndexOf(')', pos);
			if (end == -1)
				return null;
			string[] parts = filename.Substring(pos + 3, end - pos - 3).Split(',');
			int[] values = new int[4];
			if (parts.Length != 4)
				return null;
			for (int i = 0; i < 4; i++)
				if (!int.TryParse(parts[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out values[i]))
					return null;
			return new EarthClippingRegion(values[0], values[1] + values[3], values[0] + values[2], values[1]);
		}
	}

	public static class AirspaceLoader
	{
		/// <summary>
		/// Reads airspace records: identifier, name, type, sub-type, classification, activity,
		/// bottom and top (each a level type and value), boundary points, notes.
		/// </summary>
		public static EntityPackage<AirspaceEntity> LoadBinaryData(Stream stream)
		{
			return ChartRecords.ReadAll(stream, delegate(BinaryReader reader)
			{
				string identifier = reader.ReadString();
				string name = reader.ReadString();
				AirspaceType type = (AirspaceType)reader.ReadInt32();
				string subType = reader.ReadString();
				AirspaceClassification classification = (AirspaceClassification)reader.ReadInt32();
				AirspaceActive active = (AirspaceActive)reader.ReadInt32();
				VerticalPosition bottom = ChartRecords.ReadVerticalPosition(reader);
				VerticalPosition top = ChartRecords.ReadVerticalPosition(reader);
				EarthPosition[] boundary = ChartRecords.ReadPoints(reader);
				string notes = reader.ReadString();
				return new AirspaceEntity(identifier, name, type, subType, classification, active,
					new PolygonGeometry(boundary), new VerticalGeometry(bottom, top), null, notes);
			});
		}
	}

	public static class ObstructionLoader
	{
		/// <summary>
		/// Reads obstruction records: name, position, type, height (feet above ground), altitude
		/// (feet above sea level), lighting, count, and the index in the file of the obstruction a
		/// cable runs to (-1 when none).
		/// </summary>
		public static EntityPackage<Obstruction> LoadObstructions(Stream stream)
		{
			List<int> links = new List<int>();
			EntityPackage<Obstruction> package = ChartRecords.ReadAll(stream, delegate(BinaryReader reader)
			{
				string name = reader.ReadString();
				EarthPosition position = ChartRecords.ReadPosition(reader);
				ObstructionType type = (ObstructionType)reader.ReadInt32();
				int height = reader.ReadInt32();
				int altitude = reader.ReadInt32();
				ObstructionLit lit = (ObstructionLit)reader.ReadInt32();
				int count = reader.ReadInt32();
				links.Add(reader.ReadInt32());
				return new Obstruction(name, position, type, height, altitude, lit, count);
			});
			List<Obstruction> obstructions = package.Entities;
			for (int i = 0; i < links.Count; i++)
			{
				if (links[i] < -1 || links[i] >= obstructions.Count)
					throw new InvalidDataException("Obstruction " + i + " is linked to a record the file does not hold.");
				if (links[i] != -1)
					obstructions[i].ConnectedTo = obstructions[links[i]];
			}
			return package;
		}
	}

	public static class TownLoader
	{
		/// <summary>Reads town records: name, position, importance.</summary>
		public static EntityPackage<Town> LoadTowns(Stream stream)
		{
			return ChartRecords.ReadAll(stream, delegate(BinaryReader reader)
			{
				string name = reader.ReadString();
				EarthPosition position = ChartRecords.ReadPosition(reader);
				TownImportance importance = (TownImportance)reader.ReadInt32();
				return new Town(name, position, importance);
			});
		}
	}

	public static class SkgLoader
	{
		/// <summary>
		/// Reads line and area geography: records of kind (a byte), name, sub-type (the road,
		/// river, ground cover or label type, or railway flags), points. Kinds: 1 road, 2 river,
		/// 3 railway, 4 ground cover, 5 terrain (land), 6 trees, 7 built-up area, 8 sand, 9 name
		/// line. Entities are cut to the clipping region (those wholly outside are dropped) and,
		/// unless lineComplexity is NaN, their points thinned to about that spacing (nm).
		/// </summary>
		public static EntityPackage<GeographyEntity> LoadGeography(string filename, Stream stream,
			EarthClippingRegion clippingRegion, float lineComplexity)
		{
			return ReadGeography(stream, clippingRegion, lineComplexity);
		}

		internal static EntityPackage<GeographyEntity> ReadGeography(Stream stream,
			EarthClippingRegion clippingRegion, float lineComplexity)
		{
			BinaryReader reader = ChartRecords.CreateReader(stream);
			int count = ChartRecords.ReadCount(reader);
			List<GeographyEntity> entities = new List<GeographyEntity>();
			for (int i = 0; i < count; i++)
			{
				byte kind = reader.ReadByte();
				string name = reader.ReadString();
				int subType = reader.ReadInt32();
				EarthPosition[] points = ChartRecords.ReadPoints(reader);
				bool line = kind == 1 || kind == 2 || kind == 3 || kind == 9;

				if (points.Length < (line ? 2 : 3))
					continue;
				if (clippingRegion != null)
				{
					points = line ? GeometryUtilities.ClipPolyline(clippingRegion, points)
						: GeometryUtilities.SutherlandHodgman(clippingRegion, points);
					if (points == null || points.Length < (line ? 2 : 3))
						continue;
				}
				if (!float.IsNaN(lineComplexity))
				{
					points = GeometryUtilities.ReduceLineComplexity(points, lineComplexity, !line);
					if (points.Length < (line ? 2 : 3))
						continue;
				}

				TwoDimensionalGeometry geometry = line ? (TwoDimensionalGeometry)new PolylineGeometry(points) : new PolygonGeometry(points);
				GeographyEntity entity;
				switch (kind)
				{
					case 1: entity = new Road((RoadType)subType, false, geometry); break;
					case 2: entity = new River(name, (RiverType)subType, geometry); break;
					case 3: entity = new Railway((RailwayFlags)subType, geometry); break;
					case 4: entity = new GroundCover(name, (GroundCoverType)subType, geometry); break;
					case 5: entity = new TerrainGeography((PolygonGeometry)geometry); break;
					case 6: entity = new TreesGeography(name, geometry); break;
					case 7: entity = new BuiltUpGeography(name, geometry); break;
					case 8: entity = new Sand(name, geometry); break;
					case 9: entity = new NameLine(name, (SceneryLabelType)subType, geometry); break;
					default: throw new InvalidDataException("Unknown geography kind " + kind + ".");
				}
				entities.Add(entity);
			}
			return new EntityPackage<GeographyEntity>(entities);
		}
	}

	public static class ShapeGeographyLoader
	{
		/// <summary>
		/// Reads area geography in the record form of <see cref="SkgLoader.LoadGeography"/>. When
		/// the coordinate control is to be applied, shapes are also cut to the rectangle the
		/// file name gives (".c(west,south,width,height)").
		/// </summary>
		public static EntityPackage<GeographyEntity> ReadBinaryGeography(string filename, Stream stream,
			EarthClippingRegion clippingRegion, float lineComplexity, bool shouldLimitControl)
		{
			EarthClippingRegion region = clippingRegion;
			EarthClippingRegion control = shouldLimitControl ? ChartRecords.GetCoordinateControl(filename) : null;
			if (control != null)
			{
				if (region != null && !region.IntersectsWith(control))
					return new EntityPackage<GeographyEntity>(new GeographyEntity[0]);
				region = region == null ? control : new EarthClippingRegion(
					Math.Max(region.FurthestWest, control.FurthestWest), Math.Min(region.FurthestNorth, control.FurthestNorth),
					Math.Min(region.FurthestEast, control.FurthestEast), Math.Max(region.FurthestSouth, control.FurthestSouth));
			}
			return SkgLoader.ReadGeography(stream, region, lineComplexity);
		}
	}

	public static class PointGeographyLoader
	{
		/// <summary>
		/// Reads point geography: records of kind (a byte), name, position, value (Int32: spot
		/// elevation in feet, tunnel, label or road type) and angle (float degrees). Kinds: 1
		/// spot elevation, 2 mountain pass, 3 point of interest, 4 tunnel entrance, 5 name point,
		/// 6 road label. Points outside the clipping region are dropped.
		/// </summary>
		public static EntityPackage<PointGeography> ReadBinaryGeography(string filename, Stream stream,
			EarthClippingRegion clippingRegion)
		{
			BinaryReader reader = ChartRecords.CreateReader(stream);
			int count = ChartRecords.ReadCount(reader);
			List<PointGeography> entities = new List<PointGeography>();
			for (int i = 0; i < count; i++)
			{
				byte kind = reader.ReadByte();
				string name = reader.ReadString();
				EarthPosition position = ChartRecords.ReadPosition(reader);
				int value = reader.ReadInt32();
				float angle = reader.ReadSingle();
				if (clippingRegion != null && !clippingRegion.Contains(position))
					continue;

				PointGeography entity;
				switch (kind)
				{
					case 1: entity = new SpotElevation(name, position, value); break;
					case 2: entity = new MountainPass(name, position, angle); break;
					case 3: entity = new PointOfInterest(name, position); break;
					case 4: entity = new TunnelEntrance(name, position, (TunnelEntranceType)value, (int)angle); break;
					case 5: entity = new NamePoint(name, position, (SceneryLabelType)value); break;
					case 6: entity = new RoadLabel(name, position, (RoadType)value); break;
					default: throw new InvalidDataException("Unknown point geography kind " + kind + ".");
				}
				entities.Add(entity);
			}
			return new EntityPackage<PointGeography>(entities);
		}
	}
}
