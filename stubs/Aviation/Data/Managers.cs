// Stands in for the entity managers of the outside Garvelix.Aviation library (aerodromes, radio
// aids, reporting points, towns, airspace, airways, geography), written from their callers in
// src/.
using System;
using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers
{
	public class AerodromeManager : EntityManager<Aerodrome>
	{
		/// <summary>The aerodrome with this ICAO identifier, or null.</summary>
		public Aerodrome FindByIcao(IcaoEntity icao)
		{
			if (icao == null)
				return null;
			foreach (Aerodrome aerodrome in this)
				if (StringComparer.InvariantCultureIgnoreCase.Compare(aerodrome.Identifier, icao.Identifier) == 0)
					return aerodrome;
			return null;
		}
	}

	public class RadioAidManager : EntityManager<RadioAid>
	{
		/// <summary>Every radio aid with this identifier.</summary>
		public List<RadioAid> Find(string identifier)
		{
			List<RadioAid> found = new List<RadioAid>();
			foreach (RadioAid radioAid in this)
				if (StringComparer.InvariantCultureIgnoreCase.Compare(radioAid.Identifier, identifier) == 0)
					found.Add(radioAid);
			return found;
		}
	}

	public class VisualReportingPointManager : EntityManager<VisualReportingPoint>
	{
	}

	public class InstrumentReportingPointManager : EntityManager<InstrumentReportingPoint>
	{
		/// <summary>The instrument reporting point at exactly this position, or null.</summary>
		public InstrumentReportingPoint Find(EarthPosition position)
		{
			foreach (InstrumentReportingPoint point in this)
				if (point.Position == position)
					return point;
			return null;
		}
	}

	public class TownManager : EntityManager<Town>
	{
	}

	public class PointGeographyManager : EntityManager<PointGeography>
	{
	}

	/// <summary>
	/// Airspace. Partial, so that the NOTAM part of the library can add how NOTAM references to
	/// airspace are resolved.
	/// </summary>
	public partial class AirspaceManager : EntityManager<AirspaceEntity>
	{
		/// <summary>
		/// The flight information region holding the point, as its ICAO entity, or null when the
		/// point lies in none.
		/// </summary>
		public IcaoEntity GetFirFromPoint(EarthPosition position)
		{
			foreach (AirspaceEntity airspace in this)
			{
				if ((airspace.Type == AirspaceType.Fir || airspace.Type == AirspaceType.FlightInformationRegion)
					&& airspace.Geometry != null
					&& IcaoEntity.IsValidIdentifier(airspace.Identifier)
					&& GeometryUtilities.PointInPolygon(airspace.Geometry.GetPoints(), position))
					return IcaoEntity.GetIcaoEntity(airspace.Identifier);
			}
			return null;
		}
	}

	public class AirwayManager
	{
		public readonly object sync = new object();
		List<Airway> airways = new List<Airway>();

		internal void Add(IEnumerable<Airway> added)
		{
			lock (sync)
				airways.AddRange(added);
		}

		internal void Remove(IEnumerable<Airway> removed)
		{
			lock (sync)
				foreach (Airway airway in removed)
					airways.Remove(airway);
		}

		/// <summary>Every airway with this identifier (several charts may each hold part of it).</summary>
		public IEnumerable<Airway> FindAirways(string identifier)
		{
			List<Airway> found = new List<Airway>();
			lock (sync)
				foreach (Airway airway in airways)
					if (StringComparer.InvariantCultureIgnoreCase.Compare(airway.Identifier, identifier) == 0)
						found.Add(airway);
			return found;
		}
	}
}

namespace Garvelix.Aviation
{
	using Garvelix.Aviation.Managers;

	public class GeographyManager : EntityManager<GeographyEntity>
	{
		static readonly List<EarthClippingRegion> worldTerrainRegions = new List<EarthClippingRegion>();
		static readonly Dictionary<object, List<EarthClippingRegion>> terrainRegionsByPackage = new Dictionary<object, List<EarthClippingRegion>>();

		/// <summary>
		/// The extents of the land (terrain geography) loaded in any geography manager: a view
		/// wholly inside them shows no open sea.
		/// </summary>
		public static IEnumerable<EarthClippingRegion> WorldTerrainRegions
		{
			get
			{
				lock (worldTerrainRegions)
					return worldTerrainRegions.ToArray();
			}
		}

		public override void AddPackage(EntityPackage<GeographyEntity> package)
		{
			List<EarthClippingRegion> regions = new List<EarthClippingRegion>();
			foreach (GeographyEntity entity in package.Entities)
				if (entity is TerrainGeography && entity.Geometry != null && entity.Geometry.ClippingRegion != null)
					regions.Add(entity.Geometry.ClippingRegion);
			lock (worldTerrainRegions)
			{
				terrainRegionsByPackage[package] = regions;
				worldTerrainRegions.AddRange(regions);
			}
			base.AddPackage(package);
		}

		public override void RemovePackage(EntityPackage<GeographyEntity> package)
		{
			lock (worldTerrainRegions)
			{
				List<EarthClippingRegion> regions;
				if (terrainRegionsByPackage.TryGetValue(package, out regions))
				{
					terrainRegionsByPackage.Remove(package);
					foreach (EarthClippingRegion region in regions)
						worldTerrainRegions.Remove(region);
				}
			}
			base.RemovePackage(package);
		}
	}
}
