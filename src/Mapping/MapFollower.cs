/*
 * Keeps the map placed around the aircraft while following is enabled and not suspended. Position,
 * heading and speed monitors, course changes and resizes all lead into
 * SetCentrePointForFollowPosition. That method leaves the map alone unless the aircraft has
 * drifted too far or the rotation no longer matches, and then it animates a changed clone of the
 * projection. State is shared through followPosition and followRotation, where (0,0) and NaN mean
 * "nothing stored" and force a new placement. Suspending starts a 15 second timer whose tick
 * resumes following, and GetFollowBounds handlers can narrow the area the aircraft is kept in.
 */
using System;
using Garvelix.Mapping;
using System.Drawing;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	internal class MapFollower
	{
		/// <summary>
		/// Speed at or above this value makes north-up placement push the aircraft off-centre;
		/// below it, movementFactor is zero and the aircraft stays centred.
		/// </summary>
		private const Int32 MAPMOVESPEEDTHRESHOLD = 20;

		private MapControl mapControl;
		private NavigationData navigationData;
		private CourseGuard courseGuard;
		private AircraftDisplayOptions options;

		/// <summary>
		/// Aircraft pixel position under the effective projection at the last placement; (0,0)
		/// makes positionOk false, so the next update always repositions.
		/// </summary>
		private PointF followPosition = new PointF(0, 0);
		/// <summary>
		/// Heading at the last north-up placement; NaN makes the north-up rotation check fail and
		/// forces a new placement.
		/// </summary>
		private Single followRotation;
		private Boolean followingSuspended = false;
		/// <summary>
		/// When true, ResetFollow still clears the stored state but does not touch the projection.
		/// </summary>
		private Boolean suppressProjectionReset = false;

		/// <summary>
		/// Ticks once, 15 s after a suspension, to bring following back.
		/// </summary>
		private IndependentTimer followReturnTimer;

		#region Events

		public event EventHandler PositionSet;

		protected virtual void OnPositionSet(EventArgs e)
		{
			if (this.PositionSet != null)
				this.PositionSet(this, e);
		}

		#endregion

		public MapFollower(
			MapControl mapControl,
			NavigationData navigationData,
			CourseGuard courseGuard,
			AircraftDisplayOptions options)
		{
			this.mapControl = mapControl;
			this.navigationData = navigationData;
			this.courseGuard = courseGuard;
			this.options = options;

			// Each monitor gets its own change threshold, and every one raises the same handler,
			// so only large enough changes trigger a placement check.
			navigationData.GetPositionMonitor(0.25).ValueChanged += OnNavigationDataChanged;
			navigationData.GetHeadingMonitor(2.0f).ValueChanged += OnNavigationDataChanged;
			navigationData.GetSpeedMonitor(20.0f).ValueChanged += OnNavigationDataChanged;
			courseGuard.CourseChanged += OnCourseChanged;
			mapControl.Resize += OnMapControlResized;
			options.OptionsChanged += OnOptionsChanged;

			followReturnTimer = new IndependentTimer(TimeSpan.FromMilliseconds(15000));
			followReturnTimer.Tick += OnFollowReturnTimerTick;
		}

		internal Boolean SuppressProjectionReset
		{
			get { return suppressProjectionReset; }
			set { suppressProjectionReset = value; }
		}

		public AircraftDisplayOptions AircraftDisplayOptions
		{
			get { return options; }
		}

		#region Event handlers

		public event EventHandler<GetFollowBoundsEventArgs> GetFollowBounds;
		
		protected virtual void OnGetFollowBounds(GetFollowBoundsEventArgs e)
		{
			if (GetFollowBounds != null)
				GetFollowBounds(this, e);
		}

		private void OnCourseChanged(Object sender, EventArgs e)
		{
			if (IsFollowingEnabledAndRunning)
				SetCentrePointForFollowPosition();
		}

		private void OnOptionsChanged(Object sender, EventArgs e)
		{
			ResetFollow();
		}

		/// <summary>
		/// Stored pixel positions describe the old size, so both are cleared; followPosition at
		/// (0,0) guarantees a new placement.
		/// </summary>
		private void OnMapControlResized(Object sender, EventArgs e)
		{
			if (IsFollowingEnabledAndRunning)
			{
				followPosition = new PointF(0, 0);
				followRotation = Single.NaN;
				SetCentrePointForFollowPosition();
			}
		}

		private void OnFollowReturnTimerTick(Object sender, EventArgs e)
		{
			// Disabled first so the tick acts once per suspension.
			followReturnTimer.IsEnabled = false;
			if (FollowEnabled)
				ResumeFollowing();
		}

		public Boolean IsFollowingEnabledAndRunning
		{
			get { return FollowEnabled && followingSuspended == false; }
		}

		private void OnNavigationDataChanged(Object sender, EventArgs e)
		{
			if (IsFollowingEnabledAndRunning)
				SetCentrePointForFollowPosition();
		}

		#endregion Event handlers

		#region Mapping abstractions

		private Double DistanceBetween(PointF storedPosition, EarthPosition position)
		{
			PointF pixelsTo = WorldToLocalCore(position);
			return PolygonUtilities.CalculateDistance(storedPosition, pixelsTo);
		}

		private Rectangle GetClientRectangle()
		{
			return this.mapControl.ClientRectangle;
		}

		/// <summary>
		/// Raises GetFollowBounds on fresh args; with no handler attached, the result is the full
		/// client rectangle.
		/// </summary>
		private Rectangle GetFollowBoundsM()
		{
			Rectangle clientRectangle = this.GetClientRectangle();
			GetFollowBoundsEventArgs e = new GetFollowBoundsEventArgs(clientRectangle);
			this.OnGetFollowBounds(e);
			return e.FollowBounds;
		}

		/// <summary>
		/// North-up and course-up test sideways drift: with follow bounds 800x600 (integer
		/// division), a move of 200 px in X or 150 px in Y counts. Heading-up and course-up also
		/// test vertical placement, so course-up applies both tests.
		/// </summary>
		private Boolean AircraftHasMovedSufficiently(PointF originalPosition, PointF newPosition)
		{
			Rectangle followBounds = GetFollowBoundsM();

			if (options.MapFollowMode == MapFollowMode.FollowNorthUp || options.MapFollowMode == MapFollowMode.FollowCourseUp)
			{
				if (Math.Abs(originalPosition.X - newPosition.X) >= followBounds.Width / 4
					|| Math.Abs(originalPosition.Y - newPosition.Y) >= followBounds.Height / 4)
					return true;
			}

			if (options.MapFollowMode == MapFollowMode.FollowHeadingUp || options.MapFollowMode == MapFollowMode.FollowCourseUp)
			{
				// Round-trips the point through world coordinates so the Y test below uses the
				// coordinates WorldToLocal yields, not the core ones.
				newPosition = WorldToLocal(LocalToWorldCore(newPosition));
				// With bounds Y=0 and Height=600, the aircraft counts as moved when above Y 300,
				// the midline, or below 600.
				if (newPosition.Y < followBounds.Y + (Int32)(followBounds.Height * 0.5))
					return true;
				if (newPosition.Y > followBounds.Bottom)
					return true;
			}
			return false;
		}

		#endregion Mapping abstractions

		#region Public members

		private void SetCentrePointForFollowPosition()
		{
			SetCentrePointForFollowPosition(Double.NaN);
		}

		private void SetCentrePointForFollowPosition(Double scale)
		{
			// Does nothing until position, heading and speed are all known.
			if (this.navigationData.Position == EarthPosition.Unknown
				|| Double.IsNaN(this.navigationData.Heading)
				|| Double.IsNaN(this.navigationData.Speed))
				return;

			// False when no position is stored yet, or when the aircraft has drifted past the
			// AircraftHasMovedSufficiently limits.
			Boolean positionOk = this.followPosition != new PointF(0, 0)
				&& !AircraftHasMovedSufficiently(this.followPosition, WorldToLocalCore(this.navigationData.Position));

			Boolean rotationOk;
			// North-up compares the stored heading, since heading sets the offset direction.
			// Heading-up compares the live map rotation with the heading. Course-up compares it
			// with the course track, or 0 with no course, within 1 degree.
			if (this.FollowMode == MapFollowMode.FollowNorthUp)
				rotationOk = !Single.IsNaN(this.followRotation)
					&& BearingUtilities.AreAnglesClose(this.followRotation, this.navigationData.Heading, options.UpdateHeadingChangeDegrees);
			else if (this.FollowMode == MapFollowMode.FollowHeadingUp)
				rotationOk = BearingUtilities.AreAnglesClose(this.GetRotation(), this.navigationData.Heading, options.UpdateHeadingChangeDegrees);
			else
				rotationOk = BearingUtilities.AreAnglesClose(this.GetRotation(), this.courseGuard.Course != null ? this.courseGuard.Course.Track : 0, 1);
			
			// Both still valid, so there is no animation and no PositionSet.
			if (positionOk && rotationOk)
				return;
			
			Rectangle clientBounds = this.GetClientRectangle();
			Rectangle followBounds = this.GetFollowBoundsM();

			if (this.FollowMode == MapFollowMode.FollowNorthUp)
				this.ConfigureProjectionForNorthUp(scale);
			else if (this.FollowMode == MapFollowMode.FollowHeadingUp || this.FollowMode == MapFollowMode.FollowCourseUp)
			{
				// Find a position to which to orient so that the aircraft icon is at
				// the bottom middle of followBounds.

				// ...Work out the distance between the map centre and the icon position:
                MercatorProjection projection = this.mapControl.Projection.Clone();
                if (!Double.IsNaN(scale))
                    projection.Scale = scale;
                PointF clientCentre = new PointF(clientBounds.Width / 2, clientBounds.Height / 2);
                // Inches times dots per inch gives pixels, e.g. 0.5 × 96 = 48 px, so the icon sits
                // one icon height above the follow bounds' bottom edge.
                Single iconSize = options.SymbolSizeInches * ScaledRendering.DotsPerInch;
                PointF iconPosition = new PointF(followBounds.X + followBounds.Width / 2, followBounds.Bottom - iconSize);
                // Ground distance from the client centre to the point where the icon should
                // appear.
                Double range = GreatCircle.CalculateDistance(projection.LocalToWorld(clientCentre), projection.LocalToWorld(iconPosition));

				// Offset the map to put the icon in the right place:
				Single rotation;
                if (FollowMode == MapFollowMode.FollowHeadingUp)
                    rotation = this.navigationData.Heading;
                else if (this.courseGuard.Course != null)
					rotation = (Single)this.courseGuard.Course.Track;
				else
					rotation = 0;

				// The new centre lies that distance from the aircraft along the rotation bearing,
				// so the map turns to that bearing with the aircraft at the icon point.
				this.SetRotationAndCentrePoint(rotation, GreatCircle.CalculatePosition(this.navigationData.Position, rotation, range), scale);
			}

            // Store the new location of the map:
			this.followPosition = this.WorldToLocalCore(this.navigationData.Position);

			OnPositionSet(EventArgs.Empty);
		}

        /// <summary>
        /// Builds a north-up clone centred on the aircraft. It then works out how far the
        /// follow-bounds centre lies from the client centre, moves the target point by that offset,
        /// and moves it again around the heading when the aircraft is moving. The projection's
        /// pixel offset is adjusted by the gap between the client centre and the target point.
        /// </summary>
        private void ConfigureProjectionForNorthUp(Double scale)
		{
			Rectangle clientBounds = this.GetClientRectangle();
			Rectangle followBounds = this.GetFollowBoundsM();

			// Determine aircraft heading and whether it is moving
			Single aircraftHeading = this.navigationData.Heading;
			Single movementFactor = this.navigationData.Speed >= MAPMOVESPEEDTHRESHOLD ? 1f : 0f;

			// Configure the map projection at north-up, centred on the aircraft
            MercatorProjection projection = this.mapControl.Projection.Clone();
			projection.Rotation = 0;
			if (!Double.IsNaN(scale))
				projection.Scale = scale;
			projection.CentrePoint = this.navigationData.Position;

			// Calculate the offset between the centre of the control and the centre of the follow bounds
			PointF towardsBreakCentre = projection.WorldToLocalCore(projection.LocalToWorld(new PointF(clientBounds.X + clientBounds.Width / 2, clientBounds.Y + clientBounds.Height / 2)));
			PointF awayFromBreakCentre = projection.WorldToLocalCore(projection.LocalToWorld(new PointF(followBounds.X + followBounds.Width / 2, followBounds.Y + followBounds.Height / 2)));
			PointF pixelOffset = new PointF(awayFromBreakCentre.X - towardsBreakCentre.X, awayFromBreakCentre.Y - towardsBreakCentre.Y);
			
			// When the aircraft is stationary it stays in the middle; when it is
			// moving it is offset away from its direction of travel
			Single offsetX = followBounds.Width * 0.75f / 2 * movementFactor;
			Single offsetY = followBounds.Height * 0.75f / 2 * movementFactor;

			// Now work out the actual pixel offset we need:
			PointF positionIfCentred = projection.WorldToLocalCore(this.navigationData.Position);
			positionIfCentred.X -= pixelOffset.X;
			positionIfCentred.Y -= pixelOffset.Y;
			
			// modify the location we wish to see the aircraft to account
			// for movementFactor
			// 0 = centre
			// 1 = full offset
			positionIfCentred = PolygonUtilities.GetCirclePoint(positionIfCentred, offsetX, offsetY, aircraftHeading);

			this.SetRotationAndPixelOffset(0,
				new PointF(projection.PixelOffset.X + (towardsBreakCentre.X - positionIfCentred.X), projection.PixelOffset.Y + (towardsBreakCentre.Y - positionIfCentred.Y)), scale);

			// Stored so the next north-up rotation check compares against this heading.
			this.followRotation = this.navigationData.Heading;
		}

		/// <summary>
		/// Changes a clone and lets the control animate over 500 ms instead of editing the live
		/// projection.
		/// </summary>
		private void SetRotationAndCentrePoint(Single rotation, EarthPosition position, Double scale)
		{
            MercatorProjection projection = this.mapControl.Projection.Clone();
			projection.Rotation = rotation;
			if (!Double.IsNaN(scale))
				projection.Scale = scale;
			projection.CentrePoint = position;

			this.mapControl.AnimateTo(projection, 500);
		}

		private EarthPosition LocalToWorld(PointF point)
		{
			return this.mapControl.EffectiveProjection.LocalToWorld(point);
		}

		private EarthPosition LocalToWorldCore(PointF point)
		{
			return this.mapControl.EffectiveProjection.LocalToWorldCore(point);
		}

		private PointF PixelOffset
		{
			get { return this.mapControl.EffectiveProjection.PixelOffset; }
			set { this.mapControl.Projection.PixelOffset = value; }
		}

		private void SetRotationAndPixelOffset(Single rotation, PointF pixelOffset, Double scale)
		{
			MercatorProjection projection = this.mapControl.Projection.Clone();
			projection.Rotation = rotation;
			if (!Double.IsNaN(scale))
				projection.Scale = scale;
			projection.PixelOffset = pixelOffset;

			this.mapControl.AnimateTo(projection, 500);
		}

		private PointF WorldToLocalCore(EarthPosition position)
		{
			return this.mapControl.EffectiveProjection.WorldToLocalCore(position);
		}

		private PointF WorldToLocal(EarthPosition position)
		{
			return this.mapControl.EffectiveProjection.WorldToLocal(position);
		}

		/// <summary>
		/// While following runs, a zoom triggers a full re-placement; otherwise the suspension
		/// timer restarts (nothing happens when follow is disabled).
		/// </summary>
		public void NotifyZoomChanged()
		{
			if (IsFollowingEnabledAndRunning)
				this.ResetFollow();
			else
				this.SuspendFollowing();
		}

		public void ResumeFollowing()
		{
			ResumeFollowing(Double.NaN);
		}

		/// <summary>
		/// Clears the suspension, stops the pending return and clears followPosition, so the
		/// placement below always runs; scale, if not NaN, is applied in the same animation.
		/// </summary>
		public void ResumeFollowing(Double scale)
		{
			if (this.FollowEnabled)
			{
				this.followingSuspended = false;
				this.followReturnTimer.IsEnabled = false;
				this.followPosition = new PointF(0, 0);

				this.SetCentrePointForFollowPosition(scale);
			}
		}

		public void SuspendFollowing()
		{
			if (this.FollowEnabled)
			{
				this.followingSuspended = true;
				// The timer is switched off before on so that a suspension made while already
				// suspended goes through the same off-to-on change as a first one.
				this.followReturnTimer.IsEnabled = false;
				this.followReturnTimer.IsEnabled = true;
			}
		}

		#endregion Public members

		#region Map mechanics

		private void SetCentrePoint(EarthPosition centrePoint)
		{
			this.mapControl.Projection.CentrePoint = centrePoint;
		}

		private EarthPosition GetCentrePoint()
		{
			return this.mapControl.Projection.CentrePoint;
		}

		private void SetRotation(Single rotation)
		{
			this.mapControl.Projection.Rotation = rotation;
		}

		private Single GetRotation()
		{
            return this.mapControl.EffectiveProjection.Rotation;
		}

		/// <summary>
		/// Clears suspension and both stored values. With follow disabled, the map animates back to
		/// rotation 0 around its current centre; otherwise a full follow placement is made.
		/// </summary>
		private void ResetFollow()
		{
			followingSuspended = false;
			followPosition = new PointF(0, 0);
			followRotation = Single.NaN;

			if (this.SuppressProjectionReset == false)
			{
				if (FollowEnabled == false)
					this.SetRotationAndCentrePoint(0, GetCentrePoint(), Double.NaN);
				else
					this.SetCentrePointForFollowPosition();
			}
		}

		#endregion

		#region Option access

		private Boolean FollowEnabled
		{
			get { return this.options.FollowEnabled; }
			set { this.options.FollowEnabled = value; }
		}

		private MapFollowMode FollowMode
		{
			get { return this.options.MapFollowMode; }
		}

		#endregion Option access

	}
}
