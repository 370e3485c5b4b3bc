/*
 * Keeps the latest navigation readings, each in its own FloatDataSource or in the
 * PositionDataSource, so setting a property feeds the source and lets its monitors decide whether
 * to notify. The Get...Monitor methods cache one monitor per quantity and exact threshold, so
 * callers asking for the same threshold share it. A one-second IndependentTimer samples Altitude
 * into a 50-slot ring buffer and derives VerticalSpeed from that history, which feeds its own
 * source. Navigating and GpsFixState are plain flags that raise their events only on a real
 * change.
 */
using System;
using Garvelix.Mapping;
using System.Collections.Generic;

namespace Garvelix.PelroZo.Navigation
{
	internal class NavigationData
	{
		private bool navigating;
		private PositionDataSource positionSource;
		private Dictionary<double, PositionDataMonitor> positionMonitors;
		private FloatDataSource speedSource;
		private FloatDataSource headingSource;
		private FloatDataSource altitudeSource;
		private FloatDataSource verticalSpeedSource;
		private FloatDataSource verticalAccuracySource;
		private FloatDataSource horizontalAccuracySource;
		private Dictionary<float, FloatDataMonitor> speedMonitors;
		private Dictionary<float, FloatDataMonitor> headingMonitors;
		private Dictionary<float, FloatDataMonitor> altitudeMonitors;
		private Dictionary<float, FloatDataMonitor> verticalSpeedMonitors;
		private Dictionary<float, FloatDataMonitor> verticalAccuracyMonitors;
		private Dictionary<float, FloatDataMonitor> horizontalAccuracyMonitors;
		private IndependentTimer derivativeTimer;
		private GpsFixState gpsFixState;
		public event EventHandler GpsFixStateChanged;
		public event EventHandler NavigatingChanged;
		public NavigationData()
		{
			// The ring buffer must exist before the timer starts, because each tick writes into
			// it.
			this.altitudeReadings = new DataReading[50];
			this.derivativeTimer = new IndependentTimer(TimeSpan.FromMilliseconds(1000.0));
			this.derivativeTimer.Tick += new EventHandler(this.OnDerivativeTimerTick);
			this.derivativeTimer.Start();
			this.positionSource = new PositionDataSource();
			this.positionMonitors = new Dictionary<double, PositionDataMonitor>();
			this.speedSource = new FloatDataSource();
			this.speedMonitors = new Dictionary<float, FloatDataMonitor>();
			this.headingSource = new FloatDataSource();
			this.headingMonitors = new Dictionary<float, FloatDataMonitor>();
			this.altitudeSource = new FloatDataSource();
			this.altitudeMonitors = new Dictionary<float, FloatDataMonitor>();
			this.verticalSpeedSource = new FloatDataSource();
			this.verticalSpeedMonitors = new Dictionary<float, FloatDataMonitor>();
			this.verticalAccuracySource = new FloatDataSource();
			this.verticalAccuracyMonitors = new Dictionary<float, FloatDataMonitor>();
			this.horizontalAccuracySource = new FloatDataSource();
			this.horizontalAccuracyMonitors = new Dictionary<float, FloatDataMonitor>();
		}
		protected virtual void OnNavigatingChanged(EventArgs e)
		{
			if (this.NavigatingChanged != null)
			{
				this.NavigatingChanged(this, e);
			}
		}
		public bool Navigating
		{
			get
			{
				return this.navigating;
			}
			set
			{
				if (value != this.navigating)
				{
					this.navigating = value;
					this.OnNavigatingChanged(EventArgs.Empty);
				}
			}
		}
		public void ResetAltitudeReadings()
		{
			// Fresh slots hold a zero reading, which the history lookups skip, so this discards
			// all altitude history while altitudeIndex keeps its place.
			this.altitudeReadings = new DataReading[50];
		}
		public bool AllValid
		{
			get
			{
				// Vertical speed and both accuracy values are not part of this test.
				return this.Position != EarthPosition.Unknown && !float.IsNaN(this.Speed) && !float.IsNaN(this.Heading) && !float.IsNaN(this.Altitude);
			}
		}
		public PositionDataSource PositionSource
		{
			get
			{
				return this.positionSource;
			}
		}
		public PositionDataMonitor GetPositionMonitor(double threshold)
		{
			PositionDataMonitor positionDataMonitor;
			// Monitors are keyed by the exact threshold value, so 2 and 2.0001 get separate
			// monitors. A new monitor attaches to the source and stays cached in this dictionary,
			// which nothing here clears.
			if (!this.positionMonitors.TryGetValue(threshold, out positionDataMonitor))
			{
				positionDataMonitor = new PositionDataMonitor(this.positionSource, threshold);
				this.positionMonitors[threshold] = positionDataMonitor;
			}
			return positionDataMonitor;
		}
		public FloatDataMonitor GetVerticalAccuracyMonitor(float threshold)
		{
			FloatDataMonitor floatDataMonitor;
			if (!this.verticalAccuracyMonitors.TryGetValue(threshold, out floatDataMonitor))
			{
				floatDataMonitor = new FloatDataMonitor(this.verticalAccuracySource, threshold);
				this.verticalAccuracyMonitors[threshold] = floatDataMonitor;
			}
			return floatDataMonitor;
		}
		public FloatDataMonitor GetHorizontalAccuracyMonitor(float threshold)
		{
			FloatDataMonitor floatDataMonitor;
			if (!this.horizontalAccuracyMonitors.TryGetValue(threshold, out floatDataMonitor))
			{
				floatDataMonitor = new FloatDataMonitor(this.horizontalAccuracySource, threshold);
				this.horizontalAccuracyMonitors[threshold] = floatDataMonitor;
			}
			return floatDataMonitor;
		}
		public FloatDataMonitor GetSpeedMonitor(float threshold)
		{
			FloatDataMonitor floatDataMonitor;
			if (!this.speedMonitors.TryGetValue(threshold, out floatDataMonitor))
			{
				floatDataMonitor = new FloatDataMonitor(this.speedSource, threshold);
				this.speedMonitors[threshold] = floatDataMonitor;
			}
			return floatDataMonitor;
		}
		public FloatDataMonitor GetHeadingMonitor(float threshold)
		{
			FloatDataMonitor floatDataMonitor;
			if (!this.headingMonitors.TryGetValue(threshold, out floatDataMonitor))
			{
				floatDataMonitor = new FloatDataMonitor(this.headingSource, threshold);
				this.headingMonitors[threshold] = floatDataMonitor;
			}
			return floatDataMonitor;
		}
		public FloatDataMonitor GetAltitudeMonitor(float threshold)
		{
			FloatDataMonitor floatDataMonitor;
			if (!this.altitudeMonitors.TryGetValue(threshold, out floatDataMonitor))
			{
				floatDataMonitor = new FloatDataMonitor(this.altitudeSource, threshold);
				this.altitudeMonitors[threshold] = floatDataMonitor;
			}
			return floatDataMonitor;
		}
		public FloatDataMonitor GetVerticalSpeedMonitor(float threshold)
		{
			FloatDataMonitor floatDataMonitor;
			if (!this.verticalSpeedMonitors.TryGetValue(threshold, out floatDataMonitor))
			{
				floatDataMonitor = new FloatDataMonitor(this.verticalSpeedSource, threshold);
				this.verticalSpeedMonitors[threshold] = floatDataMonitor;
			}
			return floatDataMonitor;
		}
		private DataReading[] altitudeReadings;
		private int altitudeIndex;

