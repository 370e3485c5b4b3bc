// Stands in for the loaded-chart record of the outside Garvelix.Aviation library.
using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders
{
	/// <summary>
	/// A chart loaded into a data manager: its headers and the entities loaded from it, so that
	/// unloading takes out exactly those.
	/// </summary>
	public class SkyDataPackage
	{
		SkyDataHeaders headers;

		internal readonly List<EntityPackage<AirspaceEntity>> Airspace = new List<EntityPackage<AirspaceEntity>>();
		internal readonly List<EntityPackage<Aerodrome>> Aerodromes = new List<EntityPackage<Aerodrome>>();
		internal readonly List<EntityPackage<RadioAid>> RadioAids = new List<EntityPackage<RadioAid>>();
		internal readonly List<EntityPackage<VisualReportingPoint>> ReportingPoints = new List<EntityPackage<VisualReportingPoint>>();
		internal readonly List<EntityPackage<InstrumentReportingPoint>> InstrumentPoints = new List<EntityPackage<InstrumentReportingPoint>>();
		internal readonly List<EntityPackage<Obstruction>> Obstructions = new List<EntityPackage<Obstruction>>();
		internal readonly List<EntityPackage<Town>> Towns = new List<EntityPackage<Town>>();
		internal readonly List<EntityPackage<GeographyEntity>> Geography = new List<EntityPackage<GeographyEntity>>();
		internal readonly List<EntityPackage<PointGeography>> PointGeography = new List<EntityPackage<PointGeography>>();

		internal SkyDataPackage(SkyDataHeaders headers)
		{
			this.headers = headers;
		}

		public SkyDataHeaders Headers
		{
			get { return headers; }
		}
	}
}
