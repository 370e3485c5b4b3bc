using System;

using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// A map context menu entry for a waypoint, or for a bare map position when entity is null,
	/// whose sub items fly direct to it or add it to the end of the selected route. Direct To is
	/// offered only while the aircraft position is known.
	/// </summary>
	class EntityMenuItem : MenuItem
	{
		private ApplicationEnvironment environment;
		private EarthPosition position;

		public EntityMenuItem(ApplicationEnvironment environment, Entity entity, EarthPosition position)
		{
			this.environment = environment;
			this.position = position;

			Text = entity != null ? entity.ToString(EntityInformationFormattingType.NameOnly) : FormattingOptions.Default.FormatPosition(position);

			if (environment.InFlightServices.NavigationData.Position != EarthPosition.Unknown)
			{
				MenuItem directTo = new MenuItem("Direct To");
				directTo.Activate += OnDirectTo;
				SubItems.Add(directTo);
			}

			MenuItem addToRoute = new MenuItem("Add to Route");
			addToRoute.Activate += OnAddToRoute;
			SubItems.Add(addToRoute);
		}

		private void OnDirectTo(object sender, EventArgs e)
		{
			environment.InFlightServices.RouteDirect(environment.Trip, position);
		}

		private void OnAddToRoute(object sender, EventArgs e)
		{
			environment.Trip.SelectedJourney.AddTurningpoint(position);
		}
	}
}
