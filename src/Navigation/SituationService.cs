/*
 * Sets the flight situation to None, Stopped or Flying from the GPS device state and
 * NavigationData. AnalyseData reruns when the device state changes, when speed moves by at least
 * 2, altitude by 20 or position by 2, and on each timer tick. The timer runs only while a
 * data-invalid or landing timestamp is pending, so timeouts are checked even when no value moves.
 * Leaving Flying stops the timer and clears both timestamps.
 */
using System;
using Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Navigation
{
	internal class SituationService
	{
		private GpsServices gpsServices;
		private NavigationData navigationData;
		private Garvelix.Aviation.DataManager dataManager;
		private bool isFlying;
		private bool reachedAltitude;
		private FlightSituation situation;
		private DateTime dippedBelowTime;
		private DateTime dataInvalidTime;
		private IndependentTimer updateTimer;
		public event EventHandler IsFlyingChanged;
		public event EventHandler SituationChanged;
		public SituationService(GpsServices gpsServices, NavigationData navigationData, Garvelix.Aviation.DataManager dataManager)
		{
			this.gpsServices = gpsServices;
			this.navigationData = navigationData;
			this.dataManager = dataManager;
			this.updateTimer = new IndependentTimer(TimeSpan.FromMilliseconds(1000.0));
			this.updateTimer.Tick += new EventHandler(this.OnDependentItemChanged);
			gpsServices.DeviceStateChanged += new EventHandler(this.OnDependentItemChanged);
			navigationData.GetSpeedMonitor(2f).ValueChanged += new EventHandler(this.OnDependentItemChanged);
			navigationData.GetAltitudeMonitor(20f).ValueChanged += new EventHandler(this.OnDependentItemChanged);
			navigationData.GetPositionMonitor(2d).ValueChanged += new EventHandler(this.OnDependentItemChanged);
			// Sets the starting situation from whatever data is already present.
			this.AnalyseData();
		}
		protected virtual void OnSituationChanged(EventArgs e)
		{
			if (this.SituationChanged != null)
			{
				this.SituationChanged(this, e);
			}
		}
		public FlightSituation Situation
		{
			get
			{
				return this.situation;
			}
			private set
			{
				if (value != this.situation)
				{
					this.situation = value;
					// reachedAltitude is cleared before handlers run, and IsFlying changes after
					// SituationChanged, so IsFlyingChanged follows it.
					this.reachedAltitude = false;
					this.OnSituationChanged(EventArgs.Empty);
					this.IsFlying = (this.situation == FlightSituation.Flying);
				}
			}
		}
		public bool ReachedAltitude
		{
			get
			{
				return this.reachedAltitude;
			}
		}
		/// <summary>
		/// Only while stopped; returns the nearest aerodrome within 1.5 and a runway end whose
		/// threshold is closer than maximumThresholdDistance (300 m), or null.
		/// </summary>
		public Aerodrome GetAirfield(out RunwayEnd nearestRunway)
		{
			double maximumThresholdDistance = 0.16198704103671707;
			nearestRunway = null;
			if (this.Situation != FlightSituation.Stopped || this.navigationData.Position == EarthPosition.Unknown)
			{
				return null;
			}
			Aerodrome aerodrome = this.dataManager.WaypointManager.AerodromeManager.FindNearest(this.navigationData.Position, 1.5);
			if (aerodrome != null)
			{
				double nearestDistance = double.MaxValue;
				// Keeps the closest runway end whose threshold position is known and within the
				// limit; the aerodrome is returned even when none qualifies and nearestRunway
				// stays null.
				foreach (RunwayEnd current in aerodrome.RunwayEnds)
				{
					if (current.ThresholdPosition != EarthPosition.Unknown)
					{
						double distance = GreatCircle.CalculateDistance(this.navigationData.Position, current.ThresholdPosition);
						if (distance < maximumThresholdDistance && distance < nearestDistance)
						{
							nearestRunway = current;
							nearestDistance = distance;
						}
					}
				}
			}
			return aerodrome;
		}
		private void OnDependentItemChanged(object sender, EventArgs e)
		{
			this.AnalyseData();
		}
		private void AnalyseData()
		{
			if (this.gpsServices.IsDeviceOpen)
			{
				// Speed, altitude and position must all be known; heading is not needed here.
				if (!float.IsNaN(this.navigationData.Speed) && !float.IsNaN(this.navigationData.Altitude) && this.navigationData.Position != EarthPosition.Unknown)
				{
					this.DataInvalidTime = DateTime.MinValue;
					this.AnalyseValidData();
					return;
				}
				// The first invalid sample only stamps the time, which also enables the timer. The
				// situation is kept until invalid data has lasted over 45 seconds; for example,
				// data lost at 0 s switches to None on the first check after 45 s.
				if (this.DataInvalidTime == DateTime.MinValue)
				{
					this.DataInvalidTime = DateTime.UtcNow;
					return;
				}
				if (DateTime.UtcNow > this.DataInvalidTime.AddSeconds(45.0))
				{
					this.Situation = FlightSituation.None;
					return;
				}
			}
			else
			{
				// A closed device gives None at once, with no grace period.
				this.Situation = FlightSituation.None;
			}
		}
		private void AnalyseValidData()
		{
			// From None, a speed under 30 gives Stopped. Once a state is set, speeds from 10 up to
			// 30 leave it unchanged, since Flying starts at 30 and ends only below 10.
			if (this.Situation != FlightSituation.Flying && this.navigationData.Speed >= 30f)
			{
				this.Situation = FlightSituation.Flying;
			}
			else
			{
				if (this.Situation == FlightSituation.None)
				{
					this.Situation = FlightSituation.Stopped;
				}
			}
			if (this.Situation == FlightSituation.Flying)
			{
				if (this.navigationData.Speed < 10f)
				{
					// Landing needs speed under 10 for more than 5 s once reachedAltitude is set,
					// otherwise 20 s. It also needs an altitude at most 300 above the terrain
					// maximum, or an unknown terrain value. For example, with terrain at 800, 1050
					// gives Stopped, while 1200 stays Flying and the timer keeps checking.
					int landingDelaySeconds = this.reachedAltitude ? 5 : 20;
					if (this.DippedBelowTime == DateTime.MinValue)
					{
						this.DippedBelowTime = DateTime.UtcNow;
					}
					else
					{
						if (DateTime.UtcNow > this.DippedBelowTime.AddSeconds(landingDelaySeconds))
						{
							float maximumElevationFeet = dataManager.TerrainElevation.GetMaximumElevationFeet(this.navigationData.Position);
							if (float.IsNaN(maximumElevationFeet) || this.navigationData.Altitude <= maximumElevationFeet + 300f)
							{
								this.Situation = FlightSituation.Stopped;
							}
						}
					}
				}
				else
				{
					// Regaining a speed of 10 or more restarts the landing delay from scratch.
					if (this.DippedBelowTime != DateTime.MinValue)
					{
						this.DippedBelowTime = DateTime.MinValue;
					}
				}
			}
			if (this.Situation == FlightSituation.Flying && !this.reachedAltitude)
			{
				float maximumElevationFeet = dataManager.TerrainElevation.GetMaximumElevationFeet(this.navigationData.Position);
				// For example, terrain at 800 and altitude 1301 sets reachedAltitude; an unknown
				// terrain value never does.
				if (!float.IsNaN(maximumElevationFeet) && this.navigationData.Altitude > maximumElevationFeet + 500f)
				{
					this.reachedAltitude = true;
				}
			}
		}
		private DateTime DataInvalidTime
		{
			get
			{
				return this.dataInvalidTime;
			}
			set
			{
				if (value != this.dataInvalidTime)
				{
					this.dataInvalidTime = value;
					// The timer runs while either timestamp is pending, and both setters apply the
					// same rule.
					this.updateTimer.IsEnabled = (this.dataInvalidTime != DateTime.MinValue || this.dippedBelowTime != DateTime.MinValue);
				}
			}
		}
		private DateTime DippedBelowTime
		{
			get
			{
				return this.dippedBelowTime;
			}
			set
			{
				if (value != this.dippedBelowTime)
				{
					this.dippedBelowTime = value;
					this.updateTimer.IsEnabled = (this.dataInvalidTime != DateTime.MinValue || this.dippedBelowTime != DateTime.MinValue);
				}
			}
		}
		public bool IsFlying
		{
			get
			{
				return this.isFlying;
			}
			private set
			{
				if (value != this.isFlying)
				{
					this.isFlying = value;
					if (!this.isFlying)
					{
						// The fields are written directly, bypassing the properties, so the timer
						// is switched off here explicitly.
						this.updateTimer.IsEnabled = false;
						this.dippedBelowTime = DateTime.MinValue;
						this.dataInvalidTime = DateTime.MinValue;
					}
					this.OnIsFlyingChanged(EventArgs.Empty);
				}
			}
		}
		protected virtual void OnIsFlyingChanged(EventArgs e)
		{
			if (this.IsFlyingChanged != null)
			{
				this.IsFlyingChanged(this, e);
			}
		}
	}
}