		private void OnDerivativeTimerTick(object sender, EventArgs e)
		{
			this.TakeAltitudeReading();
			this.ProcessVerticalSpeed();
		}
		private void TakeAltitudeReading()
		{
			// Advancing before writing leaves altitudeIndex on the newest reading, which
			// GetAverageAltitudeBetween relies on. With 50 slots and one tick per second, the
			// buffer spans about 50 seconds.
			this.altitudeIndex++;
			if (this.altitudeIndex == this.altitudeReadings.Length)
			{
				this.altitudeIndex = 0;
			}
			// NaN altitudes are stored too, and both lookups skip them; Time is
			// Environment.TickCount in milliseconds.
			this.altitudeReadings[this.altitudeIndex] = new DataReading(this.Altitude, Environment.TickCount);
		}
		/// <summary>
		/// Returns the stored reading whose age in whole seconds is nearest to secondsAgo, or NaN
		/// if even the best one is 2 or more seconds off; ties keep the earlier slot. For example,
		/// asked for 15 with readings aged 14 and 17, it returns the 14-second one.
		/// </summary>
		private float GetHistoricalAltitude(int secondsAgo)
		{
			double bestAgeDifference = double.MaxValue;
			DataReading dataReading = this.altitudeReadings[0];
			DataReading[] array = this.altitudeReadings;
			for (int i = 0; i < array.Length; i++)
			{
				DataReading candidate = array[i];
				// Zero is the empty-slot marker, so a true altitude of exactly 0 is skipped as
				// well.
				if (!float.IsNaN(candidate.Reading) && candidate.Reading != 0f)
				{
					// Integer division truncates, so 2999 ms counts as 2 seconds.
					double age = (double)((Environment.TickCount - candidate.Time) / 1000);
					if (Math.Abs(age - (double)secondsAgo) < bestAgeDifference)
					{
						bestAgeDifference = Math.Abs(age - (double)secondsAgo);
						dataReading = candidate;
					}
				}
			}
			if (bestAgeDifference < 2.0)
			{
				return dataReading.Reading;
			}
			return float.NaN;
		}
		/// <summary>
		/// Averages the readings whose whole-second age lies in the inclusive range, or returns NaN
		/// when none does.
		/// </summary>
		private float GetAverageAltitudeBetween(int minimumSecondsAgo, int maximumSecondsAgo)
		{
			float total = 0f;
			int count = 0;
			// Walks backwards from the slot before the newest and stops on reaching altitudeIndex
			// again, so only 49 slots are visited and the newest reading is never part of the
			// average.
			for (int i = (this.altitudeIndex == 0) ? (this.altitudeReadings.Length - 1) : (this.altitudeIndex - 1); i != this.altitudeIndex; i = ((i == 0) ? (this.altitudeReadings.Length - 1) : (i - 1)))
			{
				if (!float.IsNaN(this.altitudeReadings[i].Reading) && this.altitudeReadings[i].Reading != 0f)
				{
					double age = (double)((Environment.TickCount - this.altitudeReadings[i].Time) / 1000);
					if (age >= (double)minimumSecondsAgo && age <= (double)maximumSecondsAgo)
					{
						total += this.altitudeReadings[i].Reading;
						count++;
					}
				}
			}
			if (count == 0)
			{
				return float.NaN;
			}
			return total / (float)count;
		}

