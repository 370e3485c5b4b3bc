/*
 * Decides when a flight log is recorded and feeds it positions. Logging starts automatically when
 * SituationService reports flying, or manually through StartLogging. An automatic log ends on
 * landing, while a manual one ends only through StopLogging or when the GPS device closes. While
 * logging, positions are added whenever a NavigationData monitor fires, and also every 5 seconds
 * from a timer. The latest flight stays available through LastFlight after logging stops.
 */
using System;
using System.Diagnostics;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;

namespace Garvelix.PelroZo.Navigation
{
    internal class JourneyLogger : IDisposable
    {
        private MessageLog messageLog;
        private GpsServices gpsServices;
        private NavigationData navigationData;
        private WaypointManager waypointManager;
        private WarningService warningService;
		private SituationService situationService;
		private bool loggingStartedManually;
		private IndependentTimer loggingTimer;
        private LiveFlightLog flight;
        private LiveFlightLog lastFlight;
        
        public event EventHandler IsLoggingChanged;

        public JourneyLogger(MessageLog messageLog, GpsServices gpsServices, NavigationData navigationData, WaypointManager waypointManager, WarningService warningService, SituationService situationService)
        {
            this.messageLog = messageLog;
            this.gpsServices = gpsServices;
            this.navigationData = navigationData;
            this.waypointManager = waypointManager;
            this.warningService = warningService;
			this.situationService = situationService;
            situationService.IsFlyingChanged += OnIsFlyingChanged;
            // Dispose fetches the monitors with the same arguments to detach these handlers, so a
            // change here must be mirrored there.
            navigationData.GetPositionMonitor(1).ValueChanged += OnNavigationDataChanged;
            navigationData.GetAltitudeMonitor(100).ValueChanged += OnNavigationDataChanged;
            navigationData.GetHeadingMonitor(10).ValueChanged += OnNavigationDataChanged;
            navigationData.GetSpeedMonitor(10).ValueChanged += OnNavigationDataChanged;
            gpsServices.DeviceStateChanged += OnGpsDeviceStateChanged;
        }

        public void Dispose()
        {
			this.situationService.IsFlyingChanged -= OnIsFlyingChanged;
			this.navigationData.GetPositionMonitor(1).ValueChanged -= OnNavigationDataChanged;
			this.navigationData.GetAltitudeMonitor(100).ValueChanged -= OnNavigationDataChanged;
			this.navigationData.GetHeadingMonitor(10).ValueChanged -= OnNavigationDataChanged;
			this.navigationData.GetSpeedMonitor(10).ValueChanged -= OnNavigationDataChanged;
			this.gpsServices.DeviceStateChanged -= OnGpsDeviceStateChanged;
            if (this.flight != null)
            {
                StopFlightLog();
            }
			if (this.loggingTimer != null)
			{
				this.loggingTimer.Dispose();
			}
        }

        protected virtual void OnIsLoggingChanged(EventArgs e)
        {
            if (this.IsLoggingChanged != null)
            {
                this.IsLoggingChanged(this, e);
            }
        }

        private void OnGpsDeviceStateChanged(object sender, EventArgs e)
        {
            // Only manual logs end when the GPS closes; an automatic log keeps running until
            // landing is reported.
            if (!this.gpsServices.IsDeviceOpen && this.IsLogging && this.loggingStartedManually)
            {
                this.StopFlightLog();
            }
        }

        private void OnNavigationDataChanged(object sender, EventArgs e)
        {
            if (this.IsLogging)
            {
                this.LogCurrentPosition();
            }
        }
        
        #region Public Methods

        /// <summary>
        /// Gets whether the user can manually start logging.
        /// </summary>
        public bool CanStartLoggingManually
        {
            get
            {
                return !this.IsLogging;
            }
        }

        /// <summary>
        /// Starts the journey logger if possible.
        /// </summary>
        public bool StartLogging()
        {
            if (!this.CanStartLoggingManually)
            {
                return false;
            }
            StartFlightLog(true);
            return true;
        }

        /// <summary>
        /// Gets whether the user can manually stop logging.
        /// </summary>
        public bool CanStopLoggingManually
        {
            get
            {
                return this.IsLogging && this.loggingStartedManually;
            }
        }

