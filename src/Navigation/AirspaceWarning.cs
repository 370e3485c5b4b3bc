/*
 * Defines the warning and alert records raised by a WarningService, and a map overlay that turns
 * them into sounds, alerts and on-map arrows. The overlay's constructor subscribes to the
 * service's events. Entering or exiting airspace builds an Alert and passes it back through
 * AddAlert. A warning change plays a sound chosen by the warning's class, then swaps the displayed
 * airspace or obstruction warning and moves the WarningUpdated subscription to the new instance,
 * so its later Update calls trigger redraws. Draw paints only at projection scales up to
 * 1,000,000; the airspace outline and arrow are skipped when the service reports Ifr, and the
 * obstruction arrow is drawn after them.
 */
namespace Garvelix.PelroZo.Navigation
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using Garvelix.Aviation;
	using Garvelix.Mapping;
	using Garvelix.PelroZo.Drawing;
	using Garvelix.PelroZo.Mapping;

	/// <summary>
	/// Carries the airspace entities entered or exited in one event; the overlay's handlers
	/// enumerate the list directly, so a null list would throw there.
	/// </summary>
	internal class AirspaceEventArgs : EventArgs
	{
		/// <summary>
		/// Holds the caller's list by reference, so later changes to that list show through the
		/// Airspace property.
		/// </summary>
		private List<AirspaceEntity> airspace;

		public AirspaceEventArgs(List<AirspaceEntity> airspace)
		{
			this.airspace = airspace;
		}

		public List<AirspaceEntity> Airspace
		{
			get { return this.airspace; }
		}
	}

	/// <summary>
	/// Plain holder whose setters are internal; the overlay's PlaySound treats any TrafficWarning
	/// as urgent.
	/// </summary>
	internal class TrafficWarning
	{
		private float horizontalDistance;
		private float distanceAbove;
		private float relativeBearing;

		public TrafficWarning(float horizontalDistance, float distanceAbove, float relativeBearing)
		{
			this.horizontalDistance = horizontalDistance;
			this.distanceAbove = distanceAbove;
			this.relativeBearing = relativeBearing;
		}

		public float HorizontalDistance
		{
			get { return this.horizontalDistance; }
			internal set { this.horizontalDistance = value; }
		}

		public float DistanceAbove
		{
			get { return this.distanceAbove; }
			internal set { this.distanceAbove = value; }
		}

		public float RelativeBearing
		{
			get { return this.relativeBearing; }
			internal set { this.relativeBearing = value; }
		}
	}

	/// <summary>
	/// Value holder whose setters are public apart from Version; PlaySound gives it the urgent
	/// alarm.
	/// </summary>
	internal class TerrainWarning
	{
		private int version;
		private double distance;
		private double recommendedAltitude;

		public TerrainWarning(int version, double distance, double recommendedAltitude)
		{
			this.version = version;
			this.distance = distance;
			this.recommendedAltitude = recommendedAltitude;
		}

		public double Distance
		{
			get { return this.distance; }
			set { this.distance = value; }
		}

		public double RecommendedAltitude
		{
			get { return this.recommendedAltitude; }
			set { this.recommendedAltitude = value; }
		}

		internal int Version
		{
			get { return this.version; }
			set { this.version = value; }
		}
	}

	/// <summary>
	/// Wraps a CourseGuard, which cannot be replaced after construction; PlaySound gives it the
	/// non-urgent alarm.
	/// </summary>
	internal class OffCourseWarning
	{
		private CourseGuard courseGuard;
		private int version;

		public OffCourseWarning(CourseGuard courseGuard, int version)
		{
			this.courseGuard = courseGuard;
			this.version = version;
		}

		public CourseGuard CourseGuard
		{
			get { return this.courseGuard; }
		}

		internal int Version
		{
			get { return this.version; }
			set { this.version = value; }
		}
	}

	/// <summary>
	/// PlaySound has no branch for this class, so a warning change to a GpsWarning plays no sound
	/// and the overlay draws nothing for it.
	/// </summary>
	internal class GpsWarning
	{
		private string headerText;
		private string detailText;
		private int version;

		public GpsWarning(string headerText, string detailText, int version)
		{
			this.headerText = headerText;
			this.detailText = detailText;
			this.version = version;
		}

		public string HeaderText
		{
			get { return this.headerText; }
			set { this.headerText = value; }
		}

		public string DetailText
		{
			get { return this.detailText; }
			set { this.detailText = value; }
		}

		internal int Version
		{
			get { return this.version; }
			set { this.version = value; }
		}
	}

	/// <summary>
	/// Keeps the same PassedEntity for its lifetime, while Update replaces the measured values;
	/// while displayed, the overlay redraws on each WarningUpdated.
	/// </summary>
	internal class ObstructionWarning
	{
		public event EventHandler WarningUpdated;

		private PassedPositionedEntity passedEntity;
		private double distance;
		private int recommendedAltitude;
		private float virtualRadarDistance;
		private float currentTrack;

		public ObstructionWarning(PassedPositionedEntity passedEntity, double distance, int recommendedAltitude, float virtualRadarDistance, float currentTrack)
		{
			this.passedEntity = passedEntity;
			this.distance = distance;
			this.recommendedAltitude = recommendedAltitude;
			this.virtualRadarDistance = virtualRadarDistance;
			this.currentTrack = currentTrack;
		}

		/// <summary>
		/// All fields are assigned before the event is raised, so handlers read the new values.
		/// </summary>
		internal void Update(double distance, int recommendedAltitude, float virtualRadarDistance, float currentTrack)
		{
			this.distance = distance;
			this.recommendedAltitude = recommendedAltitude;
			this.virtualRadarDistance = virtualRadarDistance;
			this.currentTrack = currentTrack;
			this.OnWarningUpdated(EventArgs.Empty);
		}

		/// <summary>
		/// With no subscribers, raising is skipped.
		/// </summary>
		protected virtual void OnWarningUpdated(EventArgs e)
		{
			if (this.WarningUpdated != null)
				this.WarningUpdated(this, e);
		}

		public int RecommendedAltitude
		{
			get { return this.recommendedAltitude; }
		}

		public PassedPositionedEntity PassedEntity
		{
			get { return this.passedEntity; }
		}

		public double Distance
		{
			get { return this.distance; }
		}

		public float VirtualRadarDistance
		{
			get { return this.virtualRadarDistance; }
		}

		public float CurrentTrack
		{
			get { return this.currentTrack; }
		}
	}

	/// <summary>
	/// Holds a ScheduledTimer, which cannot be replaced after construction; PlaySound plays the
	/// Information sound for it.
	/// </summary>
	internal class TimerWarning
	{
		private ScheduledTimer timer;
		private int version;

		public TimerWarning(ScheduledTimer timer, int version)
		{
			this.timer = timer;
			this.version = version;
		}

		public ScheduledTimer Timer
		{
			get { return this.timer; }
		}

		internal int Version
		{
			get { return this.version; }
			set { this.version = value; }
		}
	}

	/// <summary>
	/// Describes a predicted penetration of one airspace: where it occurs, at what angle and
	/// altitude, and how far ahead; the airspace is fixed, while Update refreshes everything else.
	/// </summary>
	internal class AirspaceWarning
	{
		public event EventHandler WarningUpdated;

		private PassedGeometryEntity<AirspaceEntity> passedAirspace;
		private PassedEntityPenetration penetration;
		private double distanceAhead;
		private double penetrationAngle;
		private EarthPosition penetrationPosition;
		private float penetrationAltitude;

		public AirspaceWarning(PassedGeometryEntity<AirspaceEntity> passedAirspace, PassedEntityPenetration penetration, double distanceAhead, EarthPosition penetrationPosition, double penetrationAngle, float penetrationAltitude)
		{
			this.passedAirspace = passedAirspace;
			this.penetration = penetration;
			this.distanceAhead = distanceAhead;
			this.penetrationPosition = penetrationPosition;
			this.penetrationAngle = penetrationAngle;
			this.penetrationAltitude = penetrationAltitude;
		}

		/// <summary>
		/// Maps airspace type to a colour set. Class_A and Class_B types then check Classification:
		/// a Class_B type with classification Class_A gives red, and with any other classification
		/// gives yellow. Any type not listed falls through to blue.
		/// </summary>
		public static PelroZoWarningColors GetWarningColorFromAirspace(AirspaceEntity airspace)
		{
			switch (airspace.Type)
			{
				case AirspaceType.Prohibited:
				case AirspaceType.Restricted:
				case AirspaceType.Danger:
					return PelroZoColorTable.RedPlanningWarningColors;
				case AirspaceType.HighAirway:
				case AirspaceType.TMA:
				case AirspaceType.TerminalArea:
					return PelroZoColorTable.BluePlanningWarningColors;

				case AirspaceType.Class_A:
				case AirspaceType.Class_B:
					if (airspace.Classification == AirspaceClassification.Class_A)
						return PelroZoColorTable.RedPlanningWarningColors;
					else
						return PelroZoColorTable.YellowPlanningWarningColors;

				case AirspaceType.ATZ:
					return PelroZoColorTable.YellowPlanningWarningColors;
			}

			return PelroZoColorTable.BluePlanningWarningColors;
		}

		internal void Update(PassedGeometryEntity<AirspaceEntity> passedAirspace, PassedEntityPenetration penetration, double distanceAhead, EarthPosition penetrationPosition, double penetrationAngle, float penetrationAltitude, float vitualRadarDistance)
		{
			// The new pass must refer to the same Airspace as the original; a different one throws
			// InvalidOperationException, so a new AirspaceWarning must be made instead.
			if (passedAirspace.Airspace != this.passedAirspace.Airspace)
				throw new InvalidOperationException();

			this.passedAirspace = passedAirspace;
			this.penetration = penetration;
			this.distanceAhead = distanceAhead;
			this.penetrationPosition = penetrationPosition;
			this.penetrationAngle = penetrationAngle;
			this.penetrationAltitude = penetrationAltitude;
			// Raised only after every field is replaced, so the overlay's redraw reads the updated
			// geometry.
			this.OnWarningUpdated(EventArgs.Empty);
		}

		protected virtual void OnWarningUpdated(EventArgs e)
		{
			if (this.WarningUpdated != null)
				this.WarningUpdated(this, e);
		}

		public EarthPosition PenetrationPosition
		{
			get { return this.penetrationPosition; }
		}

		public double PenetrationAngle
		{
			get { return this.penetrationAngle; }
		}

		public float PenetrationAltitude
		{
			get { return this.penetrationAltitude; }
		}

		public PassedGeometryEntity<AirspaceEntity> PassedAirspace
		{
			get { return this.passedAirspace; }
		}

		public PassedEntityPenetration Penetration
		{
			get { return this.penetration; }
		}

		/// <summary>
		/// Returns the distance-ahead value given to the constructor or Update.
		/// </summary>
		public double Distance
		{
			get { return this.distanceAhead; }
		}
	}

	/// <summary>
	/// Event data for the service's AlertActivated; the overlay's handler reads the service's
	/// CurrentAlert rather than this Alert.
	/// </summary>
	internal class AlertEventArgs : EventArgs
	{
		private Alert alert;

		public AlertEventArgs(Alert alert)
		{
			this.alert = alert;
		}

		public Alert Alert
		{
			get { return this.alert; }
		}
	}

	/// <summary>
	/// A message with an optional header and a sound; Flash starts false and is set true by the
	/// overlay only for airspace-entry alerts.
	/// </summary>
	internal class Alert
	{
		private string header;
		private string detail;

		private PelroZoSound sound;
		private bool flash;

		public Alert(string header, string detail, PelroZoSound sound)
		{
			this.header = header;
			this.detail = detail;
			this.sound = sound;
		}

		/// <summary>
		/// The single-text form puts the text in Detail and leaves Header null.
		/// </summary>
		public Alert(string text, PelroZoSound sound)
			: this(null, text, sound)
		{
		}

		public bool Flash
		{
			get { return this.flash; }
			set { this.flash = value; }
		}

		public string Header
		{
			get { return this.header; }
		}

		public string Detail
		{
			get { return this.detail; }
		}

		public PelroZoSound Sound
		{
			get { return this.sound; }
		}
	}


	/// <summary>
	/// Draws the active warning on the map and plays sounds and posts alerts in response to the
	/// service's events.
	/// </summary>
	internal class WarningsMapOverlay : MapOverlay
	{
		private WarningService warningService;
		private MappingOptions mappingOptions;
		private AirspaceWarning displayingAirspaceWarning;
		private ObstructionWarning displayingObstructionWarning;

		public WarningsMapOverlay(WarningService warningService, MappingOptions mappingOptions)
		{
			this.warningService = warningService;
			this.mappingOptions = mappingOptions;
			// Subscriptions hold this overlay from the service and options; the handlers all run
			// RequestRedraw, so each event leads to a repaint.
			this.warningService.WarningChanged += new EventHandler(this.OnWarningChanged);
			this.warningService.AirspaceEntered += new EventHandler<AirspaceEventArgs>(this.OnAirspaceEntered);
			this.warningService.AirspaceExited += new EventHandler<AirspaceEventArgs>(this.OnAirspaceExited);
			this.warningService.AlertActivated += new EventHandler<AlertEventArgs>(OnAlertActivated);
			// A change to mapping options needs only a repaint; no warning state depends on it.
			this.mappingOptions.OptionsChanged += delegate(object sender, EventArgs e) 
			{
				this.RequestRedraw();
			};

			this.Layer = 36;
			this.Visibility = MapOverlayVisibility.VisibleWhenNoTouch;
		}

		/// <summary>
		/// If CurrentAlert is null when the event fires, no sound plays.
		/// </summary>
		private void OnAlertActivated(object sender, AlertEventArgs e)
		{
			if (this.warningService.CurrentAlert != null)
				SoundService.PlaySound(this.warningService.CurrentAlert.Sound);
		}

		/// <summary>
		/// Danger is judged over every exited entity, including ones later filtered out, so exiting
		/// [MATZ, X] where IsDangerAirspace(X) holds lists only X and plays DangerExited.
		/// </summary>
		private void OnAirspaceExited(object sender, AirspaceEventArgs e)
		{
			bool danger = false;
			foreach (AirspaceEntity entity in e.Airspace)
			{
				if (WarningService.IsDangerAirspace(entity))
					danger = true;
			}

			// ASRA and MATZ are left out of exit alerts; if nothing is left, no alert is posted
			// but the map still redraws.
			List<AirspaceEntity> normalAirspace = new List<AirspaceEntity>();
			foreach (AirspaceEntity entity in e.Airspace)
			{
				if (entity.Type != AirspaceType.ASRA && entity.Type != AirspaceType.MATZ)
					normalAirspace.Add(entity);
			}

			if (normalAirspace.Count > 0)
			{
				PelroZoSound sound;
				if (danger)
					sound = PelroZoSound.DangerExited;
				else
					sound = PelroZoSound.AirspaceExited;

				string header = "Exited Airspace";
				string detail = string.Empty;
				// Joins the full descriptions with a comma and a space, e.g. two entries A and B
				// give "A, B".
				for (int i = 0; i < normalAirspace.Count; i++)
				{
					if (i > 0)
						detail += ", ";
					detail += normalAirspace[i].ToString(EntityInformationFormattingType.Full);
				}

				this.warningService.AddAlert(new Alert(header, detail, sound));
			}

			this.RequestRedraw();
		}

		/// <summary>
		/// Mirrors the exit handler, but only MATZ is filtered, so ASRA entries do produce entry
		/// alerts, and the alert flashes.
		/// </summary>
		private void OnAirspaceEntered(object sender, AirspaceEventArgs e)
		{
			bool danger = false;
			foreach (AirspaceEntity entity in e.Airspace)
			{
				if (WarningService.IsDangerAirspace(entity))
					danger = true;
			}

			List<AirspaceEntity> normalAirspace = new List<AirspaceEntity>();
			foreach (AirspaceEntity entity in e.Airspace)
			{
				if (entity.Type != AirspaceType.MATZ)
					normalAirspace.Add(entity);
			}

			if (normalAirspace.Count > 0)
			{
				PelroZoSound sound;
				if (danger)
					sound = PelroZoSound.DangerEntered;
				else
					sound = PelroZoSound.AirspaceEntered;

				string header = "Entered Airspace";
				string detail = string.Empty;
				for (int i = 0; i < normalAirspace.Count; i++)
				{
					if (i > 0)
						detail += ", ";
					detail += normalAirspace[i].ToString(EntityInformationFormattingType.Full);
				}

				this.warningService.AddAlert(new Alert(header, detail, sound) { Flash = true});
			}


			this.RequestRedraw();
		}

		/// <summary>
		/// At most one of the two casts can succeed, so the other display property becomes null and
		/// drops its old subscription; a null Warning plays no sound and clears both.
		/// </summary>
		private void OnWarningChanged(object sender, EventArgs e)
		{
			this.RequestRedraw();
			this.PlaySound(this.warningService.Warning);
			this.DisplayingAirspaceWarning = this.warningService.Warning as AirspaceWarning;
			this.DisplayingObstructionWarning = this.warningService.Warning as ObstructionWarning;
		}

		/// <summary>
		/// The setter acts only on a different instance, so assigning the same warning again never
		/// adds a second handler. Removal works with a fresh delegate because delegates compare
		/// equal by target and method.
		/// </summary>
		private ObstructionWarning DisplayingObstructionWarning
		{
			get { return this.displayingObstructionWarning; }
			set
			{
				if (value != this.displayingObstructionWarning)
				{
					if (this.displayingObstructionWarning != null)
						this.displayingObstructionWarning.WarningUpdated -= new EventHandler(this.OnDrawingDependentItemChanged);
					
					this.displayingObstructionWarning = value;
					
					if (this.displayingObstructionWarning != null)
						this.displayingObstructionWarning.WarningUpdated += new EventHandler(this.OnDrawingDependentItemChanged);

					this.RequestRedraw();
				}
			}
		}

		/// <summary>
		/// Same swap-and-resubscribe rule as the obstruction property: detach from the old warning,
		/// attach to the new one, then redraw.
		/// </summary>
		private AirspaceWarning DisplayingAirspaceWarning
		{
			get { return this.displayingAirspaceWarning; }
			set
			{
				if (value != this.displayingAirspaceWarning)
				{
					if (this.displayingAirspaceWarning != null)
						this.displayingAirspaceWarning.WarningUpdated -= new EventHandler(this.OnDrawingDependentItemChanged);
					
					this.displayingAirspaceWarning = value;
					
					if (this.displayingAirspaceWarning != null)
						this.displayingAirspaceWarning.WarningUpdated += new EventHandler(this.OnDrawingDependentItemChanged);

					this.RequestRedraw();
				}
			}
		}

		private void OnDrawingDependentItemChanged(object sender, EventArgs e)
		{
			this.RequestRedraw();
		}

		/// <summary>
		/// Picks the sound by warning class, testing in order; an airspace warning is urgent only
		/// when IsDangerAirspace holds for its airspace. Any other class, and null, plays nothing.
		/// </summary>
		private void PlaySound(object warning)
		{
			if (warning is ObstructionWarning ||
				warning is TerrainWarning || 
				warning is TrafficWarning)
			{
				SoundService.PlaySound(PelroZoSound.AlarmUrgent);
			}
			else if (warning is OffCourseWarning)
			{
				SoundService.PlaySound(PelroZoSound.AlarmNonUrgent);
			}
			else if (warning is TimerWarning)
			{
				SoundService.PlaySound(PelroZoSound.Information);
			}
			else if (warning is AirspaceWarning)
			{
				AirspaceWarning airspaceWarning = (AirspaceWarning)warning;
				if (WarningService.IsDangerAirspace(airspaceWarning.PassedAirspace.Airspace))
				{
					SoundService.PlaySound(PelroZoSound.AlarmUrgent);
				}
				else
				{
					SoundService.PlaySound(PelroZoSound.AlarmNonUrgent);
				}
			}
		}

		/// <summary>
		/// Obstruction arrows are drawn last so they sit above any airspace outline.
		/// </summary>
		protected internal override void Draw(PelroZo.Drawing.DrawingContext context, MercatorProjection projection, MapFonts mapFonts, bool printing)
		{
			if (projection.Scale <= 1000000)
			{
				if (!this.warningService.Ifr)
				{
					this.DrawAirspaceWarnings(context, projection);
				}

				this.DrawObstructionWarnings(context, projection);
			}
		}

		/// <summary>
		/// Tip sits on the obstruction; the base lies screenSize away in the direction angle − 180.
		/// screenSize is the minimum screen size in inches times dots per inch, divided by six: 3
		/// inches at 96 dpi would give 48 pixels. With track 200 and rotation 0, angle is 75.
		/// </summary>
		private void DrawObstructionWarnings(DrawingContext context, MercatorProjection projection)
		{
			ObstructionWarning obstructionWarning = this.DisplayingObstructionWarning;
			if (obstructionWarning != null)
			{
				// The arrow is placed as the airspace warning's is: its tip on the obstruction, its
				// base one sixth of the minimum screen size back along the track's angle.
				PointF obstructionPoint = projection.WorldToLocalPlatform(obstructionWarning.PassedEntity.Entity.Position);
				float angle = (float)(obstructionWarning.CurrentTrack - projection.Rotation - 125);
				float screenSize = ScaledRendering.MinimumScreenSizeInches * ScaledRendering.DotsPerInch / 6.0f;
				this.DrawObstructionWarningArrow(context, obstructionPoint, PolygonUtilities.GetCirclePoint(obstructionPoint, screenSize, angle - 180));
			}
		}

		/// <summary>
		/// Builds a four-point arrowhead: the tip, two barbs at 1.3 times the shaft length and 18
		/// degrees either side of the tip-to-base angle, and the base as an inner notch. For a
		/// 48-pixel shaft the barbs reach 62.4 pixels and the outline is 2.4 pixels wide. The
		/// polygon is filled red and outlined with red blended with white at factor 0.8.
		/// </summary>
		private void DrawObstructionWarningArrow(DrawingContext context, PointF tipPoint, PointF basePoint) 
		{
			float distance = PolygonUtilities.CalculateDistance(tipPoint, basePoint);
			float angle = PolygonUtilities.GetAngleBetween(tipPoint, basePoint);

			PointF[] pts = new PointF[]
					{ 
						tipPoint, 
						PolygonUtilities.GetCirclePoint(tipPoint, distance * 1.3f, angle - 18f),
						basePoint,
						PolygonUtilities.GetCirclePoint(tipPoint, distance * 1.3f, angle + 18f)
					};

			Color redBack = ColorUtility.InterpolateColors(ColorUtility.Red, ColorUtility.White, 0.8f);
			PelroZoPen pelroZoPen = new PelroZoPen(redBack, distance * 0.05f);
			pelroZoPen.RoundJoins = false;
			context.DrawPolygon(pts, new PelroZoSolidBrush(ColorUtility.Red), pelroZoPen);
		}

		/// <summary>
		/// Outline and arrow colours come from the airspace's warning colour set.
		/// </summary>
		private void DrawAirspaceWarnings(DrawingContext context, MercatorProjection projection)
		{
			AirspaceWarning airspaceWarning = this.DisplayingAirspaceWarning;
			if (airspaceWarning != null)
			{
				PelroZoWarningColors colors = AirspaceWarning.GetWarningColorFromAirspace(airspaceWarning.PassedAirspace.Airspace);
				
				PelroZoPen warningPen = ChartRenderer.Current.CreateAirspaceOutlinePen(airspaceWarning.PassedAirspace.Airspace, projection);
				// With no outline pen from the renderer, the boundary is skipped but the arrow is
				// still drawn.
				if (warningPen != null)
				{
					// draw border in solid background function
					PelroZoPen borderPen = new PelroZoPen(colors.Text, warningPen.Thickness * 2 + 2.0f);
					// The boundary is stroked twice: a solid Text-colour stroke 2 pixels wider,
					// then a dashed Background1 stroke on top. For outline thickness 3 that is 8
					// then 6, which leaves a 1-pixel solid edge on each side.
					MapDrawingUtilities.DrawTwoDimensionalGeometry(context, null, projection, airspaceWarning.PassedAirspace.Airspace.Geometry, null, borderPen);

					// draw dashed pen			
					
					PelroZoPen airspacePen = new PelroZoPen(colors.Background1, warningPen.Thickness * 2);
					airspacePen.DashStyle = warningPen.DashStyle;
					MapDrawingUtilities.DrawTwoDimensionalGeometry(context, null, projection, airspaceWarning.PassedAirspace.Airspace.Geometry, null, airspacePen);
				}

				// The arrow uses the same placement rule as the obstruction arrow, pointing at the
				// penetration point from one sixth of the minimum screen size back along the
				// penetration angle.
				PointF penetrationPoint = projection.WorldToLocalPlatform(airspaceWarning.PenetrationPosition);
				float penetrationAngle = (float)(airspaceWarning.PenetrationAngle - projection.Rotation - 125);
				

				float screenSize = ScaledRendering.MinimumScreenSizeInches * ScaledRendering.DotsPerInch / 6.0f;

				PointF judgementPoint = PolygonUtilities.GetCirclePoint(penetrationPoint, screenSize, penetrationAngle - 180);
				// Outline width is 3 percent of screenSize but at least 2 pixels: 48 pixels gives
				// 1.44, so 2 is used.
				warningPen = new PelroZoPen(colors.Text, Math.Max(screenSize * 0.03f, 2.0f));
				warningPen.RoundJoins = false;
				context.DrawArrow(new PelroZoSolidBrush(colors.Background1), judgementPoint, penetrationPoint, screenSize * 0.15f, screenSize * 0.2f, screenSize * 0.3f, warningPen );
			}
		}
	}
}
