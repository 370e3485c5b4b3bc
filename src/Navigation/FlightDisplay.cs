using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation.Instruments;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// The main flight screen: the warning bar across the top, and below it either the moving map
	/// or the instruments view, with the start button over the lower left corner. Switch View
	/// slides between the two views, the map being the upper one and the instruments the lower.
	/// Dismissable messages are shown centred over both.
	/// </summary>
	internal class FlightDisplay : Control
	{
		private ApplicationEnvironment environment;
		private AviationMapController mapController;
		private MapControl map;
		private StartButton startButton;
		private SkdImageButton zoomInButton, zoomOutButton;
		private StartMenu startMenu;
		private WarningInterface warningInterface;
		private MessageControl alertMessage;
		private Timer alertFlashTimer;
		private Panel instrumentsPanel;
		private List<InstrumentHostControl> instrumentHosts = new List<InstrumentHostControl>();
		private ApproachingFeaturesOrthographicRoute approachingFeatures;
		private FlightDisplayType displayType = FlightDisplayType.Maps;

		/// <summary>
		/// Builds the map, the instruments, the warning bar and the start button, and gives the
		/// document management its undo manager, so route edits made from this screen can be
		/// undone and a changed route is offered for saving.
		/// </summary>
		public FlightDisplay(ApplicationEnvironment environment)
		{
			this.environment = environment;
			this.BackColor = Color.Black;

			// The map's parent must be this control: the start menu and the map's context menu
			// both find the display through Map.Parent.
			this.mapController = new AviationMapController(environment, environment.Interface);
			this.map = this.mapController.MapView;
			this.Controls.Add(this.map);

			this.instrumentsPanel = new Panel();
			this.instrumentsPanel.BackColor = Color.Black;
			this.instrumentsPanel.Visible = false;
			this.Controls.Add(this.instrumentsPanel);

			this.warningInterface = new WarningInterface(this, environment.InFlightServices.WarningService, environment.InFlightServices.NavigationData);
			this.warningInterface.MeasureNeeded += new EventHandler(this.OnWarningMeasureNeeded);
			this.Controls.Add(this.warningInterface);

			this.alertFlashTimer = new Timer();
			this.alertFlashTimer.Interval = 500;
			this.alertFlashTimer.Tick += new EventHandler(this.OnAlertFlashTimerTick);
			environment.InFlightServices.WarningService.AlertActivated += new EventHandler<AlertEventArgs>(this.OnAlertActivated);

			this.startMenu = new StartMenu(environment);
			this.startButton = new StartButton();
			this.startButton.Click += new EventHandler(this.OnStartButtonClick);
			this.Controls.Add(this.startButton);
			this.startButton.BringToFront();

			// Zoom buttons on the map, unless device.xml hides them.
			if (!Program.HideZoomButtons)
			{
				this.zoomInButton = this.CreateMapButton("+", MapCommands.ZoomInFixed);
				this.zoomOutButton = this.CreateMapButton("-", MapCommands.ZoomOutFixed);
			}

			this.CreateInstruments();
			environment.Options.InstrumentOptions.OptionsChanged += new EventHandler(this.OnInstrumentOptionsChanged);

			if (environment.DocumentManagement.UndoManager == null)
			{
				UndoManager undoManager = new UndoManager(environment.Trip, environment.DataManager, environment.AircraftLibrary);
				environment.DocumentManagement.UndoManager = undoManager;
				undoManager.StartUndoStack();
			}
		}

		#region Properties

		public MapControl Map
		{
			get { return this.map; }
		}

		public AviationMapController MapController
		{
			get { return this.mapController; }
		}

		/// <summary>
		/// Which of the two views is on screen.
		/// </summary>
		public FlightDisplayType DisplayType
		{
			get { return this.displayType; }
		}

		#endregion

		#region View switching

		/// <summary>
		/// Switches between the map and the instruments, sliding the new view in: down to the
		/// instruments, up back to the map.
		/// </summary>
		public void AnimateViewTransition()
		{
			FlightDisplayType target = this.displayType == FlightDisplayType.Maps ? FlightDisplayType.Instruments : FlightDisplayType.Maps;

			if (!this.IsHandleCreated || !this.Visible || this.ClientSize.Width <= 0 || this.ClientSize.Height <= 0)
			{
				this.SetDisplayType(target);
				return;
			}

			Bitmap before = BitmapAnimationTools.TakeScreenshot(this);
			try
			{
				this.SetDisplayType(target);
				this.Refresh();
				Bitmap after = BitmapAnimationTools.TakeScreenshot(this);
				try
				{
					// The animation draws on this control, so the views, which would cover it,
					// are hidden while it runs.
					this.map.Visible = false;
					this.instrumentsPanel.Visible = false;
					bool down = target == FlightDisplayType.Instruments;
					BitmapAnimationTools.AnimateBitmaps(this, down ? before : after, down ? after : before, down, 300);
				}
				finally
				{
					after.Dispose();
					this.SetDisplayType(target);
				}
			}
			finally
			{
				before.Dispose();
			}
		}

		private void SetDisplayType(FlightDisplayType type)
		{
			this.displayType = type;
			this.map.Visible = type == FlightDisplayType.Maps;
			this.instrumentsPanel.Visible = type == FlightDisplayType.Instruments;
			this.LayoutControls();

			if (type == FlightDisplayType.Maps)
				this.map.Focus();
		}

		#endregion

		#region Messages

		/// <summary>
		/// Shows a message over the display until it is tapped.
		/// </summary>
		public void ShowDismissableMessage(string header, string message)
		{
			this.ShowDismissableMessage(header, message, Color.DeepSkyBlue, Color.White);
		}

		/// <summary>
		/// Shows a message over the display in the given colours until it is tapped, and returns it.
		/// </summary>
		public MessageControl ShowDismissableMessage(string header, string message, Color backgroundColor, Color foregroundColor)
		{
			MessageControl messageControl = new MessageControl(header, message, backgroundColor, foregroundColor);
			this.Controls.Add(messageControl);
			messageControl.BringToFront();
			MessageControl.LayoutMessageControls(this);
			return messageControl;
		}

		/// <summary>
		/// Shows the warning service's current alert as a message over the display until the
		/// service moves on to the next alert or lets it run out; a flashing alert blinks. An
		/// alert of one text has it as the message, under no heading.
		/// </summary>
		private void OnAlertActivated(object sender, AlertEventArgs e)
		{
			this.alertFlashTimer.Enabled = false;
			if (this.alertMessage != null)
				this.alertMessage.Dispose();
			this.alertMessage = null;

			if (e.Alert != null)
			{
				this.alertMessage = this.ShowDismissableMessage(e.Alert.Header ?? string.Empty, e.Alert.Detail, Color.DeepSkyBlue, Color.White);
				this.alertFlashTimer.Enabled = e.Alert.Flash;
			}
		}

		private void OnAlertFlashTimerTick(object sender, EventArgs e)
		{
			// A message tapped away stays gone.
			if (!this.alertMessage.IsDisposed)
				this.alertMessage.Visible = !this.alertMessage.Visible;
		}

		#endregion

		#region Instruments

		/// <summary>
		/// Builds one host per instrument the options show, the status always, and the side view
		/// of approaching features when it is switched on.
		/// </summary>
		private void CreateInstruments()
		{
			NavigationServices services = this.environment.InFlightServices;
			InstrumentOptions options = this.environment.Options.InstrumentOptions;
			List<InstrumentBase> instruments = new List<InstrumentBase>();

			instruments.Add(new StatusInstrument(this.environment.DataManager, services.GpsServices, services.NavigationData,
				services.WarningService, this.environment.MessageLog, this, options));
			if (options.ShowDirectionIndicator)
				instruments.Add(new HsiInstrument(services, options, this.environment.DataManager.MagneticDeclination));
			if (options.ShowGroundspeed)
				instruments.Add(new GroundSpeedInstrument(services.NavigationData, options));
			if (options.ShowAltitude)
				instruments.Add(new AltitudeInstrument(services.NavigationData, services.GpsServices, this.environment.DataManager.TerrainElevation, options));
			if (options.ShowTrack)
				instruments.Add(new TrackInstrument(services.NavigationData, this.environment.DataManager.MagneticDeclination, options));
			if (options.ShowDistanceNext)
				instruments.Add(new DistanceInstrument(this.environment.Trip, services.CourseGuard, services.NavigationData, services.ExtendedCentrelinePlotter, options));
			if (options.ShowTimeNext)
				instruments.Add(new TimeInstrument(this.environment.Trip, services.CourseGuard, services.JourneyLogger, services.NavigationData, services.ExtendedCentrelinePlotter, options));
			if (options.ShowWind)
				instruments.Add(new WindInstrument(services.NavigationData, this.environment.AtmosphericModelManager, options));

			foreach (InstrumentBase instrument in instruments)
			{
				InstrumentHostControl host = new InstrumentHostControl(instrument);
				// A flick on an instrument goes back to the map.
				host.Gesture += new EventHandler<GestureEventArgs>(this.OnInstrumentGesture);
				this.instrumentHosts.Add(host);
				this.instrumentsPanel.Controls.Add(host);
			}

			if (options.ShowEnrouteFeatures)
			{
				this.approachingFeatures = new ApproachingFeaturesOrthographicRoute(this.environment);
				this.instrumentsPanel.Controls.Add(this.approachingFeatures);
			}
		}

		private void DisposeInstruments()
		{
			foreach (InstrumentHostControl host in this.instrumentHosts)
				host.Dispose();
			this.instrumentHosts.Clear();

			if (this.approachingFeatures != null)
			{
				this.approachingFeatures.Dispose();
				this.approachingFeatures = null;
			}
		}

		private void OnInstrumentOptionsChanged(object sender, EventArgs e)
		{
			this.DisposeInstruments();
			this.CreateInstruments();
			this.LayoutControls();
		}

		private void OnInstrumentGesture(object sender, GestureEventArgs e)
		{
			if (this.displayType == FlightDisplayType.Instruments)
				this.AnimateViewTransition();
		}

		/// <summary>
		/// Rows of instruments at their measured sizes, as many to a row as fit; the side view
		/// takes whatever height is left below them. A tile too large for the panel (the direction
		/// indicator at large text) shrinks, keeping its shape, until the rows end within the panel,
		/// above the 10 pixels the side view's graph keeps at least.
		/// </summary>
		private void LayoutInstruments()
		{
			Rectangle area = this.instrumentsPanel.ClientRectangle;
			int margin = ScaledRendering.ScaleInt(2);
			List<Size> sizes = new List<Size>();

			using (Graphics graphics = this.instrumentsPanel.CreateGraphics())
			{
				foreach (InstrumentHostControl host in this.instrumentHosts)
					sizes.Add(host.GetRequiredSize(graphics));
			}

			int bottom = area.Bottom - (this.approachingFeatures != null ? 10 + margin : 0);
			int largest = Math.Min(area.Width, area.Height);
			int end;
			Rectangle[] bounds = ArrangeInstruments(area, margin, sizes, largest, out end);
			while (end > bottom && largest > 1)
			{
				largest = Math.Max(1, largest - (end - bottom));
				bounds = ArrangeInstruments(area, margin, sizes, largest, out end);
			}

			for (int i = 0; i < bounds.Length; i++)
			{
				if (this.instrumentHosts[i].Bounds != bounds[i])
					this.instrumentHosts[i].Bounds = bounds[i];
			}

			if (this.approachingFeatures != null)
			{
				int top = end + margin;
				this.approachingFeatures.Bounds = new Rectangle(area.X, top, area.Width, Math.Max(0, area.Bottom - top));
			}
		}

		/// <summary>
		/// Places the tiles in rows, no side longer than largest; end is the last row's bottom.
		/// </summary>
		private static Rectangle[] ArrangeInstruments(Rectangle area, int margin, List<Size> sizes, int largest, out int end)
		{
			Rectangle[] bounds = new Rectangle[sizes.Count];
			int x = area.X, y = area.Y, rowHeight = 0;

			for (int i = 0; i < sizes.Count; i++)
			{
				Size size = sizes[i];
				int side = Math.Max(size.Width, size.Height);
				if (side > largest)
					size = new Size(size.Width * largest / side, size.Height * largest / side);

				if (x > area.X && x + size.Width > area.Right)
				{
					x = area.X;
					y += rowHeight + margin;
					rowHeight = 0;
				}

				bounds[i] = new Rectangle(x, y, size.Width, size.Height);
				x += size.Width + margin;
				rowHeight = Math.Max(rowHeight, size.Height);
			}

			end = y + rowHeight;
			return bounds;
		}

		#endregion

		#region Layout

		private void OnWarningMeasureNeeded(object sender, EventArgs e)
		{
			this.LayoutControls();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			this.LayoutControls();
		}

		/// <summary>
		/// The warning bar takes the height it asks for at the top, the view fills the rest, the
		/// start button sits in the view's lower left corner and messages are centred.
		/// </summary>
		private void LayoutControls()
		{
			if (this.warningInterface == null)
				return;

			Rectangle client = this.ClientRectangle;
			Size warningSize;
			using (Graphics graphics = this.CreateGraphics())
				warningSize = this.warningInterface.GetRequiredSize(graphics, client.Width);

			this.warningInterface.Visible = warningSize.Height > 0;
			this.warningInterface.Bounds = new Rectangle(client.X, client.Y, client.Width, warningSize.Height);

			Rectangle viewBounds = new Rectangle(client.X, client.Y + warningSize.Height, client.Width, Math.Max(0, client.Height - warningSize.Height));
			if (this.map.Bounds != viewBounds)
				this.map.Bounds = viewBounds;
			if (this.instrumentsPanel.Bounds != viewBounds)
				this.instrumentsPanel.Bounds = viewBounds;
			if (this.instrumentsPanel.Visible)
				this.LayoutInstruments();

			int buttonSize = SkdColorButton.MinimumButtonSize.Height;
			this.startButton.Bounds = new Rectangle(viewBounds.X, viewBounds.Bottom - buttonSize, buttonSize, buttonSize);
			// The zoom buttons stand in the map's lower right corner, zoom in above zoom out.
			if (this.zoomInButton != null)
			{
				this.zoomInButton.Bounds = new Rectangle(viewBounds.Width - buttonSize, viewBounds.Height - 2 * buttonSize, buttonSize, buttonSize);
				this.zoomOutButton.Bounds = new Rectangle(viewBounds.Width - buttonSize, viewBounds.Height - buttonSize, buttonSize, buttonSize);
			}

			MessageControl.LayoutMessageControls(this);
		}

		#endregion

		#region Start menu

		private void OnStartButtonClick(object sender, EventArgs e)
		{
			MenuLooper looper = new MenuLooper(this);
			looper.StartPresentation(this.startMenu, this.startButton.PointToScreen(new Point(0, 0)));
		}

		#endregion

		#region Map buttons

		private SkdImageButton CreateMapButton(string text, MapCommands command)
		{
			SkdImageButton button = new SkdImageButton(text);
			button.Tag = command;
			button.Activate += new EventHandler(this.OnMapButtonActivate);
			this.map.Controls.Add(button);
			return button;
		}

		/// <summary>
		/// The zoom buttons step the map through its fixed scales, as the zoom keys do.
		/// </summary>
		private void OnMapButtonActivate(object sender, EventArgs e)
		{
			if ((MapCommands)((Control)sender).Tag == MapCommands.ZoomInFixed)
				PlanningShellFunctions.ZoomInFixed(this.map, this.mapController.MapFollower);
			else
				PlanningShellFunctions.ZoomOutFixed(this.map, this.mapController.MapFollower);
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.environment.Options.InstrumentOptions.OptionsChanged -= new EventHandler(this.OnInstrumentOptionsChanged);
				this.environment.InFlightServices.WarningService.AlertActivated -= new EventHandler<AlertEventArgs>(this.OnAlertActivated);
				this.alertFlashTimer.Dispose();
				this.DisposeInstruments();
			}
			base.Dispose(disposing);
		}
	}
}