        /// <summary>
        /// Stops the journey logger if possible.
        /// </summary>
        public bool StopLogging()
        {
            if (!this.CanStopLoggingManually)
            {
                return false;
            }
            StopFlightLog();
            return true;
        }
        
        #endregion

        #region Private Methods

        /// <summary>
        /// Gets whether the journey logger is running or not.
        /// </summary>
        public bool IsLogging
        {
            get
            {
                return this.flight != null;
            }
        }
		
		/// <summary>
		/// Gets whether logging was started manually or was started automatically.
		/// </summary>
		public bool LoggingStartedManually
		{
			get
			{
				return this.loggingStartedManually;
			}
		}

        void OnIsFlyingChanged(object sender, EventArgs e)
        {
			bool gpsSimulatorInUse = this.gpsServices.GpsProvider is GpsSimulator;
            // When the simulator is the provider, flights are logged automatically only while a
            // debugger is attached.
            if (this.situationService.IsFlying && (Debugger.IsAttached || !gpsSimulatorInUse))
            {
                if (!this.IsLogging)
                {
                    this.StartFlightLog(false);
                }

                // Notify the takeoff inmmediately
                if (this.flight.TakeoffTime == DateTime.MinValue)
                {
                    this.flight.NotifyTakeoff();
                }
            }
            else if (!this.situationService.IsFlying && this.IsLogging)
            {
                if (this.flight.LandingTime == DateTime.MinValue)
                {
                    this.flight.NotifyLanding();
                }

                // A manual log continues after landing until the user stops it or the GPS closes.
                if (!this.loggingStartedManually)
                {
                    StopFlightLog();
                }
            }
        }

        void OnLoggingTimerTick(object sender, EventArgs e)
        {
            this.LogCurrentPosition();            
        }
        
        private void StartFlightLog(bool manual)
        {
            this.loggingStartedManually = manual;
            this.flight = new LiveFlightLog(this.navigationData.Position);
            // lastFlight is kept after StopFlightLog clears flight, so the last track can still be
            // drawn.
            this.lastFlight = this.flight;
            
            try
            {
                this.flight.Go(this.waypointManager);
            }
            catch (Exception ex)
            {
                // If Go fails, the message is shown and logging continues, possibly without a
                // file, since positions are still collected in memory. IOException and
                // UnauthorizedAccessException are not sent to the crash reporter.
                this.messageLog.ShowMessage(new Message(ex.Message, MessageSeverity.Error));
                if (!(ex is System.IO.IOException) && !(ex is System.UnauthorizedAccessException))
                {
                    CrashReporter.LogException(ex, "Start Flight Logging");
                }
            }

            this.LoggingTimer.IsEnabled = true;
            this.LogCurrentPosition();
            
            this.OnIsLoggingChanged(EventArgs.Empty);
			this.warningService.AddAlert(new Alert(Properties.LanguageStrings.NoticeFlightLoggingStarted, PelroZoSound.None));
        }
        
        private void StopFlightLog()
        {
            if (this.flight != null)
            {
                // The timer stops before the final position is written. Then the stop time is
                // recorded and the file is closed and renamed. flight is cleared last, so
                // IsLogging stays true during these steps.
                this.LoggingTimer.IsEnabled = false;
                this.LogCurrentPosition();
                this.flight.NotifyLoggingStopped();
                this.flight.Stop(this.waypointManager);
                this.flight = null;
                this.OnIsLoggingChanged(EventArgs.Empty);
            }
			this.warningService.AddAlert(new Alert(Properties.LanguageStrings.NoticeFlightLoggingStopped, PelroZoSound.None));
        }
        
        private void LogCurrentPosition()
        {
            if (this.flight != null)
            {
                this.flight.NotifyPosition(this.navigationData);
            }
        }

        public LiveFlightLog LastFlight
        {
            get
            {
                return this.lastFlight;
            }
        }

		/// <summary>
		/// Created on first use with a 5-second interval; Dispose disposes it only if it was
		/// created.
		/// </summary>
		private IndependentTimer LoggingTimer
		{
			get
			{
				if (this.loggingTimer == null)
				{
					this.loggingTimer = new IndependentTimer(TimeSpan.FromMilliseconds(5000));
					this.loggingTimer.Tick += OnLoggingTimerTick;
				}
				return this.loggingTimer;
			}
		}

        #endregion

    }
}
