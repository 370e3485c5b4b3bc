// Stand-in for the journey of the outside route library (namespace Garvelix, as every user sees
// it), written from the callers in src/: a start point, legs and an optional alternate, the
// journey level and takeoff time, distances and times worked out per leg with the wind triangle,
// the vertical flight model, editing (add, delete, reverse, clear) and the airfields referenced.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

namespace Garvelix
{
	/// <summary>One flight from a start point through the legs' finishes, with an optional alternate.</summary>
	public class Journey
	{
		/// <summary>The level a new journey is flown at.</summary>
		static readonly VerticalPosition DefaultLevel = VerticalPosition.Altitude(3000);

		readonly Turningpoint start;
		readonly LegList legs;
		RhumbLineLeg alternate;
		VerticalPosition level = DefaultLevel;
		DateTime takeoffTime = DateTime.MinValue;
		readonly ReferencedAirfields referencedAirfields = new ReferencedAirfields();
		WeightBalanceFuel weightBalanceFuel;
		int bulkDepth;
		bool pendingChange;

		// Worked out on demand, dropped on every change.
		FlightModel model;
		bool modelWorkedOut;
		Dictionary<RhumbLineLeg, RhumbLineLegFlightModel> legModels;

		public Journey()
		{
			start = new Turningpoint(EarthPosition.Unknown);
			start.Journey = this;
			legs = new LegList(this);
		}

		/// <summary>The trip holding this journey, or null.</summary>
		public Trip Trip { get; internal set; }

		public Turningpoint Start
		{
			get { return start; }
		}

		/// <summary>The main legs in flying order (without the alternate).</summary>
		public IList<RhumbLineLeg> Legs
		{
			get { return legs; }
		}

		/// <summary>The main legs, then the alternate if there is one.</summary>
		public IEnumerable<RhumbLineLeg> AllLegs
		{
			get
			{
				foreach (RhumbLineLeg leg in legs)
					yield return leg;
				if (alternate != null)
					yield return alternate;
			}
		}

		/// <summary>The last main leg, or null without legs.</summary>
		public RhumbLineLeg LastLeg
		{
			get { return legs.Count == 0 ? null : legs[legs.Count - 1]; }
		}

		/// <summary>The leg from the last main point to the alternate aerodrome, or null.</summary>
		public RhumbLineLeg Alternate
		{
			get { return alternate; }
			set
			{
				if (value == alternate)
					return;
				if (alternate != null)
					Detach(alternate);
				alternate = value;
				if (alternate != null)
				{
					alternate.Journey = this;
					alternate.Finish.Journey = this;
				}
				OnChanged();
			}
		}

		public bool HasAlternate
		{
			get { return alternate != null; }
		}

		/// <summary>Where the main route ends; Unknown without legs.</summary>
		public EarthPosition FinishPosition
		{
			get { return legs.Count == 0 ? EarthPosition.Unknown : LastLeg.Finish.Position; }
		}

		/// <summary>The level of legs that have none of their own.</summary>
		public VerticalPosition Level
		{
			get { return level; }
			set
			{
				if (value != level)
				{
					level = value;
					OnChanged();
				}
			}
		}

		public CourseType CourseType
		{
			get { return CourseType.RhumbLine; }
		}

		/// <summary>Planned takeoff time (UTC); DateTime.MinValue when not planned.</summary>
		public DateTime TakeoffTime
		{
			get { return takeoffTime; }
			set
			{
				if (value != takeoffTime)
				{
					takeoffTime = value;
					OnChanged();
				}
			}
		}

		/// <summary>The journey before this one in the trip, or null.</summary>
		public Journey PreviousJourney
		{
			get
			{
				if (Trip == null)
					return null;
				int index = Trip.Journeys.IndexOf(this);
				return index > 0 ? Trip.Journeys[index - 1] : null;
			}
		}

		/// <summary>The journey after this one in the trip, or null.</summary>
		public Journey NextJourney
		{
			get
			{
				if (Trip == null)
					return null;
				int index = Trip.Journeys.IndexOf(this);
				return index >= 0 && index < Trip.Journeys.Count - 1 ? Trip.Journeys[index + 1] : null;
			}
		}

		/// <summary>The aircraft's cruise performance.</summary>
		public CruiseProfile CruiseProfile
		{
			get { return Aircraft.CruiseProfile; }
		}

		internal Aircraft Aircraft
		{
			get { return Trip != null ? Trip.Aircraft : Aircraft.Default; }
		}

