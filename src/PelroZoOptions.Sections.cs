using Garvelix.Aviation;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// The sections of the settings whose classes belong to the map and warnings (chart renderers,
	/// NOTAM mapping, route warnings, breadcrumbs, the aircraft symbol).
	/// </summary>
	public partial class PelroZoOptions
	{
		private readonly MappingOptions mappingOptions = new MappingOptions();
		private readonly AircraftDisplayOptions aircraftDisplayOptions = new AircraftDisplayOptions();
		private readonly BreadcrumbOptions breadcrumbOptions = new BreadcrumbOptions();
		private readonly NotamMappingOptions notamMappingOptions = new NotamMappingOptions();
		private readonly WarningThresholdOptions inFlightWarningThresholdOptions = new WarningThresholdOptions();
		private readonly WarningThresholdOptions planningWarningThresholdOptions = new WarningThresholdOptions();

		public MappingOptions MappingOptions
		{
			get { return this.mappingOptions; }
		}

		public AircraftDisplayOptions AircraftDisplayOptions
		{
			get { return this.aircraftDisplayOptions; }
		}

		public BreadcrumbOptions BreadcrumbOptions
		{
			get { return this.breadcrumbOptions; }
		}

		public NotamMappingOptions NotamMappingOptions
		{
			get { return this.notamMappingOptions; }
		}

		/// <summary>
		/// Clearances that the warnings in flight use.
		/// </summary>
		public WarningThresholdOptions InFlightWarningThresholdOptions
		{
			get { return this.inFlightWarningThresholdOptions; }
		}

		/// <summary>
		/// Clearances that route planning uses; kept apart from the in-flight ones.
		/// </summary>
		public WarningThresholdOptions PlanningWarningThresholdOptions
		{
			get { return this.planningWarningThresholdOptions; }
		}
	}
}
