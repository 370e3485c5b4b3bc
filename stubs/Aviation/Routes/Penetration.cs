// Stand-in for the route penetration calculation of the outside Garvelix.Aviation library,
// written from the callers in src/: which airspace a route (a chain of courses with an altitude
// along it) passes laterally and where it penetrates it, the features passed near the track, the
// terrain along each course and the minimum safe altitude of each, the corridor polygon around a
// course and which side of a line a point lies on.
using System;
using System.Collections.Generic;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>Which side of a directed line a point lies on: Outside is to its right, Inside to its left.</summary>
	public enum PassingSide
	{
		Inside,
		Outside,
	}

	/// <summary>The altitude (ft) expected at a position, the distance (nm) along the routes.</summary>
	public delegate float GetAltitudeDelegate(PenetrationCalculationParameters parameters, EarthPosition position, double distance);

	/// <summary>Clearances used for warnings: from obstacles and terrain.</summary>
	public class WarningThresholdOptions : BufferedOptions
	{
		double horizontalObstacleClearance = 1;
		double horizontalTerrainClearance = 5;
		int verticalTerrainClearance = 1000;

		/// <summary>Distance (nm) from the track within which obstacles count.</summary>
		public double HorizontalObstacleClearance
		{
			get { return horizontalObstacleClearance; }
			set { if (value != horizontalObstacleClearance) { horizontalObstacleClearance = value; NotifyPropertyChanged(); } }
		}

		/// <summary>Distance (nm) from the track within which terrain counts.</summary>
		public double HorizontalTerrainClearance
		{
			get { return horizontalTerrainClearance; }
			set { if (value != horizontalTerrainClearance) { horizontalTerrainClearance = value; NotifyPropertyChanged(); } }
		}

		/// <summary>Height (ft) to keep above the terrain.</summary>
		public int VerticalTerrainClearance
		{
			get { return verticalTerrainClearance; }
			set { if (value != verticalTerrainClearance) { verticalTerrainClearance = value; NotifyPropertyChanged(); } }
		}
	}

	/// <summary>What a penetration calculation needs from its owner, and where it reports.</summary>
	public interface IPenetrationDataSupply
	{
		/// <summary>Called (on the calculating thread) with the results of a calculation not cancelled.</summary>
		void SignalCalculationComplete(PenetrationCalculationResults results);

		TerrainElevationProvider TerrainElevation { get; }

		/// <summary>Runs the method on the owner's thread.</summary>
		void Invoke(PelroZoAction method);

		WarningThresholdOptions ThresholdOptions { get; }
	}

	/// <summary>Set to stop a calculation; a cancelled calculation reports nothing.</summary>
	public class PenetrationCalculationCancellationToken
	{
		volatile bool cancelled;

		public bool Cancelled
		{
			get { return cancelled; }
			set { cancelled = value; }
		}
	}

	/// <summary>The route to test (courses one after another), the airspace to test and the altitude along it.</summary>
	public class PenetrationCalculationParameters
	{
		protected PenetrationCalculationParameters()
		{
			Routes = new CourseBase[0];
			ExpandTerrainElevations = true;
		}

		public PenetrationCalculationParameters(CourseBase[] routes, IEnumerable<AirspaceEntity> airspace, DataManager dataManager, GetAltitudeDelegate getAltitude)
		{
			Routes = routes ?? new CourseBase[0];
			Airspace = airspace;
			DataManager = dataManager;
			GetAltitude = getAltitude;
			ExpandTerrainElevations = true;
		}

		/// <summary>The courses, each starting where the one before finishes.</summary>
		public CourseBase[] Routes { get; protected set; }

		/// <summary>The airspace tested; null for none.</summary>
		public IEnumerable<AirspaceEntity> Airspace { get; protected set; }

		/// <summary>Where features passed are looked up; null for none.</summary>
		public DataManager DataManager { get; protected set; }

		/// <summary>The altitude along the routes; null when unknown (every lateral pass then penetrates).</summary>
		public GetAltitudeDelegate GetAltitude { get; set; }

		public PenetrationCalculationCancellationToken CancellationToken { get; set; }

		/// <summary>
		/// True (the default) to take the terrain across the whole clearance width either side of
		/// the routes; false for the terrain under the track only.
		/// </summary>
		public bool ExpandTerrainElevations { get; set; }

		/// <summary>Length (nm) of all the routes.</summary>
		public double TotalDistance
		{
			get
			{
				double total = 0;
				foreach (CourseBase route in Routes)
					total += route.Distance;
				return total;
			}
		}

		/// <summary>The route at the distance along all of them, with the distance into it; null past the end.</summary>
		public CourseBase GetLegFromDistance(double distance, out double legDistance)
		{
			legDistance = double.NaN;
			if (distance < 0)
				return null;
			double start = 0;
			foreach (CourseBase route in Routes)
			{
				double length = route.Distance;
				if (distance <= start + length)
				{
					legDistance = distance - start;
					return route;
				}
				start += length;
			}
			return null;
		}
	}

	/// <summary>
	/// The routes of a planned journey: a zero-length route at the start, the legs (with the
	/// alternate), and a zero-length route at the finish, so that distances along the routes are
	/// distances along the journey and the first and last MSA are those about the aerodromes. The
	/// altitude comes from the journey's flight model (else the leg levels).
	/// </summary>
	public class PlannedRouteParameters : PenetrationCalculationParameters
	{
		const double BufferDistance = 2;

		// Taken when the parameters are made, as the calculation runs on another thread.
		readonly FlightModel model;
		readonly int mainLegs;
		readonly int[] legAltitudes;
		readonly double[] legStarts;

		/// <summary>No route.</summary>
		public PlannedRouteParameters()
		{
			GetAltitude = delegate { return 0; };
		}

		public PlannedRouteParameters(Journey journey, IEnumerable<AirspaceEntity> airspace, DataManager dataManager)
		{
			Airspace = airspace;
			DataManager = dataManager;
			StartBufferDistance = BufferDistance;
			FinishBufferDistance = BufferDistance;

			List<CourseBase> routes = new List<CourseBase>();
			List<RhumbLineLeg> legs = new List<RhumbLineLeg>(journey.AllLegs);
			model = journey.Model;
			mainLegs = journey.Legs.Count;
			legAltitudes = new int[legs.Count];
			for (int i = 0; i < legs.Count; i++)
				legAltitudes[i] = legs[i].EffectiveLevel.GetAltitude(0);
			if (legs.Count > 0)
			{
				RhumbLineLeg first = legs[0], last = legs[legs.Count - 1];
				EarthPosition start = first.Start.Position, finish = last.Finish.Position;
				routes.Add(new RhumbLine(start, start));
				foreach (RhumbLineLeg leg in legs)
					routes.Add(leg.CreateCourse());
				routes.Add(new RhumbLine(finish, finish));
			}
			Routes = routes.ToArray();
			legStarts = new double[Routes.Length + 1];
			for (int i = 0; i < Routes.Length; i++)
				legStarts[i + 1] = legStarts[i] + Routes[i].Distance;
			GetAltitude = GetPlannedAltitude;
		}

		/// <summary>Distance (nm) after the start within which the departure aerodrome's surroundings lie.</summary>
		public double StartBufferDistance { get; private set; }

		/// <summary>Distance (nm) before the finish within which the destination's surroundings lie.</summary>
		public double FinishBufferDistance { get; private set; }

		float GetPlannedAltitude(PenetrationCalculationParameters parameters, EarthPosition position, double distance)
		{
			double alongJourney = distance;
			bool onMainLegs = alongJourney <= legStarts[mainLegs + 1];
			if (model != null && onMainLegs)
			{
				FlightModelPositionEntry[] entries = model.LinearEntries;
				if (alongJourney <= entries[0].DistanceAlongRoute)
					return (float)entries[0].Altitude;
				for (int i = 1; i < entries.Length; i++)
				{
					if (alongJourney <= entries[i].DistanceAlongRoute)
					{
						FlightModelPositionEntry a = entries[i - 1], b = entries[i];
						double span = b.DistanceAlongRoute - a.DistanceAlongRoute;
						double f = span > 0 ? (alongJourney - a.DistanceAlongRoute) / span : 1;
						return (float)(a.Altitude + f * (b.Altitude - a.Altitude));
					}
				}
				return (float)entries[entries.Length - 1].Altitude;
			}

			// Without a model: the level of the leg at the distance (the start and finish routes
			// take the first and last leg's).
			if (legAltitudes.Length == 0)
				return 0;
			int index = 0;
			for (int i = 1; i < Routes.Length; i++)
				if (distance >= legStarts[i])
					index = i - 1;
			index = Math.Max(0, Math.Min(legAltitudes.Length - 1, index));
			return legAltitudes[index];
		}
	}

	/// <summary>One entry into an airspace and the way through it.</summary>
	public class PassedEntityPenetration
	{
		internal PassedEntityPenetration(double enteredDistance)
		{
			EnteredDistance = enteredDistance;
		}

		/// <summary>Distance (nm) along the routes where the airspace is entered.</summary>
		public double EnteredDistance { get; private set; }
	}

	/// <summary>A stretch of the routes over (laterally inside) an airspace.</summary>
	public class PassedGeometryEntity<T> where T : AirspaceEntity
	{
		internal PassedGeometryEntity(T airspace, double beginsDistance, double endsDistance, bool endsAfterRouteFinishes, IList<PassedEntityPenetration> penetrations)
		{
			Airspace = airspace;
			BeginsDistance = beginsDistance;
			EndsDistance = endsDistance;
			EndsAfterRouteFinishes = endsAfterRouteFinishes;
			Penetrations = penetrations;
		}

		public T Airspace { get; private set; }

		/// <summary>Distance (nm) along the routes where the stretch begins (0 if the routes start inside).</summary>
		public double BeginsDistance { get; private set; }

		/// <summary>Distance (nm) along the routes where the stretch ends.</summary>
		public double EndsDistance { get; private set; }

		/// <summary>True when the routes are still inside at their end.</summary>
		public bool EndsAfterRouteFinishes { get; private set; }

		/// <summary>Where the altitude along the stretch lies within the airspace's vertical limits.</summary>
		public IList<PassedEntityPenetration> Penetrations { get; private set; }

		/// <summary>True when the route enters the airspace's volume.</summary>
		public bool Penetrated
		{
			get { return Penetrations.Count > 0; }
		}

		public override string ToString()
		{
			return Airspace + " " + BeginsDistance.ToString("0.0") + "-" + EndsDistance.ToString("0.0") + (Penetrated ? " penetrated" : "");
		}
	}

	/// <summary>A feature passed near the routes.</summary>
	public class PassedPositionedEntity
	{
		internal PassedPositionedEntity(Entity entity, double distanceAlongRoute, double distanceFromTrack, EarthPosition passingPoint)
		{
			Entity = entity;
			DistanceAlongRoute = distanceAlongRoute;
			DistanceFromTrack = distanceFromTrack;
			PassingPoint = passingPoint;
		}

		public Entity Entity { get; private set; }

		/// <summary>Distance (nm) along the routes where the feature is passed.</summary>
		public double DistanceAlongRoute { get; private set; }

		/// <summary>Distance (nm) of the feature from the track.</summary>
		public double DistanceFromTrack { get; private set; }

		/// <summary>The point of the track nearest the feature.</summary>
		public EarthPosition PassingPoint { get; private set; }
	}

	/// <summary>The highest terrain (ft) near a course at a distance (nm) along it.</summary>
	public class EnrouteElevationEntry
	{
		internal EnrouteElevationEntry(double distance, float maximumElevation)
		{
			Distance = (float)distance;
			MaximumElevation = maximumElevation;
		}

		public float Distance { get; private set; }

		public float MaximumElevation { get; private set; }
	}

	/// <summary>What a penetration calculation found.</summary>
	public class PenetrationCalculationResults
	{
		public PenetrationCalculationParameters Parameters { get; set; }

		/// <summary>The airspace passed, stretch by stretch, in order along the routes.</summary>
		public IList<PassedGeometryEntity<AirspaceEntity>> GeometryEntityResults { get; set; }

		/// <summary>The features passed, in order along the routes.</summary>
		public IList<PassedPositionedEntity> SpotEntityResults { get; set; }

		/// <summary>The terrain along each route.</summary>
		public EnrouteElevationEntry[][] EnrouteElevations { get; set; }

		/// <summary>Minimum safe altitude (ft) of each route: the highest terrain near it plus the clearance.</summary>
		public float[] Msa { get; set; }
	}

	/// <summary>Works out what a route passes: airspace, features, terrain.</summary>
	public class PenetrationCalculation
	{
		/// <summary>Spacing (nm) of the points tested along the routes.</summary>
		const double SampleSpacing = 0.25;

		/// <summary>Features further than this (nm) from the track are not listed.</summary>
		const double FeatureDistance = 10;

		readonly IPenetrationDataSupply dataSupply;
		readonly PenetrationCalculationParameters parameters;

		public PenetrationCalculation(IPenetrationDataSupply dataSupply, PenetrationCalculationParameters parameters)
		{
			this.dataSupply = dataSupply;
			this.parameters = parameters;
		}

		bool Cancelled
		{
			get { return parameters.CancellationToken != null && parameters.CancellationToken.Cancelled; }
		}

		/// <summary>
		/// Does the whole calculation on the calling thread and, unless it was cancelled, hands
		/// the results to the data supply.
		/// </summary>
		public void CalculateAsync()
		{
			PenetrationCalculationResults results = new PenetrationCalculationResults();
			results.Parameters = parameters;
			results.GeometryEntityResults = new List<PassedGeometryEntity<AirspaceEntity>>(TestAirspace2<AirspaceEntity>());
			if (Cancelled)
				return;
			results.SpotEntityResults = TestSpotEntities();
			if (Cancelled)
				return;

			WarningThresholdOptions thresholds = dataSupply.ThresholdOptions;
			double width = !parameters.ExpandTerrainElevations ? 0 : thresholds != null ? thresholds.HorizontalTerrainClearance : 5;
			int clearance = thresholds != null ? thresholds.VerticalTerrainClearance : 1000;
			CourseBase[] routes = parameters.Routes;
			results.EnrouteElevations = new EnrouteElevationEntry[routes.Length][];
			results.Msa = new float[routes.Length];
			for (int i = 0; i < routes.Length; i++)
			{
				if (Cancelled)
					return;
				EnrouteElevationEntry[] entries = dataSupply.TerrainElevation != null
					? GetMaximumTerrainElevation(dataSupply.TerrainElevation, routes[i], 0, width)
					: new EnrouteElevationEntry[0];
				results.EnrouteElevations[i] = entries;
				float highest = 0;
				foreach (EnrouteElevationEntry entry in entries)
					highest = Math.Max(highest, entry.MaximumElevation);
				results.Msa[i] = highest + clearance;
			}

			if (!Cancelled)
				dataSupply.SignalCalculationComplete(results);
		}

		/// <summary>The stretches of the routes over each airspace of type T, in order along the routes.</summary>
		public IEnumerable<PassedGeometryEntity<T>> TestAirspace2<T>() where T : AirspaceEntity
		{
			List<PassedGeometryEntity<T>> found = new List<PassedGeometryEntity<T>>();
			if (parameters.Airspace == null || parameters.Routes.Length == 0)
				return found;

			List<KeyValuePair<double, EarthPosition>> samples = GetSamples();
			EarthClippingRegion routeRegion = new EarthClippingRegion(samples[0].Value);
			foreach (KeyValuePair<double, EarthPosition> sample in samples)
				routeRegion.AddRangePoint(sample.Value);
			double total = samples[samples.Count - 1].Key;

			foreach (AirspaceEntity candidate in parameters.Airspace)
			{
				if (Cancelled)
					break;
				T airspace = candidate as T;
				if (airspace == null || airspace.Geometry == null)
					continue;
				EarthPosition[] polygon = airspace.Geometry.GetPoints();
				EarthClippingRegion region = airspace.Geometry.ClippingRegion;
				if (polygon == null || polygon.Length < 3 || region == null || !region.IntersectsWith(routeRegion))
					continue;

				// Stretches inside: from the sample entering to the sample leaving (edges found by halving).
				int begin = -1;
				for (int i = 0; i <= samples.Count; i++)
				{
					bool inside = i < samples.Count && IsInside(polygon, region, samples[i].Value);
					if (inside && begin == -1)
					{
						begin = i;
					}
					else if (!inside && begin != -1)
					{
						double from = begin == 0 ? 0 : FindEdge(polygon, region, samples[begin - 1].Key, samples[begin].Key, false);
						bool endsAfter = i == samples.Count;
						double to = endsAfter ? total : FindEdge(polygon, region, samples[i - 1].Key, samples[i].Key, true);
						found.Add(new PassedGeometryEntity<T>(airspace, from, to, endsAfter, FindPenetrations(airspace, from, to)));
						begin = -1;
					}
				}
			}

			found.Sort(delegate(PassedGeometryEntity<T> a, PassedGeometryEntity<T> b) { return a.BeginsDistance.CompareTo(b.BeginsDistance); });
			return found;
		}

		/// <summary>Where, between from and to, the altitude along the routes lies within the airspace's limits.</summary>
		IList<PassedEntityPenetration> FindPenetrations(AirspaceEntity airspace, double from, double to)
		{
			List<PassedEntityPenetration> penetrations = new List<PassedEntityPenetration>();
			int steps = Math.Max(1, (int)Math.Ceiling((to - from) / SampleSpacing));
			double entered = double.NaN;
			for (int i = 0; i <= steps; i++)
			{
				double distance = from + (to - from) * i / steps;
				bool within = IsWithinVertically(airspace, distance);
				if (within && double.IsNaN(entered))
				{
					entered = distance;
				}
				else if (!within && !double.IsNaN(entered))
				{
					penetrations.Add(new PassedEntityPenetration(entered));
					entered = double.NaN;
				}
			}
			if (!double.IsNaN(entered))
				penetrations.Add(new PassedEntityPenetration(entered));
			return penetrations;
		}

		bool IsWithinVertically(AirspaceEntity airspace, double distance)
		{
			if (parameters.GetAltitude == null || airspace.VerticalGeometry == null)
				return true;
			EarthPosition position = GetPosition(distance);
			float altitude = parameters.GetAltitude(parameters, position, distance);
			if (float.IsNaN(altitude))
				return true;
			int ground = 0;
			if (dataSupply.TerrainElevation != null)
			{
				float elevation = dataSupply.TerrainElevation.GetMaximumElevationFeet(position);
				if (!float.IsNaN(elevation))
					ground = (int)elevation;
			}
			VerticalGeometry vertical = airspace.VerticalGeometry;
			return altitude >= vertical.GetBottomAltitude(ground) && altitude <= vertical.GetTopAltitude(ground);
		}

		/// <summary>The distance of the polygon's edge between two samples, one inside and one not.</summary>
		double FindEdge(EarthPosition[] polygon, EarthClippingRegion region, double first, double second, bool firstInside)
		{
			double inside = firstInside ? first : second;
			double outside = firstInside ? second : first;
			for (int i = 0; i < 20; i++)
			{
				double middle = (inside + outside) / 2;
				if (IsInside(polygon, region, GetPosition(middle)))
					inside = middle;
				else
					outside = middle;
			}
			return (inside + outside) / 2;
		}

		static bool IsInside(EarthPosition[] polygon, EarthClippingRegion region, EarthPosition position)
		{
			return region.Contains(position) && GeometryUtilities.PointInPolygon(polygon, position);
		}

		/// <summary>Points along all the routes, no further apart than SampleSpacing, with their distance.</summary>
		List<KeyValuePair<double, EarthPosition>> GetSamples()
		{
			List<KeyValuePair<double, EarthPosition>> samples = new List<KeyValuePair<double, EarthPosition>>();
			double start = 0;
			foreach (CourseBase route in parameters.Routes)
			{
				double length = route.Distance;
				int steps = Math.Max(1, (int)Math.Ceiling(length / SampleSpacing));
				for (int i = samples.Count == 0 ? 0 : 1; i <= steps; i++)
				{
					double along = length * i / steps;
					samples.Add(new KeyValuePair<double, EarthPosition>(start + along, PositionAlong(route, along)));
				}
				start += length;
			}
			return samples;
		}

		/// <summary>The position at the distance along all the routes.</summary>
		EarthPosition GetPosition(double distance)
		{
			double legDistance;
			CourseBase route = parameters.GetLegFromDistance(distance, out legDistance);
			if (route == null)
			{
				CourseBase last = parameters.Routes[parameters.Routes.Length - 1];
				return last.Finish;
			}
			return PositionAlong(route, legDistance);
		}

		static EarthPosition PositionAlong(CourseBase route, double distance)
		{
			if (distance <= 0)
				return route.Start;
			if (distance >= route.Distance)
				return route.Finish;
			return route is GreatCircle
				? GreatCircle.CalculatePosition(route.Start, GreatCircle.CalculateHeading(route.Start, route.Finish), distance)
				: RhumbLine.CalculatePosition(route.Start, route.Heading, distance);
		}

		/// <summary>Aerodromes, radio aids, reporting points, towns, point features and obstructions within FeatureDistance of the routes.</summary>
		IList<PassedPositionedEntity> TestSpotEntities()
		{
			List<PassedPositionedEntity> passed = new List<PassedPositionedEntity>();
			DataManager dataManager = parameters.DataManager;
			if (dataManager == null || parameters.Routes.Length == 0)
				return passed;

			EarthClippingRegion region = new EarthClippingRegion(parameters.Routes[0].Start);
			foreach (CourseBase route in parameters.Routes)
			{
				region.AddRangePoint(route.Start);
				region.AddRangePoint(route.Finish);
			}
			region.Inflate(FeatureDistance);

			List<Entity> candidates = new List<Entity>();
			WaypointManager waypoints = dataManager.WaypointManager;
			if (waypoints != null)
			{
				foreach (Entity entity in waypoints.AerodromeManager) candidates.Add(entity);
				foreach (Entity entity in waypoints.RadioAidManager) candidates.Add(entity);
				foreach (Entity entity in waypoints.VisualReportingPointManager) candidates.Add(entity);
				foreach (Entity entity in waypoints.TownManager) candidates.Add(entity);
			}
			if (dataManager.PointGeographyManager != null)
				foreach (Entity entity in dataManager.PointGeographyManager) candidates.Add(entity);
			foreach (Entity entity in dataManager.ObstructionManager) candidates.Add(entity);

			foreach (Entity entity in candidates)
			{
				if (Cancelled)
					break;
				EarthPosition position = entity.Position;
				if (!EarthPosition.IsValid(position) || !region.Contains(position))
					continue;

				double best = double.MaxValue, bestAlong = 0;
				EarthPosition bestPoint = EarthPosition.Unknown;
				double start = 0;
				foreach (CourseBase route in parameters.Routes)
				{
					double length = route.Distance;
					double along;
					double across = Math.Abs(GreatCircle.CalculateCrossTrackError(route.Start, route.Finish, position, out along));
					if (along < 0 || along > length || double.IsNaN(across))
					{
						along = along < 0 || double.IsNaN(along) ? 0 : length;
						across = GreatCircle.CalculateDistance(along == 0 ? route.Start : route.Finish, position);
					}
					if (across < best)
					{
						best = across;
						bestAlong = start + along;
						bestPoint = PositionAlong(route, along);
					}
					start += length;
				}
				if (best <= FeatureDistance)
					passed.Add(new PassedPositionedEntity(entity, bestAlong, best, bestPoint));
			}

			passed.Sort(delegate(PassedPositionedEntity a, PassedPositionedEntity b) { return a.DistanceAlongRoute.CompareTo(b.DistanceAlongRoute); });
			return passed;
		}

		/// <summary>
		/// The highest terrain within width (nm) either side of the course, about every nautical
		/// mile along it; each entry's distance is startDistance plus the distance along the course.
		/// </summary>
		public static EnrouteElevationEntry[] GetMaximumTerrainElevation(TerrainElevationProvider terrain, CourseBase course, double startDistance, double width)
		{
			double length = course.Distance;
			int steps = Math.Max(1, (int)Math.Ceiling(length));
			int across = width > 0 ? (int)Math.Ceiling(width / 0.5) : 0;
			EnrouteElevationEntry[] entries = new EnrouteElevationEntry[steps + 1];
			double heading = course.Heading;
			for (int i = 0; i <= steps; i++)
			{
				double along = length * i / steps;
				EarthPosition centre = PositionAlong(course, along);
				float highest = Elevation(terrain, centre);
				for (int j = 1; j <= across; j++)
				{
					double offset = width * j / across;
					highest = Math.Max(highest, Elevation(terrain, GreatCircle.CalculatePosition(centre, heading + 90, offset)));
					highest = Math.Max(highest, Elevation(terrain, GreatCircle.CalculatePosition(centre, heading - 90, offset)));
				}
				entries[i] = new EnrouteElevationEntry(startDistance + along, highest);
			}
			return entries;
		}

		static float Elevation(TerrainElevationProvider terrain, EarthPosition position)
		{
			float elevation = terrain.GetMaximumElevationFeet(position);
			return float.IsNaN(elevation) ? 0 : elevation;
		}

		/// <summary>
		/// The corridor width (nm) either side of the course, as a closed polygon; roundEnds puts
		/// half circles on the ends, otherwise they are square.
		/// </summary>
		public static EarthPosition[] CreateRoutePolygon(CourseBase course, double width, bool roundEnds)
		{
			double length = course.Distance;
			int steps = Math.Max(1, (int)Math.Ceiling(length / 2));
			EarthPosition[] centre = new EarthPosition[steps + 1];
			for (int i = 0; i <= steps; i++)
				centre[i] = PositionAlong(course, length * i / steps);
			double startHeading = GreatCircle.CalculateHeading(course.Start, course.Finish);
			double finishHeading = course is GreatCircle
				? BearingUtilities.Normalize(GreatCircle.CalculateHeading(course.Finish, course.Start) + 180)
				: startHeading;
			if (course is RhumbLine)
				startHeading = finishHeading = course.Heading;

			List<EarthPosition> points = new List<EarthPosition>();
			// Right side, start to finish.
			for (int i = 0; i <= steps; i++)
				points.Add(GreatCircle.CalculatePosition(centre[i], Heading(course, centre, i, startHeading, finishHeading) + 90, width));
			if (roundEnds)
				for (int a = 10; a < 180; a += 10)
					points.Add(GreatCircle.CalculatePosition(course.Finish, finishHeading + 90 - a, width));
			// Left side, finish to start.
			for (int i = steps; i >= 0; i--)
				points.Add(GreatCircle.CalculatePosition(centre[i], Heading(course, centre, i, startHeading, finishHeading) - 90, width));
			if (roundEnds)
				for (int a = 10; a < 180; a += 10)
					points.Add(GreatCircle.CalculatePosition(course.Start, startHeading - 90 - a, width));
			return points.ToArray();
		}

		static double Heading(CourseBase course, EarthPosition[] centre, int i, double startHeading, double finishHeading)
		{
			if (course is RhumbLine || centre.Length < 2)
				return startHeading;
			if (i == 0)
				return startHeading;
			if (i == centre.Length - 1)
				return finishHeading;
			return GreatCircle.CalculateHeading(centre[i], centre[i + 1]);
		}

		/// <summary>The side of the line from start along the bearing that the position lies on.</summary>
		public static PassingSide CalculatePassingSide(EarthPosition start, double bearing, EarthPosition position)
		{
			double toPosition = GreatCircle.CalculateHeading(start, position);
			return BearingUtilities.GetDifference(bearing, toPosition) > 0 ? PassingSide.Outside : PassingSide.Inside;
		}

		/// <summary>The side of the line from start through finish that the position lies on.</summary>
		public static PassingSide CalculatePassingSide(EarthPosition start, EarthPosition finish, EarthPosition position)
		{
			return GreatCircle.CalculateCrossTrackError(start, finish, position) > 0 ? PassingSide.Outside : PassingSide.Inside;
		}
	}
}
