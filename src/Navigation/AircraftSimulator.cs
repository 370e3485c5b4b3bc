/*
 * Simulates an aircraft by moving its position, altitude and heading forward in time. Start sets
 * up a 500 ms timer whose ticks call Advance, which moves the position along a great circle at a
 * ground speed that can be corrected for wind, keeps the altitude from ending up below terrain,
 * and applies vertical speed and turn rate. Property setters and Advance raise PositionChanged
 * unless SuspendUpdates is set, and clearing that flag raises one catch-up notification.
 */
using System;
using Garvelix.PelroZo.Briefing;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Navigation
{
	internal class AircraftSimulator
	{
		bool adjustForWind = true;
		TerrainElevationProvider terrainElevation;
		AtmosphericModelManager atmosphere;		        
		EarthPosition position;
        float altitude = 1700;
        float verticalSpeedFpm;
        float speed = 115f;
        float heading;

        float turnRateDpm;

		IndependentTimer timer;
        
		bool suspendUpdates;

		object tag;

		public AircraftSymbolType SymbolType;
		
        public event EventHandler PositionChanged;
        
        public AircraftSimulator(TerrainElevationProvider terrainElevation, AtmosphericModelManager atmosphere, EarthPosition startPosition, float altitude, float speed, float heading)
		{		
			this.terrainElevation = terrainElevation;		
			this.atmosphere = atmosphere;			
			this.position = startPosition;
            this.altitude = altitude;
            this.speed = speed;
            this.heading = heading;
		}

		public void Start()
		{
			// Each tick advances the simulation by the timer interval, 500 ms per tick.
			timer = new IndependentTimer(TimeSpan.FromMilliseconds(500));
			timer.Tick += new EventHandler(OnTimerElapsed);
			timer.Start();
		}

		public void Stop()
		{
			if (timer != null) {
				// Unhooks and drops the timer, so a later Start builds a new one; until then the
				// aircraft moves only when Advance is called directly.
				timer.Tick -= new EventHandler(OnTimerElapsed);
				timer.Stop();
				timer = null;
			}
		}

        protected virtual void OnPositionChanged(EventArgs e) {
			if (PositionChanged != null) PositionChanged(this, e);
		}
		
        public object Tag
        {
            get { return tag; }
            set
            {

                tag = value;
            }
        }

		public float TurnRateDpm {
			get {
				return turnRateDpm;
			}
			set {				
				turnRateDpm = value;
			}
		}

		public float VerticalSpeedFpm {
			get {
				return verticalSpeedFpm;
			}
			set {				
				verticalSpeedFpm = value;
			}
		}
		

		public EarthPosition Position {
			get {
				return position;
			}
			set {				
				// Setters notify only on a real change and only while updates are not suspended.
				if (value != position) {
					this.position = value;
					if (!SuspendUpdates) UpdatePosition();
				}
			}
		}

		public float Altitude {
			get {
				return altitude;
			}
			set {
				if (value != altitude) {
					this.altitude = value;
					if (!SuspendUpdates) UpdatePosition();
				}
			}
		}

		public float Heading {
			get {
				return heading;
			}
			set {
				if (value != heading) {
					this.heading = value;
					if (!SuspendUpdates) UpdatePosition();
				}
			}
		}

		public float Speed {
			get {
				return speed;
			}
			set {
				// Negative speeds are clamped, so -20 is stored as 0.
				value = Math.Max(value, 0f);
				if (value != speed) {
					this.speed = value;
					if (!SuspendUpdates) UpdatePosition();
				}
			}
		}
		
		public bool AdjustForWind {
			get {
				return adjustForWind;
			}
			set {
				if (value != adjustForWind) {
					this.adjustForWind = value;
					if (!suspendUpdates) UpdatePosition();
				}
			}
		}

		public bool SuspendUpdates {
			get {
				return suspendUpdates;
			}
			set {
				if (value != suspendUpdates) {
					suspendUpdates = value;
					// Leaving suspension raises one PositionChanged covering changes made
					// meanwhile; entering it raises nothing.
					if (!suspendUpdates) UpdatePosition();
				}
			}
		}
				
		void UpdatePosition()
		{
			OnPositionChanged(EventArgs.Empty);
		}
		
		public Velocity GetGroundSpeedAndTrack(double heading, double speed)
		{
			Velocity velocity = new Velocity(heading, speed);
            
			// Wind applies only with AdjustForWind set, an atmosphere model, a speed of at least
			// 30 and a valid wind at the current position and altitude. In that case the result
			// comes from the simulator's Heading and Speed; otherwise the arguments pass through
			// unchanged.
			if (AdjustForWind && atmosphere != null && Speed >= 30f) {
				Velocity wind = atmosphere.GetWind(DateTime.UtcNow, position, new VerticalPosition((int) Altitude));
				if (wind != Velocity.Invalid) {
					velocity = Velocity.FindTrackAndGroundspeed(wind, Heading, Speed);
				}
			}

			return velocity;			
		}		
		
		public void Advance(int milliseconds)
		{
			if (position != EarthPosition.Unknown) {
		
                Velocity gndVelocity = GetGroundSpeedAndTrack(Heading, Speed);
                
                // Distance is ground speed times elapsed hours: 500 ms at 120 moves 120 × 500 /
                // 3,600,000 ≈ 0.0167.
                position = GreatCircle.CalculatePosition(position, gndVelocity.Direction, gndVelocity.Speed * (milliseconds / 1000d / 3600d));
			}

			if (terrainElevation != null) {
				float elevation = terrainElevation.GetPreciseElevationFeet(position);
				// A NaN elevation is ignored. When terrain is above the aircraft and it is
				// descending, the vertical speed is flipped to an equal climb; otherwise the
				// altitude is raised to the terrain. Example: altitude 900, terrain 1000, -500
				// becomes +500 and the altitude stays 900 before the climb below adds 4.17.
				if (!float.IsNaN(elevation) && elevation > Altitude) {                    
                    if (verticalSpeedFpm < 0) {
                        verticalSpeedFpm = -verticalSpeedFpm;
                    }
                    else
                    {
					    altitude = Math.Max(altitude, elevation);
                    }
				}
			}

			if (!float.IsNaN(Altitude)) {
				// Vertical speed is per minute: 500 ms at 600 adds 5.
				altitude += verticalSpeedFpm * (milliseconds / 1000f / 60f);
			}
			
			if (TurnRateDpm != 0) {
				// The turn rate is per minute and the result is wrapped by
				// BearingUtilities.Normalize; 180 per minute over 500 ms adds 1.5.
				heading = (float) BearingUtilities.Normalize(heading + TurnRateDpm * (milliseconds / 1000f / 60f));
			}

			if (!SuspendUpdates) UpdatePosition();			
		}		
		
		void OnTimerElapsed(object sender, EventArgs e)
		{
			Advance((int) timer.Interval.TotalMilliseconds);
		}
	}
}
