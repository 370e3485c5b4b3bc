/*
 * Runs one GPS provider session: opening and closing it, an optional timed trial, geoid altitude
 * correction, a binary black-box recording, and turning each fix into NavigationData values.
 * Provider callbacks store the latest fix under a lock and queue at most one
 * ProcessIncomingGpsData call onto the UI thread. That call publishes the fix through DataChanged
 * and PropagateDataToNavigation. Every open or close goes through the IsDeviceOpen setter, which
 * resets the last position, starts or stops the one-second timer, opens or finishes the black box
 * and raises DeviceStateChanged.
 */
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Provides GPS connectivity and tracking services.
	/// </summary>
	internal class GpsServices
	{
		#region Constants

		/// <summary>
		/// Multiplier from a dilution-of-precision value to an accuracy figure in metres. An HDOP
		/// of 2 gives 41 metres.
		/// </summary>
		public const float DopToMetres = 20.5f;
		public const int TRIALMINUTES = 30;

		#endregion Constants

		#region Fields

		NavigationData navigationData;
		IGpsProvider nativegps;
		bool isDeviceOpen;
		/// <summary>
		/// Lock shared by provider callbacks and the UI-thread handler; it guards incomingGpsData
		/// and syncPending.
		/// </summary>
		readonly object sync;
		/// <summary>
		/// True while a ProcessIncomingGpsData call is queued on the UI thread and has not yet run.
		/// </summary>
		volatile bool syncPending;
		bool needsCalibration;
		NativeGpsPosition lastPosition;
		NativeGpsPosition incomingGpsData;
		GeoidLookupTable geoid;
		IDataManagerHost dataManagerHost;
		IndependentTimer oneSecondTimer;
		BinaryWriter blackboxWriter;
		IndependentTimer trialTimer;
		/// <summary>
		/// UTC time at which the last trial ran out. OpenTrial refuses a new trial within 10
		/// minutes of it.
		/// </summary>
		DateTime sessionTerminationTime;
		int trialMinutes;

		#endregion

		#region Events

		public event EventHandler DeviceStateChanged;
		public event EventHandler<PositionChangedEventArgs> DataChanged;

		#endregion

		#region Constructor

		public GpsServices(NavigationData navigationData, IDataManagerHost dataManagerHost)
		{
			this.navigationData = navigationData;
			this.dataManagerHost = dataManagerHost;
			this.sync = new object();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets/sets the Geoid to use for correcting GPS altitude.
		/// </summary>
		public GeoidLookupTable Geoid
		{
			get
			{
				return this.geoid;
			}
			set
			{
				this.geoid = value;
			}
		}

		/// <summary>
		/// Gets/sets the <see cref="IGpsProvider"/> to use for this session.
		/// </summary>
		public IGpsProvider GpsProvider
		{
			get
			{
				return this.nativegps;
			}
			private set
			{
				// Handlers move from the old provider to the new one, so each provider has one
				// subscription. The geoid handler is attached only to providers implementing
				// IGpsProviderRequiringGeoidCorrection.
				if (value != this.nativegps)
				{
					if (this.nativegps != null)
					{
						this.nativegps.PositionChanged -= OnNativeGpsPositionChanged;
						this.nativegps.ConnectionLost -= OnNativeGpsConnectionLost;

						IGpsProviderRequiringGeoidCorrection requiringGeoidCorrection = this.nativegps as IGpsProviderRequiringGeoidCorrection;
						if (requiringGeoidCorrection != null)
						{
							requiringGeoidCorrection.CorrectGpsAltitude -= OnCorrectGpsAltitude;
						}
					}

					this.nativegps = value;

					if (this.nativegps != null)
					{
						this.nativegps.PositionChanged += OnNativeGpsPositionChanged;
						this.nativegps.ConnectionLost += OnNativeGpsConnectionLost;

						IGpsProviderRequiringGeoidCorrection requiringGeoidCorrection = this.nativegps as IGpsProviderRequiringGeoidCorrection;
						if (requiringGeoidCorrection != null)
						{
							requiringGeoidCorrection.CorrectGpsAltitude += OnCorrectGpsAltitude;
						}
					}
				}
			}
		}

		void OnCorrectGpsAltitude(object sender, CorrectAltitudeEventArgs e)
		{
			if (this.Geoid != null)
			{
				// The altitude goes to the geoid table in feet (metres times 3.28084), is
				// corrected, and is converted back to metres. Without a geoid the reported
				// altitude is left as it is.
				float altitudeFeet = e.AltitudeMetres * 3.28084f;
				altitudeFeet = this.Geoid.CorrectEllipsoidAltitude(e.Longitude, e.Latitude, altitudeFeet);
				e.AltitudeMetres = altitudeFeet / 3.28084f;
			}
		}

		/// <summary>
		/// Gets the last position received from the Gps device.
		/// </summary>
		public NativeGpsPosition LastPosition
		{
			get
			{
				return this.lastPosition;
			}
		}

		public bool IsTrialVersion
		{
			get
			{
				// True only while a trial timer exists and is running; CloseDevice disposes it and
				// sets it to null.
				return this.trialTimer != null && this.trialTimer.IsEnabled;
			}
		}

		#endregion Properties

		#region Public Methods

		/// <summary>
		/// Closes the GPS device, if it's currently open.
		/// </summary>
		public void CloseDevice()
		{
			if (this.IsDeviceOpen)
			{
				if (this.GpsProvider.IsOpen)
				{
					this.GpsProvider.Close();
				}

				if (this.trialTimer != null)
				{
					this.trialTimer.Dispose();
					this.trialTimer = null;
				}
				// Clearing the provider first detaches its event handlers before the closed state
				// is broadcast.
				this.GpsProvider = null;
				this.IsDeviceOpen = false;
			}
		}

		public bool OpenTrial(IGpsProvider gpsProvider)
		{
			if (this.IsDeviceOpen)
			{
				return false;
			}
			// With no earlier trial, sessionTerminationTime is DateTime.MinValue and this check
			// passes. A trial that ran out at 12:00 blocks new trials until 12:10.
			if (DateTime.UtcNow < this.sessionTerminationTime.AddMinutes(10))
			{
				return false;
			}
			this.trialMinutes = 0;
			// The timer ticks once a minute and OnTrialTimerTick counts the ticks, so the device
			// closes after TRIALMINUTES ticks, which is 30 minutes.
			this.trialTimer = new IndependentTimer(TimeSpan.FromMilliseconds(60000));
			this.trialTimer.Tick += OnTrialTimerTick;
			this.trialTimer.Start();
			this.Open(gpsProvider);
			if (!this.IsDeviceOpen)
			{
				this.trialTimer.Dispose();
				this.trialTimer = null;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Opens the GPS device.
		/// </summary>
		/// <param name="gpsProvider">The provider to read GPS data from.</param>
		public void Open(IGpsProvider gpsProvider)
		{
			if (!this.IsDeviceOpen)
			{
				// The provider is assigned before IsDeviceOpen changes. The setter checks the
				// current provider to decide whether to start a black box, and the subscriptions
				// are in place before the open state is announced.
				this.GpsProvider = gpsProvider;
				this.IsDeviceOpen = true;
			}
		}

		void OnTrialTimerTick(object sender, EventArgs e)
		{
			this.trialMinutes++;
			if (this.trialMinutes >= GpsServices.TRIALMINUTES)
			{
				this.sessionTerminationTime = DateTime.UtcNow;
				this.CloseDevice();
			}
		}

		#endregion Public Methods

		#region Private Methods

		protected virtual void OnDeviceStateChanged(EventArgs e)
		{
			EventHandler handler = this.DeviceStateChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Gets whether GpsServices thinks the GPS device needs correcting.
		/// </summary>
		public bool NeedsCorrection
		{
			get
			{
				return this.needsCalibration;
			}
		}

		public bool IsDeviceOpen
		{
			get
			{
				return this.isDeviceOpen;
			}
			private set
			{
				if (value != this.isDeviceOpen)
				{
					// Each change, in either direction, clears the last position and the
					// calibration flag and pushes that empty position out, so listeners and
					// NavigationData show no fix.
					this.isDeviceOpen = value;

					this.lastPosition = new NativeGpsPosition();
					this.needsCalibration = false;

					OnDataChanged(new PositionChangedEventArgs(this.lastPosition));
					this.PropagateDataToNavigation();

					this.navigationData.Navigating = value;

					if (this.isDeviceOpen)
					{
						if (oneSecondTimer == null)
						{
							oneSecondTimer = new IndependentTimer(TimeSpan.FromSeconds(1));
							oneSecondTimer.Tick += OnIntegrityTimerTick;
						}
						oneSecondTimer.Start();
					}
					else
					{
						// A close always follows an open, and the first open created the timer, so
						// it is set here.
						oneSecondTimer.Stop();
					}

					if (this.IsDeviceOpen && !(this.nativegps is GpsSimulator))
					{
						this.StartBlackBox();
					}
					else if (!this.IsDeviceOpen && this.blackboxWriter != null)
					{
						try
						{
							// A zero byte follows the last record before the file is closed; write
							// errors are ignored.
							this.blackboxWriter.Write((byte)0);
							this.blackboxWriter.Close();
						}
						catch
						{
						}
						this.blackboxWriter = null;
					}

					OnDeviceStateChanged(EventArgs.Empty);
				}
			}
		}

		void StartBlackBox()
		{
			// Cull oldest blackboxes so that at most 5 remain including the new one
			List<string> logs = new List<string>(Directory.GetFiles(StorageServices.Instance.LogsPath, "*.blackbox"));
			// With 7 files present, they are sorted oldest first and the first 3 are deleted,
			// leaving 4 plus the one created below. Failed deletions are ignored.
			if (logs.Count >= 5)
			{
				logs.Sort((s1, s2) => { return File.GetLastWriteTime(s1).CompareTo(File.GetLastWriteTime(s2)); });
				for (int i = 0; i < logs.Count + 1 - 5; i++)
				{
					try
					{
						File.Delete(logs[i]);
					}
					catch
					{
					}
				}
			}

			string filename = DateTime.UtcNow.ToString("yyyyMMddHHmmss") + ".gps.blackbox";
			string path = Path.Combine(StorageServices.Instance.LogsPath, filename);
			Stream stream = null;
			try
			{
				stream = new FileStream(path, FileMode.Create, FileAccess.Write);
			}
			catch
			{
				// If the file cannot be created, no black box is kept for this session and
				// LogBlackBoxData writes nothing.
				return;
			}

			this.blackboxWriter = new BinaryWriter(stream, Encoding.UTF8);
			// Header: the int 1, then the start time as a UTC file time, then an empty record.
			this.blackboxWriter.Write((int)1);
			this.blackboxWriter.Write(DateTime.UtcNow.ToFileTimeUtc());
			LogBlackBoxData(new NativeGpsPosition());
		}

		void OnIntegrityTimerTick(object sender, EventArgs e)
		{
			if (this.GpsProvider != null)
			{
				this.GpsProvider.OneSecondTimer();
			}
		}

		void OnNativeGpsPositionChanged(object sender, PositionChangedEventArgs e)
		{
			// Every fix is written to the black box, but only the newest one reaches the UI. If a
			// call is already queued, a new fix just replaces incomingGpsData and that call picks
			// it up.
			lock (this.sync)
			{
				this.incomingGpsData = e.Position;
				this.LogBlackBoxData(this.incomingGpsData);
				if (!this.syncPending)
				{
					this.syncPending = true;

					bool success = this.dataManagerHost.RunOnUIThread(new PelroZoAction(() => ProcessIncomingGpsData()));
					if (!success)
					{
						// If queuing fails, the flag is cleared so the next fix tries again.
						this.syncPending = false;
					}
				}
			}
		}

		void LogBlackBoxData(NativeGpsPosition data)
		{
			// A record is the receive time, then each field's validity flag followed by its value,
			// in this fixed order. Times go through SerializeDateTime, and latitude and longitude
			// are narrowed to float. Write errors are ignored.
			if (this.blackboxWriter != null)
			{
				try
				{
					this.blackboxWriter.Write(SerializeDateTime(DateTime.UtcNow));
					this.blackboxWriter.Write(data.DateTimeValid);
					this.blackboxWriter.Write(SerializeDateTime(data.DateTime));
					this.blackboxWriter.Write((byte)data.FixQuality);
					this.blackboxWriter.Write(data.HorizontalDilutionOfPrecisionValid);
					this.blackboxWriter.Write(data.HorizontalDilutionOfPrecision);
					this.blackboxWriter.Write(data.VerticalDilutionOfPrecisionValid);
					this.blackboxWriter.Write(data.VerticalDilutionOfPrecision);
					this.blackboxWriter.Write(data.PositionDilutionOfPrecisionValid);
					this.blackboxWriter.Write(data.PositionDilutionOfPrecision);
					this.blackboxWriter.Write(data.SatelliteCountValid);
					this.blackboxWriter.Write((byte)data.SatelliteCount);
					this.blackboxWriter.Write(data.AltitudeValid);
					this.blackboxWriter.Write(data.AltitudeMetres);
					this.blackboxWriter.Write(data.TrackValid);
					this.blackboxWriter.Write(data.Track);
					this.blackboxWriter.Write(data.LatitudeValid);
					this.blackboxWriter.Write((float)data.Latitude);
					this.blackboxWriter.Write(data.LongitudeValid);
					this.blackboxWriter.Write((float)data.Longitude);
					this.blackboxWriter.Write(data.SpeedValid);
					this.blackboxWriter.Write(data.Speed);
					this.blackboxWriter.Flush();
				}
				catch
				{
				}
			}
		}

		long SerializeDateTime(DateTime dateTime)
		{
			// DateTime.MinValue lies before the file-time epoch, where ToFileTimeUtc throws, so an
			// unset time is stored as 0.
			if (dateTime == DateTime.MinValue)
			{
				return 0;
			}
			return dateTime.ToFileTimeUtc();
		}

		protected virtual void OnDataChanged(PositionChangedEventArgs e)
		{
			EventHandler<PositionChangedEventArgs> handler = this.DataChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// This method is called on the main UI thread to process incoming GPS data.
		/// </summary>
		void ProcessIncomingGpsData()
		{
			NativeGpsPosition data;
			lock (this.sync)
			{
				data = this.incomingGpsData;
				this.syncPending = false;
				// Fixes that arrive after closing are dropped, so a late callback cannot overwrite
				// the empty position set at close.
				if (this.IsDeviceOpen)
				{
					this.lastPosition = data;
				}
				else
				{
					return;
				}
			}

			if (this.lastPosition.AltitudeValid)
			{
				// The calibration flag changes only on fixes with a valid altitude; otherwise it
				// keeps its last value.
				this.needsCalibration = this.lastPosition.AltitudeNeedsCorrection;
			}

			OnDataChanged(new PositionChangedEventArgs(this.lastPosition));
			this.PropagateDataToNavigation();

			try
			{
				this.GpsProvider.DispatchOtherData();
			}
			catch (Exception ex)
			{
				CrashReporter.LogException(ex, "Dispatching other GPS data");
			}
		}

		void PropagateDataToNavigation()
		{
			// HDOP bands: invalid gives None, above 15 Poor, above 9 Moderate, above 4 Good,
			// otherwise Excellent. For example, 6 gives Good and 12 gives Moderate.
			if (!this.lastPosition.HorizontalDilutionOfPrecisionValid)
			{
				this.navigationData.GpsFixState = GpsFixState.None;
			}
			else if (this.lastPosition.HorizontalDilutionOfPrecision > 15)
			{
				this.navigationData.GpsFixState = GpsFixState.Poor;
			}
			else if (this.lastPosition.HorizontalDilutionOfPrecision > 9)
			{
				this.navigationData.GpsFixState = GpsFixState.Moderate;
			}
			else if (this.lastPosition.HorizontalDilutionOfPrecision > 4)
			{
				this.navigationData.GpsFixState = GpsFixState.Good;
			}
			else
			{
				this.navigationData.GpsFixState = GpsFixState.Excellent;
			}

			this.navigationData.Speed = this.lastPosition.SpeedValid ? this.lastPosition.Speed : float.NaN;
			// Track becomes the heading only above a speed of 1.0. When slower, an existing
			// heading is kept, a NaN heading is filled from a valid track, and an invalid track
			// clears it. At speed 0.5 with heading 90 and a valid track 200, heading stays 90.
			if (this.lastPosition.SpeedValid && this.lastPosition.Speed > 1.0f)
			{
				this.navigationData.Heading = this.lastPosition.TrackValid ? this.lastPosition.Track : float.NaN;
			}
			else if (this.lastPosition.TrackValid && float.IsNaN(this.navigationData.Heading))
			{
				this.navigationData.Heading = this.lastPosition.Track;
			}
			else if (!this.lastPosition.TrackValid)
			{
				this.navigationData.Heading = float.NaN;
			}
			this.navigationData.Position = this.lastPosition.LongitudeValid && this.lastPosition.LatitudeValid ? new EarthPosition(this.lastPosition.Longitude, this.lastPosition.Latitude) : EarthPosition.Unknown;
			// Altitude is passed on only when VDOP is valid and at most 15; it is converted from
			// metres to feet.
			if (this.lastPosition.VerticalDilutionOfPrecisionValid && this.lastPosition.VerticalDilutionOfPrecision <= 15)
			{
				this.navigationData.Altitude = this.lastPosition.AltitudeValid ? this.lastPosition.AltitudeMetres * 3.28084f : float.NaN;
			}
			else
			{
				this.navigationData.Altitude = float.NaN;
			}
			// Accuracy is DOP times DopToMetres, and the vertical figure is also converted to
			// feet.
			this.navigationData.VerticalAccuracyFeet = this.lastPosition.VerticalDilutionOfPrecisionValid ? this.lastPosition.VerticalDilutionOfPrecision * DopToMetres * 3.28084f : float.NaN;
			this.navigationData.HorizontalAccuracyMetres = this.lastPosition.HorizontalDilutionOfPrecisionValid ? this.lastPosition.HorizontalDilutionOfPrecision * DopToMetres : float.NaN;
		}

		void OnNativeGpsConnectionLost(object sender, EventArgs e)
		{
			// The provider's thread only queues this work; the state change and the error message
			// run on the UI thread.
			this.dataManagerHost.RunOnUIThread(new PelroZoAction(() => OnMarshaledConnectionLost()));
		}

		void OnMarshaledConnectionLost()
		{
			this.GpsProvider = null;
			this.IsDeviceOpen = false;
			UserInterfaceServices.Instance.ShowErrorMessage(LanguageStrings.NoticeGpsConnectionLost);
		}

		#endregion Private Methods

		#region Internal Methods

		/// <summary>
		/// Tells the user how to obtain a correction for the GPS altitude.
		/// </summary>
		internal void ShowCalibrationUI()
		{
			MessageBox.Show("The altitude reported by your GPS chipset is not relative to mean sea level. Please view the third party device support information on our website to obtain a file to correct the reported altitude.");
		}

		#endregion Internal Methods
	}
}