		/// <summary>Length of the main legs in nautical miles.</summary>
		public double TotalDistance
		{
			get
			{
				double total = 0;
				foreach (RhumbLineLeg leg in legs)
					total += leg.Distance;
				return total;
			}
		}

		/// <summary>Time for the main legs, with each leg's extra time at its start.</summary>
		public TimeSpan TotalTime
		{
			get
			{
				TimeSpan total = TimeSpan.Zero;
				foreach (RhumbLineLeg leg in legs)
					total += leg.ExtraTimeAtStart + GetLegModel(leg).Time;
				return total;
			}
		}

		/// <summary>TotalTime plus the alternate leg.</summary>
		public TimeSpan TotalTimeWithAlternate
		{
			get
			{
				TimeSpan total = TotalTime;
				if (alternate != null)
					total += alternate.ExtraTimeAtStart + GetLegModel(alternate).Time;
				return total;
			}
		}

		/// <summary>Aerodromes referenced by the journey beyond its own points (e.g. for plates).</summary>
		public ReferencedAirfields ReferencedAirfields
		{
			get { return referencedAirfields; }
		}

		public WeightBalanceFuel WeightBalanceFuel
		{
			get
			{
				if (weightBalanceFuel == null)
					weightBalanceFuel = new WeightBalanceFuel(this);
				return weightBalanceFuel;
			}
		}

		/// <summary>
		/// The vertical profile over the main legs (climb, cruise, descent); null without legs,
		/// without a trip to supply wind and elevation, or when a leg's level is beyond the
		/// aircraft's climb.
		/// </summary>
		public FlightModel Model
		{
			get
			{
				if (!modelWorkedOut && legs.Count > 0 && Trip != null && Trip.DataSupply != null && start.Position != EarthPosition.Unknown)
				{
					model = FlightModel.Create(this, Trip.DataSupply);
					modelWorkedOut = true;
				}
				return model;
			}
		}

		/// <summary>Track, heading, groundspeed, time and fuel of a leg (main or alternate).</summary>
		public LegModelBase GetLegModel(RhumbLineLeg leg)
		{
			return GetRouteModelData(leg);
		}

		/// <summary>As GetLegModel.</summary>
		public LegModelBase GetRouteSimpleData(RhumbLineLeg leg)
		{
			return GetRouteModelData(leg);
		}

		/// <summary>The worked-out model of a leg (main or alternate) of this journey.</summary>
		public RhumbLineLegFlightModel GetRouteModelData(RhumbLineLeg leg)
		{
			if (leg == null || leg.Journey != this)
				throw new ArgumentException("The leg is not part of this journey.");
			if (legModels == null)
				legModels = new Dictionary<RhumbLineLeg, RhumbLineLegFlightModel>();
			RhumbLineLegFlightModel legModel;
			if (!legModels.TryGetValue(leg, out legModel))
			{
				FlightModel flightModel = leg.IsAlternate ? null : Model;
				if (flightModel != null)
					legModel = flightModel.RhumbLineVerticalNavigation[legs.IndexOf(leg)];
				else
					legModel = RhumbLineLegFlightModel.Create(leg, Trip != null ? Trip.DataSupply : null, GetLegStartTime(leg));
				legModels[leg] = legModel;
			}
			return legModel;
		}

		/// <summary>When the leg is started: takeoff time (or now) plus the legs before it.</summary>
		internal DateTime GetLegStartTime(RhumbLineLeg leg)
		{
			DateTime time = takeoffTime != DateTime.MinValue ? takeoffTime : DateTime.UtcNow;
			foreach (RhumbLineLeg before in legs)
			{
				if (before == leg)
					break;
				TimeSpan legTime = GetLegModel(before).Time;
				time += before.ExtraTimeAtStart + (legTime > TimeSpan.Zero ? legTime : TimeSpan.Zero);
			}
			return time + leg.ExtraTimeAtStart;
		}

		/// <summary>The start, each leg's finish and the alternate's finish, in flying order.</summary>
		public IEnumerable<Turningpoint> GetWaypoints()
		{
			if (start.Position != EarthPosition.Unknown)
				yield return start;
			foreach (RhumbLineLeg leg in legs)
				yield return leg.Finish;
			if (alternate != null)
				yield return alternate.Finish;
		}

		/// <summary>
		/// Sets the start if there is none, otherwise adds a leg to the position at the end of the
		/// main route (with the last leg's settings). Returns the new point.
		/// </summary>
		public Turningpoint AddTurningpoint(EarthPosition position)
		{
			if (start.Position == EarthPosition.Unknown)
			{
				start.Position = position;
				return start;
			}
			Turningpoint turningpoint = new Turningpoint(position);
			legs.Add(new RhumbLineLeg(turningpoint, LastLeg));
			return turningpoint;
		}

