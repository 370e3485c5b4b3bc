// Stands in for the waypoint manager of the outside Garvelix.Aviation library: the aerodrome,
// radio aid, reporting point, town and user waypoint managers together, with searches by text and
// by position, written from its callers in src/.
using System;
using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers
{
	public class WaypointManager
	{
		/// <summary>Distance, in nautical miles, within which a waypoint counts as close to a position.</summary>
		internal const double CloseDistance = 0.5;

		AerodromeManager aerodromeManager = new AerodromeManager();
		RadioAidManager radioAidManager = new RadioAidManager();
		VisualReportingPointManager visualReportingPointManager = new VisualReportingPointManager();
		InstrumentReportingPointManager instrumentReportingPointManager = new InstrumentReportingPointManager();
		TownManager townManager = new TownManager();
		UserWaypointManager userWaypointManager = new UserWaypointManager();

		/// <summary>Waypoints already resolved from positions, until the hints are cleared.</summary>
		Dictionary<EarthPosition, Waypoint> hints = new Dictionary<EarthPosition, Waypoint>();

		/// <summary>Raised when any of the waypoint managers changes.</summary>
		public event EventHandler WaypointsChanged;

		public WaypointManager()
		{
			aerodromeManager.EntitiesChanged += OnWaypointsChanged;
			radioAidManager.EntitiesChanged += OnWaypointsChanged;
			visualReportingPointManager.EntitiesChanged += OnWaypointsChanged;
			instrumentReportingPointManager.EntitiesChanged += OnWaypointsChanged;
			userWaypointManager.EntitiesChanged += OnWaypointsChanged;
		}

		void OnWaypointsChanged(object sender, EventArgs e)
		{
			ClearHints();
			EventHandler handler = WaypointsChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		public AerodromeManager AerodromeManager { get { return aerodromeManager; } }

		public RadioAidManager RadioAidManager { get { return radioAidManager; } }

		public VisualReportingPointManager VisualReportingPointManager { get { return visualReportingPointManager; } }

		public InstrumentReportingPointManager InstrumentReportingPointManager { get { return instrumentReportingPointManager; } }

		public TownManager TownManager { get { return townManager; } }

		public UserWaypointManager UserWaypointManager { get { return userWaypointManager; } }

		/// <summary>Aerodromes, radio aids, reporting points and user waypoints.</summary>
		public IEnumerable<Waypoint> AllWaypoints
		{
			get
			{
				foreach (Aerodrome aerodrome in aerodromeManager)
					yield return aerodrome;
				foreach (RadioAid radioAid in radioAidManager)
					yield return radioAid;
				foreach (VisualReportingPoint point in visualReportingPointManager)
					yield return point;
				foreach (InstrumentReportingPoint point in instrumentReportingPointManager)
					yield return point;
				foreach (UserWaypoint waypoint in userWaypointManager)
					yield return waypoint;
			}
		}

		/// <summary>
		/// The waypoints whose identifier begins with the text, then, when names are searched
		/// too, those whose name holds it; case is ignored.
		/// </summary>
		public IEnumerable<Waypoint> Search(string text, bool searchNames)
		{
			List<Waypoint> found = new List<Waypoint>();
			if (string.IsNullOrEmpty(text))
				return found;
			List<Waypoint> all = new List<Waypoint>(AllWaypoints);
			foreach (Waypoint waypoint in all)
				if (waypoint.Identifier.StartsWith(text, StringComparison.InvariantCultureIgnoreCase))
					found.Add(waypoint);
			if (searchNames)
				foreach (Waypoint waypoint in all)
					if (!found.Contains(waypoint) && waypoint.Name != null
						&& waypoint.Name.IndexOf(text, StringComparison.InvariantCultureIgnoreCase) >= 0)
						found.Add(waypoint);
			return found;
		}

		/// <summary>The waypoints whose identifier is the text, case ignored.</summary>
		public IEnumerable<Waypoint> SearchByIdentifier(string identifier)
		{
			List<Waypoint> found = new List<Waypoint>();
			foreach (Waypoint waypoint in AllWaypoints)
				if (StringComparer.InvariantCultureIgnoreCase.Compare(waypoint.Identifier, identifier) == 0)
					found.Add(waypoint);
			return found;
		}

		/// <summary>The waypoint at the position, or null; answers are kept as hints.</summary>
		public Waypoint ResolveWaypoint(EarthPosition position)
		{
			lock (hints)
			{
				Waypoint hint;
				if (hints.TryGetValue(position, out hint))
					return hint;
			}

			Waypoint found = FindNearest(AllWaypoints, position, EntityManager<Aerodrome>.AtDistance);
			lock (hints)
				hints[position] = found;
			return found;
		}

		/// <summary>
		/// The waypoint at the position, or else the nearest within <see cref="CloseDistance"/>,
		/// or null.
		/// </summary>
		public Waypoint ResolveOrFindCloseWaypoint(EarthPosition position)
		{
			Waypoint waypoint = ResolveWaypoint(position);
			if (waypoint == null)
				waypoint = FindNearest(AllWaypoints, position, CloseDistance);
			return waypoint;
		}

		/// <summary>The nearest of the waypoints within the radius (nautical miles), or null.</summary>
		public Waypoint FindNearest(IEnumerable<Waypoint> waypoints, EarthPosition position, double radius)
		{
			Waypoint nearest = null;
			double nearestDistance = double.MaxValue;
			if (!EarthPosition.IsValid(position))
				return null;
			foreach (Waypoint waypoint in waypoints)
			{
				if (!EarthPosition.IsValid(waypoint.Position))
					continue;
				double distance = GreatCircle.CalculateDistance(position, waypoint.Position);
				if (distance <= radius && distance < nearestDistance)
				{
					nearest = waypoint;
					nearestDistance = distance;
				}
			}
			return nearest;
		}

		/// <summary>Distance, in nautical miles, within which a waypoint is used for a position report.</summary>
		internal const double ReportDistance = 50.0;

		/// <summary>
		/// Finds the waypoint to give a position against: the nearest within
		/// <see cref="ReportDistance"/> of the aerodromes, visual reporting points and radio aids,
		/// or for IFR of the radio aids and, when allowed, the instrument reporting points. Gives
		/// its distance (nm) and the bearing from it to the position; false when there is none.
		/// </summary>
		public bool PositionReport(EarthPosition position, bool ifr, bool allowIrps, out Waypoint nearestWaypoint, out double distance, out double bearing)
		{
			List<Waypoint> candidates = new List<Waypoint>();
			if (!ifr)
			{
				foreach (Aerodrome aerodrome in aerodromeManager)
					candidates.Add(aerodrome);
				foreach (VisualReportingPoint point in visualReportingPointManager)
					candidates.Add(point);
			}
			foreach (RadioAid radioAid in radioAidManager)
				candidates.Add(radioAid);
			if (ifr && allowIrps)
				foreach (InstrumentReportingPoint point in instrumentReportingPointManager)
					candidates.Add(point);

			nearestWaypoint = FindNearest(candidates, position, ReportDistance);
			distance = double.NaN;
			bearing = double.NaN;
			if (nearestWaypoint == null)
				return false;
			distance = GreatCircle.CalculateDistance(position, nearestWaypoint.Position);
			bearing = GreatCircle.CalculateHeading(nearestWaypoint.Position, position);
			return true;
		}

		/// <summary>The identifier of the waypoint at the position, or else the position written out.</summary>
		public string GetPositionName(EarthPosition position)
		{
			Waypoint waypoint = ResolveWaypoint(position);
			if (waypoint != null)
				return waypoint.Identifier.Length > 0 ? waypoint.Identifier : waypoint.Name;
			return position.ToPlainString();
		}

		/// <summary>Forgets the waypoints resolved from positions.</summary>
		public void ClearHints()
		{
			lock (hints)
				hints.Clear();
		}
	}
}
