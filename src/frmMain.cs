/*
 * Hosts the full-screen main window. It opens behind a splash control, and SetEnvironment then
 * builds the flight display, opens a GPS source or simulator, and restores the saved map view. Key
 * presses steer the GPS simulator when one is active; otherwise they map to hardware functions
 * such as zoom, direct-to and back. Other threads can queue work through EnqueueOperation, which a
 * 250 ms timer runs one item per tick on the UI thread. Other timers keep resetting the idle
 * timer, check for sync data, enforce the 30-minute evaluation limit and save settings every five
 * minutes, and closing the form stores the current map state in the options.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.MicrosoftGps;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.UI;
using Microsoft.WindowsCE.Forms;
using ScreenOrientation = Microsoft.WindowsCE.Forms.ScreenOrientation;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo
{
	internal class frmMain : Form
	{
		/// <summary>
		/// Null until SetEnvironment runs. OnKeyDown and CheckForUpdateFile test for this, but
		/// ExecuteFunction and most other members assume it is set.
		/// </summary>
		private ApplicationEnvironment environment;
		private NavigationData navigationData;
        /// <summary>
        /// Created in SetEnvironment, so until then FlightDisplay returns null and Map and
        /// MapController throw.
        /// </summary>
        private Garvelix.PelroZo.Navigation.FlightDisplay flightDisplay1;

        /// <summary>
        /// Counts timerMinute ticks, one per 60 s, from the end of SetEnvironment. It drives both
        /// the evaluation cutoff and the five-minute settings save.
        /// </summary>
        private int evaluationMinutes = 0;
        
        /// <summary>
        /// Raised once, on the first tick of timerLoadRoute.
        /// </summary>
        public event EventHandler Idle;

        private IContainer components;
        private System.Windows.Forms.Timer timerResetIdle;
        /// <summary>
        /// FIFO of deferred operations, drained one per presentEntitiesTimer tick. Every access
        /// happens under a lock on presentEntitiesTimer.
        /// </summary>
        private List<PelroZoAction> pendingOperations;
        private System.Windows.Forms.Timer presentEntitiesTimer;
        private System.Windows.Forms.Timer timerLoadRoute;
        private SplashControl panel1;
        private System.Windows.Forms.Timer timerMinute;

		public frmMain()
		{
			this.InitializeComponent();
            this.pendingOperations = new List<PelroZoAction>();
            // Ticks every 250 ms while enabled, so four queued operations take about a second to
            // run. It starts disabled and is switched on by EnqueueOperation.
            this.presentEntitiesTimer = new System.Windows.Forms.Timer();
            this.presentEntitiesTimer.Interval = 250;
            this.presentEntitiesTimer.Tick += new EventHandler(this.OnPresentEntitiesTimerTick);
        }

        public void ForceResize()
        {
            frmMain.ForceResize(this);
        }

        /// <summary>
        /// Minimizes and then re-maximizes the form, pumping messages before and after a 100 ms
        /// pause, so the form goes through a full size change and lays itself out again.
        /// </summary>
        public static void ForceResize(Form form)
        {
            form.WindowState = FormWindowState.Minimized;
            Application.DoEvents();
            Thread.Sleep(100);
            Application.DoEvents();
            form.WindowState = FormWindowState.Maximized;
        }

        /// <summary>
        /// Runs at most one queued operation per tick, oldest first, and turns the timer off once
        /// it finds the queue empty.
        /// </summary>
        private void OnPresentEntitiesTimerTick(Object sender, EventArgs e)
        {
            lock (this.presentEntitiesTimer)
            {
                if (this.pendingOperations.Count > 0)
                {
                    PelroZoAction nextOperation = this.pendingOperations[0];
                    // The operation is removed before it runs, so it is not repeated if it throws
                    // or queues more work. The lock stays held while the operation runs, so other
                    // threads calling EnqueueOperation wait, while an operation that enqueues on
                    // the UI thread re-enters the lock without blocking.
                    this.pendingOperations.RemoveAt(0);

                    nextOperation();
                }
                else
                {
                    this.presentEntitiesTimer.Enabled = false;
                }
            }
        }

        public void ShowWarningMessage(string message)
        {
            MessageBox.Show(message, ApplicationEnvironment.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
        }

        public void ShowInfoMessage(string message)
        {
            MessageBox.Show(message, ApplicationEnvironment.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
        }

		private void frmMain_Load(object sender, System.EventArgs e)
		{
			
		}

        /// <summary>
        /// Because KeyPreview is set, the form sees keys before the focused control. Nothing is
        /// handled, not even hardware key functions, until an environment with a GPS provider
        /// exists.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (this.environment == null || this.environment.InFlightServices.GpsServices.GpsProvider == null)
                return;

            // Simulator keys apply only when the provider is a GpsSimulator; any other provider
            // falls through to the hardware key mapping.
            GpsSimulator simulator = this.environment.InFlightServices.GpsServices.GpsProvider as GpsSimulator;

            if (this.environment != null && simulator != null)
            {
                if (e.KeyCode == Keys.Left)
                {
                    // Left and Right change the heading by 2 per press.
                    simulator.Aircraft.Heading -= 2f;
                    e.Handled = true;
                    return;
                }
                else if (e.KeyCode == Keys.Right)
                {
                    simulator.Aircraft.Heading += 2f;
                    e.Handled = true;
                    return;
                }
                else if (e.KeyCode == Keys.Up)
                {
                    // Up adds 5 to the speed, capped at 500.
                    simulator.Aircraft.Speed = (float)Math.Min(simulator.Aircraft.Speed + 5, 500);
                    e.Handled = true;
                    return;
                }
                else if (e.KeyCode == Keys.Down)
                {
                    simulator.Aircraft.Speed -= 5;
                    e.Handled = true;
                    return;
                }
                else if (e.KeyCode == Keys.Q)
                {
                    // Q moves the aircraft 1 unit along its current heading.
                    simulator.Aircraft.Position = Garvelix.Mapping.GreatCircle.CalculatePosition(simulator.Aircraft.Position, simulator.Aircraft.Heading, 1);
                    e.Handled = true;
                    return;
                }
                else if (Debugger.IsAttached)
                {
                    // These jumps of 5 along fixed bearings, and the reset to Unknown, are
                    // available only while a debugger is attached.
                    if (e.KeyCode == Keys.A)
                    {
                        // Move West.
                        simulator.Aircraft.Position = Garvelix.Mapping.GreatCircle.CalculatePosition(simulator.Aircraft.Position, 270, 5);
                        e.Handled = true;
                        return;
                    }
                    else if (e.KeyCode == Keys.S)
                    {
                        // Move East.
                        simulator.Aircraft.Position = Garvelix.Mapping.GreatCircle.CalculatePosition(simulator.Aircraft.Position, 90, 5);
                        e.Handled = true;
                        return;
                    }
                    else if (e.KeyCode == Keys.W)
                    {
                        // Move North.
                        simulator.Aircraft.Position = Garvelix.Mapping.GreatCircle.CalculatePosition(simulator.Aircraft.Position, 0, 5);
                        e.Handled = true;
                        return;
                    }
                    else if (e.KeyCode == Keys.Z)
                    {
                        // Move South.
                        simulator.Aircraft.Position = Garvelix.Mapping.GreatCircle.CalculatePosition(simulator.Aircraft.Position, 180, 5);
                        e.Handled = true;
                        return;
                    }
                    else if (e.KeyCode == Keys.X)
                    {
                        // Set Unknown.
                        simulator.Aircraft.Position = EarthPosition.Unknown;
                        e.Handled = true;
                        return;
                    }
                }
            }

			// Any other key is looked up in the hardware key table, and a mapped function is run
			// and consumes the key.
			PelroZoKeyFunction function = HardwareKeyFunctions.GetKeyFunction(e.KeyCode);
            if (function != PelroZoKeyFunction.None)
            {
				this.ExecuteFunction(function);
                e.Handled = true;
                return;
            }

            if (!e.Handled)
            {
                base.OnKeyDown(e);
            }
		}

		/// <summary>
		/// Carries out a mapped hardware key function. It dereferences environment and
		/// FlightDisplay, which is covered because the only caller, OnKeyDown, returns early while
		/// environment is null.
		/// </summary>
		private void ExecuteFunction(PelroZoKeyFunction function)
		{
			switch (function)
			{
				case PelroZoKeyFunction.ZoomIn:
					{
                        PlanningShellFunctions.ZoomInFixed(this.FlightDisplay.Map, this.FlightDisplay.MapController.MapFollower);
						break;
					}

				case PelroZoKeyFunction.ZoomOut:
					{
						PlanningShellFunctions.ZoomOutFixed(this.FlightDisplay.Map, this.FlightDisplay.MapController.MapFollower);
						break;
					}

                case PelroZoKeyFunction.PositionReport:
                    {
                        this.PositionReport();
						break;
                    }

                case PelroZoKeyFunction.DirectTo:
                    {
                        // Direct-to needs a known position; without one, a warning is shown and no
                        // window opens.
                        if (this.environment.InFlightServices.NavigationData.Position == EarthPosition.Unknown)
                        {
                            this.environment.Interface.ShowWarningMessage(LanguageStrings.NoticePositionRequired);
                            break;
                        }

                        DirectToWindow.ShowShell(this.environment);
                        break;
                    }

                case PelroZoKeyFunction.Back:
                    {
                        // On the instrument view, Back triggers the view transition. On the map,
                        // it resets the scale to 500000 and re-engages aircraft following.
                        if (this.FlightDisplay.DisplayType == FlightDisplayType.Instruments)
                        {
                            this.FlightDisplay.AnimateViewTransition();
                        }
                        else
                        {
                            this.FlightDisplay.Map.Projection.Scale = 500000;
                            // Setting false before true means the setter sees a change even when
                            // following was already on.
                            this.environment.Options.AircraftDisplayOptions.FollowEnabled = false;
                            this.environment.Options.AircraftDisplayOptions.FollowEnabled = true;
                        }

                        break;
                    }
			}
		}

		/// <summary>
		/// Stores whether GPS was open, plus the current map centre and scale, for SetEnvironment
		/// to read back, and then detaches the form from the environment.
		/// </summary>
		private void frmMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Save last display options.
			if (this.environment != null)
            {
                this.environment.Options.LastDisplayOptions.AutoStartGps = this.environment.GpsServices.IsDeviceOpen;
				this.environment.Options.LastDisplayOptions.LastMapCentrePosition = this.FlightDisplay.Map.Projection.CentrePoint;
				this.environment.Options.LastDisplayOptions.LastMapScale = this.FlightDisplay.Map.Projection.Scale;

				this.environment.Interface = null;
            }
		}

		/// <summary>
		/// Runs every 5 s from form creation; CheckForUpdateFile does nothing until an environment
		/// is set.
		/// </summary>
		private void timerResetIdle_Tick(object sender, EventArgs e)
		{
			ScreenUtilities.ResetIdleTimer();

            this.CheckForUpdateFile();
		}

		/// <summary>
		/// Builds the flight display, opens a GPS source and restores the map view. It must run
		/// before key functions, menus or queued operations touch the display, and each call adds
		/// another FlightDisplay to Controls.
		/// </summary>
		public void SetEnvironment(ApplicationEnvironment environment)
		{
            this.environment = environment;
            this.navigationData = environment.NavigationData;
            this.flightDisplay1 = new Navigation.FlightDisplay(environment);
            this.flightDisplay1.Dock = DockStyle.Fill;
            // panel1 was added first in InitializeComponent, so it stays in front of this display
            // until panel1_Continue disposes it.
            this.Controls.Add(this.flightDisplay1);

            // These SKUs always start with GPS on COM1 at 57600 baud, overwriting whatever the
            // saved options held.
            if (environment.Licensing.Licenses.NavigationLicense.Sku == PelroZoSku.MobileSD ||
                environment.Licensing.Licenses.NavigationLicense.Sku == PelroZoSku.MobileMD)
            {
                environment.Options.LastDisplayOptions.GpsPort = "COM1";
                environment.Options.LastDisplayOptions.GpsBaudRate = 57600;
                environment.Options.LastDisplayOptions.AutoStartGps = true;
            }
            
			// On a real device with auto-start, the Microsoft GPS library is used only when it is
			// present and native GPS is not selected. Failures are logged and swallowed, so the
			// form still loads without GPS.
			if (environment.Options.LastDisplayOptions.AutoStartGps && !ApplicationEnvironment.IsEmulated)
			{
                try
                {
                    frmMain.OpenGpsDevice(
                        environment.InFlightServices.GpsServices,
                        !Garvelix.MicrosoftGps.Gps.GpsLibraryPresent || environment.Options.LastDisplayOptions.UseNativeGps,
                        environment.Options.LastDisplayOptions.GpsPort,
                        environment.Options.LastDisplayOptions.GpsBaudRate);
                }
                catch (Exception ex)
                {
                    CrashReporter.LogException(ex, "Starting GPS on load");
                }
            }
            else if (ApplicationEnvironment.IsEmulated)
            {
                // Start Gps Simulator.
                GpsSimulator simulator = new GpsSimulator(environment.InFlightServices.OtherAircraftService, environment.DataManager.TerrainElevation, environment.AtmosphericModelManager, EarthPosition.Parse("N505922.75 W0020750.80"), 1700, 100, 10);
                // Under emulation, the simulator is started and opened as the GPS provider
                // whatever AutoStartGps holds.
                simulator.Aircraft.Start();
                environment.InFlightServices.GpsServices.Open(simulator);
            }

            this.panel1.SetLicense(environment.Licensing.Licenses.NavigationLicense);

            // An Unknown saved centre leaves the display's own centre in place, while the scale is
            // restored unconditionally.
            if (environment.Options.LastDisplayOptions.LastMapCentrePosition != EarthPosition.Unknown)
            {
                this.FlightDisplay.Map.Projection.CentrePoint = environment.Options.LastDisplayOptions.LastMapCentrePosition;
            }

            this.FlightDisplay.Map.Projection.Scale = environment.Options.LastDisplayOptions.LastMapScale;

            this.FlightDisplay.Map.Focus();

            // Set interface.
            // This also allows the 'Glancing' views to initialize.
			environment.Interface = this;

            // The minute counter starts only now, so time spent before SetEnvironment is not
            // counted.
            this.timerMinute.Enabled = true;
		}

        /// <summary>
        /// Disables itself before raising Idle so the event fires only once.
        /// </summary>
        private void timerLoadRoute_Tick(object sender, EventArgs e)
        {
            this.timerLoadRoute.Enabled = false;

            if (this.Idle != null)
            {
                this.Idle(this, e);
            }
        }

        public AviationMapController MapController
        {
            get { return this.flightDisplay1.MapController; }
        }

        public MapControl Map
        {
            get { return flightDisplay1.Map; }
        }

        public Navigation.FlightDisplay FlightDisplay
        {
            get { return this.flightDisplay1; }
        }

        private void frmMain_Activated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// With immediate set, the delegate is posted straight to the UI thread, bypassing the
        /// queue and its 250 ms pacing. Otherwise it is queued and run in order by the timer.
        /// </summary>
        public void EnqueueOperation(PelroZoAction packageDelegate, bool immediate)
        {
            if (immediate)
            {
                this.BeginInvoke(packageDelegate);
            }
            else
            {
                lock (this.presentEntitiesTimer)
                {
                    this.pendingOperations.Add(packageDelegate);

                    // The timer is enabled through BeginInvoke because it belongs to the UI thread.
                    // BeginInvoke does not wait for the UI thread, so the lock is never held while
                    // waiting on a tick.
                    if (!this.presentEntitiesTimer.Enabled)
                    {
                        this.BeginInvoke(new EventHandler(delegate
                        {
                            this.presentEntitiesTimer.Enabled = true;
                        }));
                    }
                }
            }            
        }

        public void PositionReport()
        {
            this.environment.InFlightServices.WarningService.ProducePositionReport(this.environment.DataManager.WaypointManager, this.environment.Options.MappingOptions);
        }

        /// <summary>
        /// On the 30th tick, an evaluation license hides the form, tells the user and closes it. In
        /// every other case, settings are saved on every fifth tick (5, 10, 15 … minutes).
        /// </summary>
        private void timerMinute_Tick(object sender, EventArgs e)
        {
            this.evaluationMinutes++;

            if (this.evaluationMinutes == 30 && this.environment.Licensing.Licenses.NavigationLicense.Type == PelroZoLicenseType.Evaluation)
            {
                this.timerMinute.Enabled = false;

                this.Hide();

                this.ShowInfoMessage("This evaluation version of " + ApplicationEnvironment.ProductName + " is limited to 30 minutes running. The application will now exit.");

                this.Close();
                return;
            }

            // Minute 30 reaches this point only for non-evaluation licenses, which therefore also
            // save then.
            if (this.evaluationMinutes % 5 == 0)
            {
                this.environment.SaveSettings();
            }
        }

        /// <summary>
        /// When sync data needs reloading, an alert is raised first and the reload then runs on the
        /// UI thread inside the timer tick.
        /// </summary>
        private void CheckForUpdateFile()
        {
            if (this.environment != null)
            {
                if (this.environment.IsSyncReloadRequired())
                {
                    this.environment.InFlightServices.WarningService.AddAlert(new Alert("Loading Sync Data", PelroZoSound.Information));
                    this.environment.ReloadSyncData();
                }
            }
        }

        /// <summary>
        /// Handles the splash Continue event. It warns about processors other than ARM or Intel but
        /// carries on, matches the screen orientation to the saved Landscape setting, and then
        /// disposes the splash to reveal the flight display.
        /// </summary>
        private void panel1_Continue(object sender, EventArgs e)
        {
            SysInfo.ProcessorArchitecture architecture = SysInfo.GetProcessorArchitecture();
            if (architecture != SysInfo.ProcessorArchitecture.PROCESSOR_ARCHITECTURE_ARM && architecture != SysInfo.ProcessorArchitecture.PROCESSOR_ARCHITECTURE_INTEL)
            {
                this.ShowWarningMessage("Your device has an unsupported processor, which means some artefacts will not be drawn correctly.");
            }

            // Rotation happens only on a mismatch: Angle0 with Landscape saved, or
            // Angle90/Angle270 without it. Angle180 never triggers a rotation.
            if (SystemSettings.ScreenOrientation == ScreenOrientation.Angle0 && this.environment.Options.LastDisplayOptions.Landscape)
            {
                // Rotate display to landscape.
                ScreenRotator.RotateScreenShell(this.environment.Options.LastDisplayOptions, this.environment.Interface, false);
            }
            else if ((SystemSettings.ScreenOrientation == ScreenOrientation.Angle90 ||
                     SystemSettings.ScreenOrientation == ScreenOrientation.Angle270) &&
                     !this.environment.Options.LastDisplayOptions.Landscape)
                {
                    // Rotate display to portrait.
                    ScreenRotator.RotateScreenShell(this.environment.Options.LastDisplayOptions, this.environment.Interface, false);
                }

            this.panel1.Dispose();

        }

        private void panel1_Exit(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Opens a receiver and hands it to gpsServices. In native mode the port name must begin
        /// with COM in any letter case; a SerialPortGps is tried first, any failure falls back to
        /// OpenPortGps, and a failure there reaches the caller. In non-native mode the port and
        /// baud rate are not read and the Microsoft GPS bridge is opened.
        /// </summary>
        internal static void OpenGpsDevice(GpsServices gpsServices, bool useNativeGps, String portName, int portBaudRate)
        {
            if (useNativeGps)
            {
                if (!portName.StartsWith("COM", StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new ArgumentException("Invalid Port.");
                }

                SerialPortGps serialPort = new SerialPortGps();

                try
                {
                    serialPort.Open(portName, portBaudRate);
                    gpsServices.Open(serialPort);
                }
                catch
                {
                    OpenPortGps openPort = new OpenPortGps();

                    openPort.Open(portName, portBaudRate);
                    gpsServices.Open(openPort);
                }
            }
            else
            {
                MicrosoftGpsBridge bridge = new MicrosoftGpsBridge();

                bridge.Open();
                gpsServices.Open(bridge);
            }
        }

        /// <summary>
        /// Shows approach information for the aerodrome nearest the active course's finish, and
        /// does nothing when there is no course or no aerodrome is found.
        /// </summary>
        public void ShowShortcutMenu(Control control, System.Drawing.Point point)
        {
            if (this.environment.InFlightServices.CourseGuard.Course != null)
            {
                Aerodrome closestAerodrome = this.environment.DataManager.WaypointManager.AerodromeManager.FindNearest(this.environment.InFlightServices.CourseGuard.Course.Finish.Position, 1);

                if (closestAerodrome != null)
                {
                    // The using block disposes the window once the modal dialog closes.
                    using (ApproachInfoWindow window = new ApproachInfoWindow(this.environment.DataManager, closestAerodrome, this.environment.InFlightServices.GpsServices, this.environment.InFlightServices.NavigationData, this.environment.InFlightServices.ExtendedCentrelinePlotter, this.environment.Options.AircraftDisplayOptions, this.environment.TafMetarContainer, this.environment.NotamDownloadManager))
                    {
                        window.ShowDialog(this.environment.Interface);
                    }
                }
            }
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.timerResetIdle = new System.Windows.Forms.Timer();
            this.timerLoadRoute = new System.Windows.Forms.Timer();
            this.panel1 = new Garvelix.PelroZo.UI.SplashControl();
            this.timerMinute = new System.Windows.Forms.Timer();
            this.SuspendLayout();
            // 
            // timerResetIdle
            // 
            this.timerResetIdle.Enabled = true;
            this.timerResetIdle.Interval = 5000;
            this.timerResetIdle.Tick += new System.EventHandler(this.timerResetIdle_Tick);
            // 
            // timerLoadRoute
            // 
            this.timerLoadRoute.Enabled = true;
            this.timerLoadRoute.Tick += new System.EventHandler(this.timerLoadRoute_Tick);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Black;
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(240, 320);
            this.panel1.TabIndex = 0;
            this.panel1.Continue += new System.EventHandler(this.panel1_Continue);
            this.panel1.Exit += new System.EventHandler(this.panel1_Exit);
            // 
            // timerMinute
            // 
            this.timerMinute.Interval = 60000;
            this.timerMinute.Tick += new System.EventHandler(this.timerMinute_Tick);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.KeyPreview = true;
            this.ClientSize = new System.Drawing.Size(240, 320);
            this.ControlBox = false;
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "frmMain";
            this.Text = "PelroZo Mobile";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.Activated += new System.EventHandler(this.frmMain_Activated);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmMain_Closing);
            this.ResumeLayout(false);

		}
		#endregion
	}
}