		/// <summary>
		/// Removes a point: the leg finishing at it goes (its neighbours are joined), the alternate
		/// goes with its aerodrome, and removing the start moves it to the first leg's finish.
		/// When that leaves a start without legs, removeLoneStart also clears the start.
		/// </summary>
		public void DeleteTurningpoint(Turningpoint turningpoint, bool removeLoneStart)
		{
			BeginBulkChanges();
			try
			{
				if (turningpoint == start)
				{
					if (legs.Count == 0)
					{
						start.Position = EarthPosition.Unknown;
					}
					else
					{
						start.Position = legs[0].Finish.Position;
						legs.RemoveAt(0);
					}
				}
				else if (alternate != null && turningpoint == alternate.Finish)
				{
					Alternate = null;
				}
				else
				{
					for (int i = 0; i < legs.Count; i++)
					{
						if (legs[i].Finish == turningpoint)
						{
							legs.RemoveAt(i);
							break;
						}
					}
				}

				if (removeLoneStart && legs.Count == 0 && start.Position != EarthPosition.Unknown)
				{
					start.Position = EarthPosition.Unknown;
				}
			}
			finally
			{
				EndBulkChanges();
			}
		}

		/// <summary>Flies the main route the other way: the last point becomes the start.</summary>
		public void Reverse()
		{
			if (legs.Count == 0)
				return;
			BeginBulkChanges();
			try
			{
				List<EarthPosition> points = new List<EarthPosition>();
				List<RhumbLineLeg> oldLegs = new List<RhumbLineLeg>(legs);
				points.Add(start.Position);
				foreach (RhumbLineLeg leg in oldLegs)
					points.Add(leg.Finish.Position);

				legs.Clear();
				start.Position = points[points.Count - 1];
				// The leg from point i+1 back to point i keeps the settings of the leg it replaces.
				for (int i = oldLegs.Count - 1; i >= 0; i--)
					legs.Add(new RhumbLineLeg(new Turningpoint(points[i]), oldLegs[i]));
				OnChanged();
			}
			finally
			{
				EndBulkChanges();
			}
		}

		/// <summary>Empties the journey: points, legs, alternate, level, takeoff time, airfields.</summary>
		public void Clear()
		{
			BeginBulkChanges();
			try
			{
				ClearGeography();
				Level = DefaultLevel;
				TakeoffTime = DateTime.MinValue;
				referencedAirfields.Clear();
			}
			finally
			{
				EndBulkChanges();
			}
		}

		/// <summary>Removes the points, legs and alternate, keeping the journey's settings.</summary>
		public void ClearGeography()
		{
			BeginBulkChanges();
			try
			{
				Alternate = null;
				legs.Clear();
				start.Position = EarthPosition.Unknown;
				OnChanged();
			}
			finally
			{
				EndBulkChanges();
			}
		}

		/// <summary>Holds back change events until the matching EndBulkChanges. Calls nest.</summary>
		public void BeginBulkChanges()
		{
			bulkDepth++;
		}

		/// <summary>Ends a BeginBulkChanges; the outermost one raises the changes held back.</summary>
		public void EndBulkChanges()
		{
			if (bulkDepth == 0)
				return;
			if (--bulkDepth == 0 && pendingChange)
			{
				pendingChange = false;
				OnChanged();
			}
		}

		/// <summary>Takes a leg, and its finish, out of the journey.</summary>
		static void Detach(RhumbLineLeg leg)
		{
			if (leg.Finish != null && leg.Finish.Journey == leg.Journey)
				leg.Finish.Journey = null;
			leg.Journey = null;
		}

		internal void InvalidateModel()
		{
			model = null;
			modelWorkedOut = false;
			legModels = null;
		}

		/// <summary>Something in the journey changed: its model goes, and the trip is told (an Insertion).</summary>
		internal void OnChanged()
		{
			InvalidateModel();
			if (bulkDepth > 0)
			{
				pendingChange = true;
				return;
			}
			if (weightBalanceFuel != null)
				weightBalanceFuel.OnJourneyChanged();
			if (Trip != null)
				Trip.OnJourneyChanged(this);
		}

		/// <summary>The position the distance (nm) along the legs (with the alternate) from the start.</summary>
		public EarthPosition GetPosition(double distance)
		{
			EarthPosition position = start.Position;
			double along = 0;
			foreach (RhumbLineLeg leg in AllLegs)
			{
				double length = leg.Distance;
				if (distance <= along + length)
				{
					double into = Math.Max(0, distance - along);
					return RhumbLine.CalculatePosition(leg.Start.Position, leg.Track, into);
				}
				along += length;
				position = leg.Finish.Position;
			}
			return position;
		}