		/// <summary>
		/// One buffered sample: the altitude and the TickCount when it was taken; the default (0,
		/// 0) marks an empty slot.
		/// </summary>
		private struct DataReading
		{
			public float Reading;
			public int Time;
			public DataReading(float reading, int time)
			{
				this.Reading = reading;
				this.Time = time;
			}
			public override string ToString()
			{
				return "Time: " + this.Time + ", Reading: " + this.Reading.ToString("f1");
			}
		}
		/// <summary>
		/// Reports level flight (0) if the current altitude is within a tolerance of an older
		/// reading, trying 30 against about 15 s ago, 20 against 10 s, 10 against 5 s and 5 against
		/// 2 s (5/2 truncates). Otherwise it compares the 20 to 30 s average with the 0 to 10 s
		/// average.
		/// </summary>
		private void ProcessVerticalSpeed()
		{
			if (float.IsNaN(this.Altitude))
			{
				this.VerticalSpeed = float.NaN;
				return;
			}
			int[] array = new int[]
			{
				30,
				20,
				10,
				5
			};
			for (int i = 0; i < array.Length; i++)
			{
				int tolerance = array[i];
				float historicalAltitude = this.GetHistoricalAltitude(tolerance / 2);
				// For example, an altitude of 1000 now and 1025 fifteen seconds ago is within 30,
				// so vertical speed is 0.
				if (!float.IsNaN(historicalAltitude) && Math.Abs(historicalAltitude - this.Altitude) <= (float)tolerance)
				{
					this.VerticalSpeed = 0f;
					return;
				}
			}
			float olderAverage = this.GetAverageAltitudeBetween(20, 30);
			float recentAverage = this.GetAverageAltitudeBetween(0, 10);
			if (!float.IsNaN(olderAverage) && !float.IsNaN(recentAverage))
			{
				// The window centres, 25 s and 5 s ago, are 20 s apart, so multiplying by 3 gives
				// the change per minute; averages of 1000 then 1100 give 300.
				this.VerticalSpeed = (recentAverage - olderAverage) * 3f;
				return;
			}
			// Missing history yields 0, not NaN; only a NaN current altitude yields NaN.
			this.VerticalSpeed = 0f;
		}
		protected virtual void OnGpsFixStateChanged(EventArgs e)
		{
			if (this.GpsFixStateChanged != null)
			{
				this.GpsFixStateChanged(this, e);
			}
		}
		public GpsFixState GpsFixState
		{
			get
			{
				return this.gpsFixState;
			}
			set
			{
				if (value != this.gpsFixState)
				{
					this.gpsFixState = value;
					this.OnGpsFixStateChanged(EventArgs.Empty);
				}
			}
		}
		public EarthPosition Position
		{
			get
			{
				return this.positionSource.Position;
			}
			set
			{
				// Values that are neither Unknown nor valid are dropped, leaving the previous
				// position in place.
				if (value == EarthPosition.Unknown || EarthPosition.IsValid(value))
				{
					this.positionSource.FeedData(value);
				}
			}
		}
		public float VerticalAccuracyFeet
		{
			get
			{
				return this.verticalAccuracySource.Value;
			}
			set
			{
				this.verticalAccuracySource.FeedData(value);
			}
		}
		public float HorizontalAccuracyMetres
		{
			get
			{
				return this.horizontalAccuracySource.Value;
			}
			set
			{
				this.horizontalAccuracySource.FeedData(value);
			}
		}
		public float Heading
		{
			get
			{
				return this.headingSource.Value;
			}
			set
			{
				this.headingSource.FeedData(value);
			}
		}
		public float Altitude
		{
			get
			{
				return this.altitudeSource.Value;
			}
			set
			{
				this.altitudeSource.FeedData(value);
			}
		}
		public float Speed
		{
			get
			{
				return this.speedSource.Value;
			}
			set
			{
				// Negative speeds clamp to 0, while Math.Max passes NaN through, so an unknown
				// speed stays NaN.
				this.speedSource.FeedData(Math.Max(value, 0f));
			}
		}
		public float VerticalSpeed
		{
			get
			{
				return this.verticalSpeedSource.Value;
			}
			set
			{
				this.verticalSpeedSource.FeedData(value);
			}
		}
	}
}
