/*
 * Rebuilds the map's context menu each time it is about to open, using what the map reports under
 * the stored Position. OnBeforePopup hit-tests that point twice. The overlay results can supply a
 * delete item for a turningpoint. The entity results are sorted by a fixed priority and split into
 * waypoint action menus and inspection items. The caller must set Position before the popup opens,
 * because nothing here updates it.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.UI;
using System.Drawing;
using Garvelix.PelroZo.Navigation;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// A context menu for the map.
	/// </summary>
	class MapContextMenu : MenuItem
	{
		private MapControl map;
		private ApplicationEnvironment environment;
		/// <summary>
		/// Point in the map control's coordinates, used for both hit tests and for the fallback
		/// world position. It stays at (0,0) until set.
		/// </summary>
		private Point position;

		/// <summary>
		/// Initializes a new map context entity.
		/// </summary>
		/// <param name="map">The map.</param>
		public MapContextMenu(MapControl map, ApplicationEnvironment environment)
		{
			this.map = map;
			this.environment = environment;
		}

		/// <summary>
		/// Gets or sets the screen position the menu originated from.
		/// </summary>
		public Point Position
		{
			get
			{
				return position;
			}
			set
			{
				position = value;
			}
		}

		/// <summary>
		/// Handles the <see cref="MenuItem.BeforePopup"/> event.
		/// </summary>
		protected internal override void OnBeforePopup(EventArgs e)
		{
			base.OnBeforePopup(e);

			SubItems.Clear();

			Turningpoint turningpoint = null;

			if (map.PrimaryMap !=  null)
			{				
				// Only the first turningpoint among the overlay results gets a delete item; any
				// others at the same spot are ignored.
				foreach (object o in map.HitTest(position, true).OverlayResults)
				{
					if (o is Turningpoint)
					{
						turningpoint = (Turningpoint)o;

						break;
					}
				}
			}

			if (turningpoint != null)
			{
				SubItems.Add(new DeleteTurningpointMenuItem(environment, turningpoint));
				SubItems.Add(new MenuSeparator());
			}

			List<Entity> entities = GetInspectionEntitiesAt(position);

			// Aerodromes come first (priority 0), then radio aids (1), reporting points (2) and
			// everything else (5). List.Sort is not stable, so entities of equal priority can end
			// up in any order.
			entities.Sort(CompareEntities);
			List<MenuItem> filteredEntityMenus = new List<MenuItem>();
			List<MenuItem> inspectMenus = new List<MenuItem>();

			bool didAddWaypointItem = false;

			foreach (Entity entity in entities)
			{
				if (entity is Waypoint)
				{
					EntityMenuItem menuItem = new EntityMenuItem(environment, entity, entity.Position);

					// A waypoint menu with no sub-items is dropped and does not count as an added
					// waypoint item.
					if (menuItem.SubItems.Count > 0)
					{
						filteredEntityMenus.Add(menuItem);
						didAddWaypointItem = true;
					}
				}

				else if (!(entity is SpotElevation))
				{
					// Spot elevations get no inspection entry; every other non-waypoint entity
					// does.
					InspectMenuItem menuItem = new InspectMenuItem(environment, entity);
					inspectMenus.Add(menuItem);
				}
			}

			// If no waypoint gave a usable menu, one is built for the bare point instead: the
			// entity is null and the position is converted to world coordinates through the map's
			// projection.
			if (!didAddWaypointItem)
			{
				EntityMenuItem menuItem = new EntityMenuItem(environment, null, map.Projection.LocalToWorld(position));

				if (menuItem.SubItems.Count > 0)
					filteredEntityMenus.Add(menuItem);
			}

			foreach (MenuItem item in filteredEntityMenus)
			{
				SubItems.Add(item);
			}

			if (inspectMenus.Count > 0)
				SubItems.Add(new MenuSeparator());

			foreach (MenuItem item in inspectMenus)
			{
				SubItems.Add(item);
			}
		}

		private List<Entity> GetInspectionEntitiesAt(Point fingerPosition)
		{
			List<Entity> entities = new List<Entity>();

			MapHitTestResults hitTestResults = map.HitTest(fingerPosition, true);

			foreach (EntityRenderResult entityRender in hitTestResults.EntityResults)
			{
				entities.Add(entityRender.Entity);
			}

			return entities;
		}

		private static int CompareEntities(Entity e1, Entity e2)
		{
			return GetPriority(e1).CompareTo(GetPriority(e2));
		}

		private static int GetPriority(Entity entity)
		{
			if (entity is Aerodrome)
				return 0;

			if (entity is RadioAid)
				return 1;

			if (entity is ReportingPoint)
				return 2;

			return 5;
		}
	}
}