		/// <summary>"FROM - TO": the start and the finish, named by the waypoints found there.</summary>
		public string ToString(WaypointManager waypointManager)
		{
			return Describe(start.Position, waypointManager) + " - " + Describe(FinishPosition, waypointManager);
		}

		static string Describe(EarthPosition position, WaypointManager waypointManager)
		{
			if (position == EarthPosition.Unknown)
				return "?";
			Waypoint waypoint = waypointManager != null ? waypointManager.ResolveOrFindCloseWaypoint(position) : null;
			return waypoint != null && !string.IsNullOrEmpty(waypoint.Identifier) ? waypoint.Identifier : position.ToString();
		}

		public override string ToString()
		{
			return ToString(null);
		}

		/// <summary>The main legs, each told which journey holds it and its finish point.</summary>
		sealed class LegList : Collection<RhumbLineLeg>
		{
			readonly Journey journey;

			public LegList(Journey journey)
			{
				this.journey = journey;
			}

			protected override void InsertItem(int index, RhumbLineLeg item)
			{
				if (item == null)
					throw new ArgumentNullException("item");
				Attach(item);
				base.InsertItem(index, item);
				journey.OnChanged();
			}

			protected override void SetItem(int index, RhumbLineLeg item)
			{
				if (item == null)
					throw new ArgumentNullException("item");
				Detach(this[index]);
				Attach(item);
				base.SetItem(index, item);
				journey.OnChanged();
			}

			protected override void RemoveItem(int index)
			{
				Detach(this[index]);
				base.RemoveItem(index);
				journey.OnChanged();
			}

			protected override void ClearItems()
			{
				if (Count == 0)
					return;
				foreach (RhumbLineLeg leg in this)
					Detach(leg);
				base.ClearItems();
				journey.OnChanged();
			}

			void Attach(RhumbLineLeg item)
			{
				if (item.Journey != null && item.Journey != journey)
					throw new ArgumentException("The leg belongs to another journey.");
				item.Journey = journey;
				item.Finish.Journey = journey;
			}
		}
	}

	/// <summary>
	/// Aerodromes a journey refers to besides its own points, kept by identifier and position so
	/// that they are found again in whichever charts are loaded.
	/// </summary>
	public class ReferencedAirfields
	{
		readonly List<KeyValuePair<string, EarthPosition>> airfields = new List<KeyValuePair<string, EarthPosition>>();
		AerodromeManager manager;

		/// <summary>Raised when an airfield is added or removed, or the charts resolving them change.</summary>
		public event EventHandler ResolvedAirfieldsChanged;

		/// <summary>Resolves the airfields in this manager from now on, following its changes.</summary>
		public void Initialize(AerodromeManager aerodromeManager)
		{
			if (manager == aerodromeManager)
				return;
			if (manager != null)
				manager.EntitiesChanged -= OnEntitiesChanged;
			manager = aerodromeManager;
			if (manager != null)
				manager.EntitiesChanged += OnEntitiesChanged;
		}

		public void AddAirfield(Aerodrome airfield)
		{
			KeyValuePair<string, EarthPosition> key = new KeyValuePair<string, EarthPosition>(airfield.Identifier, airfield.Position);
			if (airfields.Contains(key))
				return;
			airfields.Add(key);
			OnResolvedAirfieldsChanged();
		}

		/// <summary>The referenced aerodromes found in the manager.</summary>
		public IEnumerable<Aerodrome> GetResolvedAirfields(AerodromeManager aerodromeManager)
		{
			foreach (KeyValuePair<string, EarthPosition> airfield in airfields)
			{
				foreach (Aerodrome aerodrome in aerodromeManager.FindWithin(airfield.Value, 1))
				{
					if (aerodrome.Identifier == airfield.Key)
					{
						yield return aerodrome;
						break;
					}
				}
			}
		}

		internal void Clear()
		{
			if (airfields.Count == 0)
				return;
			airfields.Clear();
			OnResolvedAirfieldsChanged();
		}

		void OnEntitiesChanged(object sender, EventArgs e)
		{
			OnResolvedAirfieldsChanged();
		}

		void OnResolvedAirfieldsChanged()
		{
			if (ResolvedAirfieldsChanged != null)
				ResolvedAirfieldsChanged(this, EventArgs.Empty);
		}
	}
}
