/*
 * Shows the trip's selected journey as a list of rows, one per turning point, each followed by a
 * row for the leg that starts there, and lets the user build, reverse, open and save the route.
 * The window starts in flying mode when the aircraft is flying and the journey has legs. Flying
 * mode shows only an Edit button, live ETA/ATA text and a progress bar on the active leg.
 * Otherwise it starts in editing mode, with Insert and Remove buttons on the rows. A journey
 * change rebuilds every row through RefreshRoute, while flying-state, position and speed changes
 * only make the list re-measure its existing rows. Rows call back into the window to append,
 * insert or remove waypoints and to show waypoint details.
 */
namespace Garvelix.PelroZo.Planning
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Windows.Forms;
	using System.Drawing;
	using System.ComponentModel;

	using Garvelix.Mapping;
	using Garvelix.Aviation;
	using Garvelix.PelroZo.Navigation;
	using Garvelix.PelroZo.Briefing;
	using Garvelix.PelroZo.UI;
	using Garvelix.PelroZo.Drawing;
	using Garvelix.PelroZo.Navigation.Instruments;
	using Garvelix.PelroZo.Properties;
	using Garvelix.PelroZo.Mapping;

	/// <summary>
	/// Route list window; it holds the services the row items reach through their window field when
	/// they draw and handle clicks.
	/// </summary>
	class RouteEditorWindow : ScaledUIControl
	{
		ApplicationEnvironment environment;
		Trip trip;
		DocumentManagement documentManagement;
		DataManager dataManager;
		NavigationServices services;
		TafMetarContainer tafMetarContainer;
		NotamDownloadManager notamDownloadManager;
		Options options;

		SimpleList list;

		SkdButtonBase reverseButton;
		SkdButtonBase alternateButton;
		SkdButtonBase newButton;
		SkdButtonBase openButton;
		SkdButtonBase saveButton;
		SkdButtonBase editButton;

		/// <summary>
		/// Set once in the constructor; in this class it only ever changes from Flying to Editing,
		/// through the Edit button.
		/// </summary>
		RouteEditorDisplayMode displayMode;

		IContainer components;

		public RouteEditorWindow(
			ApplicationEnvironment environment,
			Trip trip,
			DocumentManagement documentManagement,
			DataManager dataManager,
			NavigationServices services,
			TafMetarContainer tafMetarContainer,
			NotamDownloadManager notamDownloadManager,
			Options options)
		{
			this.environment = environment;
			this.trip = trip;
			this.documentManagement = documentManagement;
			this.dataManager = dataManager;
			this.services = services;
			this.tafMetarContainer = tafMetarContainer;
			this.notamDownloadManager = notamDownloadManager;
			this.options = options;

			InitializeComponent();

			this.list = new SimpleList() { Dock = DockStyle.Fill };
			this.Controls.Add(this.list);

			// For example, flying with three legs gives Flying, while flying with no legs, or not
			// flying at all, gives Editing.
			displayMode =
				services.SituationService.IsFlying && trip.SelectedJourney.Legs.Count > 0 ?
					RouteEditorDisplayMode.Flying :
					RouteEditorDisplayMode.Editing;

			// Only a journey change rebuilds the rows; the other three events just re-measure
			// them, because rows read live state when drawn.
			trip.SelectedJourneyChanged += OnJourneyRouteChanged;
			services.SituationService.IsFlyingChanged += OnDependentItemChanged;
			services.NavigationData.GetPositionMonitor(0.1).ValueChanged += OnDependentItemChanged;
			services.NavigationData.GetSpeedMonitor(5).ValueChanged += OnDependentItemChanged;

			newButton = SkdColorButton.CreateBlue("Clear");
			newButton.Activate += OnClearButtonActivate;

			openButton = SkdColorButton.CreateBlue("Open");
			openButton.Activate += OnOpenButtonClick;

			saveButton = SkdColorButton.CreateBlue("Save");
			saveButton.Activate += OnSaveButtonClick;

			reverseButton = SkdColorButton.CreateOrange("Reverse");
			reverseButton.Activate += menuReverse_Click;

			alternateButton = SkdColorButton.CreateBlue("Alternate");
			alternateButton.Activate += menuSpecifyAlternate_Click;

			editButton = SkdColorButton.CreateBlue("Edit");
			editButton.Activate += this.OnEditButtonActivate;
			
			// In flying mode the edit buttons are left out until OnEditButtonActivate installs
			// them.
			if (displayMode == RouteEditorDisplayMode.Flying)
			{
				Buttons.AddRange(new SkdButtonBase[] { editButton });
			}
			else
			{
				SetEditButtons();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Each handler attached in the constructor is detached here, so the long-lived
				// services stop calling into a disposed window.
				trip.SelectedJourneyChanged -= OnJourneyRouteChanged;

				this.services.SituationService.IsFlyingChanged -= OnDependentItemChanged;
				// The monitors are requested with the same arguments as in the constructor, so the
				// handlers come off the monitors they were attached to.
				this.services.NavigationData.GetPositionMonitor(0.1).ValueChanged -= OnDependentItemChanged;
				this.services.NavigationData.GetSpeedMonitor(5).ValueChanged -= OnDependentItemChanged;
			}

			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		void SetEditButtons()
		{
			// Clearing first keeps repeated calls from adding the buttons twice.
			Buttons.Clear();
			Buttons.AddRange(new SkdButtonBase[] { reverseButton, alternateButton, saveButton, openButton, newButton });
			
			// Only a hosting Dialog is told that the button set changed; with none attached the
			// buttons are just stored.
			if (Dialog != null)
			{
				Dialog.NotifyButtonsChanged(true);
			}
		}

		/// <summary>
		/// Switches to editing for the rest of the window's life; RefreshRoute is needed because
		/// every existing row captured the old display mode when it was created.
		/// </summary>
		void OnEditButtonActivate(object sender, EventArgs e)
		{
			displayMode = RouteEditorDisplayMode.Editing;
			SetEditButtons();
			
			RefreshRoute();
		}

		/// <summary>
		/// Re-measures the existing rows without rebuilding them, so flying-only drawing, ETA and
		/// progress follow the latest flying state, position and speed.
		/// </summary>
		void OnDependentItemChanged(object sender, EventArgs e)
		{
			list.InvalidateMeasure();
		}

		void OnSaveButtonClick(object sender, EventArgs e)
		{
			documentManagement.SaveRoute(true);
		}

		void OnOpenButtonClick(object sender, EventArgs e)
		{
			documentManagement.OpenRoute();
		}

		void OnJourneyRouteChanged(object sender, RouteChangeEventArgs e)
		{
			RefreshRoute();
		}

		/// <summary>
		/// Rebuilds every row from the selected journey. With a known start, two legs and no
		/// alternate, it yields a distance header, start, leg 1, finish 1, leg 2 and finish 2,
		/// which is six rows. Finish 2 gets no leg row because no leg starts there.
		/// </summary>
		void RefreshRoute()
		{
			List<SimpleListItem> items = new List<SimpleListItem>();
			// With no takeoff point, the whole list is a single button that asks for one.
			if (trip.SelectedJourney.Start.Position == EarthPosition.Unknown)
			{
				items.Add(new AddWaypointItem(this, "Specify Takeoff Airfield"));
			}
			else
			{
				if (trip.SelectedJourney.Legs.Count > 0)
				{
					string text;
					text = "Total Distance: " + FormattingOptions.Default.FormatDistance(trip.SelectedJourney.TotalDistance, true);
					

					items.Add(new WeatherBriefing.HeaderItem(text));
				}

				// Turning points come in route order from GetTurningpoints, and each is followed
				// by the leg that starts at it, if any.
				foreach (Turningpoint turningpoint in GetTurningpoints())
				{
					items.Add(new TurningpointRouteItem(this, turningpoint, displayMode));

					RhumbLineLeg leg = GetLegStartingAt(turningpoint);
					if (leg != null)
					{
						items.Add(new BetweenTurningpointsItem(this, leg, displayMode));
					}
				}

				// A start with no legs yet gets a button below it to pick the landing airfield.
				if (trip.SelectedJourney.Legs.Count == 0)
				{
					items.Add(new AddWaypointItem(this, "Specify Landing Airfield"));
				}
			}

			// Fresh items are built on each refresh, so each captures the current display mode and
			// resolves its waypoint again.
			list.SetItems(items);
		}

		/// <summary>
		/// Returns the first leg in Legs whose Start matches the turning point, or null. The
		/// alternate's start is excluded, so no leg row follows it even when a leg of Legs starts
		/// at the same point.
		/// </summary>
		RhumbLineLeg GetLegStartingAt(Turningpoint turningpoint)
		{
			if (trip.SelectedJourney.HasAlternate && turningpoint == trip.SelectedJourney.Alternate.Start)
				return null;
			if (trip.SelectedJourney.Legs.Count == 0)
				return null;

			foreach (RhumbLineLeg leg in trip.SelectedJourney.Legs)
			{
				if (leg.Start == turningpoint)
					return leg;
			}

			return null;
		}

		/// <summary>
		/// Lists the start when its position is known, then each leg's finish in order, and then
		/// the alternate's finish last. For example, a start, two legs and an alternate give four
		/// points, with the alternate destination at the end.
		/// </summary>
		List<Turningpoint> GetTurningpoints()
		{
			List<Turningpoint> turningpoints = new List<Turningpoint>();
			if (trip.SelectedJourney.Start.Position != EarthPosition.Unknown)
			{
				turningpoints.Add(trip.SelectedJourney.Start);
			}
			foreach (RhumbLineLeg leg in trip.SelectedJourney.Legs)
			{
				turningpoints.Add(leg.Finish);
			}
			if (trip.SelectedJourney.HasAlternate)
			{
				turningpoints.Add(trip.SelectedJourney.Alternate.Finish);
			}
			return turningpoints;
		}

		void OnClearButtonActivate(object sender, EventArgs e)
		{
			documentManagement.NewRoute();
		}

		protected internal override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			RefreshRoute();
			
			// Scrolls the list to the leg that matches the current course, so the active leg is
			// visible when the window opens; the first match ends the search.
			foreach (SimpleListItem item in list.Items)
			{
				BetweenTurningpointsItem leg = item as BetweenTurningpointsItem;
				if (leg != null && leg.Leg == services.CourseGuard.Course)
				{
					list.EnsureVisible(leg);
					break;
				}
			}
		}

		void OnSelectedJourneyChanged(object sender, RouteChangeEventArgs e)
		{
		}

		void menuSpecifyAlternate_Click(object sender, EventArgs e)
		{
			// The finder is limited to airfields. Cancelling leaves any existing alternate
			// unchanged, and a pick replaces it with a leg starting at the chosen position at sea
			// level.
			using (WaypointFinder finder = new WaypointFinder(dataManager.WaypointManager, environment.PostCodeSearch))
			{
				finder.EnableAirfieldMode();
				if (finder.ShowDialog(this) != DialogResult.OK)
					return;

				trip.SelectedJourney.Alternate = new RhumbLineLeg(new Turningpoint(finder.SelectedWaypointPosition), VerticalPosition.SeaLevel);
			}
		}

		void menuReverse_Click(object sender, EventArgs e)
		{
			trip.SelectedJourney.Reverse();
		}

#pragma warning disable 1591

		/// <summary>
		/// Adds a waypoint after the last one. With no legs, picking the start's own position would
		/// make a start-to-start leg, so a round-trip notice is shown and an intermediate point is
		/// asked for first. The result is start, intermediate, start. Cancelling that second finder
		/// adds nothing at all, not even the first pick.
		/// </summary>
		public void AppendWaypoint()
		{
			using (WaypointFinder finder = new WaypointFinder(dataManager.WaypointManager, environment.PostCodeSearch))
			{
				if (finder.ShowDialog(this) != DialogResult.OK)
					return;

				if (trip.SelectedJourney.Legs.Count == 0 && trip.SelectedJourney.Start.Position == finder.SelectedWaypointPosition)
				{
					MessageBox.Show(
						LanguageStrings.NoticeRoundTrip,
						ApplicationEnvironment.ProductName,
						MessageBoxButtons.OK,
						MessageBoxIcon.Information,
						MessageBoxDefaultButton.Button1);
					using (WaypointFinder intermediateFinder = new WaypointFinder(dataManager.WaypointManager, environment.PostCodeSearch))
					{
						if (intermediateFinder.ShowDialog(this) != DialogResult.OK)
							return;
						trip.SelectedJourney.AddTurningpoint(intermediateFinder.SelectedWaypointPosition);
					}
				}

				// The chosen point is appended after any intermediate point added above.
				trip.SelectedJourney.AddTurningpoint(finder.SelectedWaypointPosition);
			}
		}

		public void RemoveWaypoint(Turningpoint turningpoint)
		{
			trip.SelectedJourney.DeleteTurningpoint(turningpoint, false);
		}

		/// <summary>
		/// Called with the clicked leg's index in Legs, so the new leg is inserted at that
		/// position. For example, Insert on the second leg inserts at index 1, before that leg.
		/// Cancelling the finder changes nothing.
		/// </summary>
		void InsertWaypoint(int index)
		{
			using (WaypointFinder finder = new WaypointFinder(dataManager.WaypointManager, environment.PostCodeSearch))
			{
				if (finder.ShowDialog(this) != DialogResult.OK)
					return;

				trip.SelectedJourney.Legs.Insert(index, new RhumbLineLeg(new Turningpoint(finder.SelectedWaypointPosition)));
			}
		}

#pragma warning restore 1591

		/// <summary>
		/// A waypoint counts as having further information when its extended text spans more than
		/// one line, that is, when it contains a CRLF.
		/// </summary>
		internal bool DoesWaypointHaveFurtherInformation(Waypoint waypoint)
		{
			string info = waypoint.ToString(EntityInformationFormattingType.Extended, dataManager);
			return info.IndexOf("\r\n") != -1;
		}

		internal void DisplayWaypointInformation(Waypoint waypoint)
		{
			// Aerodromes open the modal approach information window instead of the inline message.
			Aerodrome aerodrome = waypoint as Aerodrome;
			if (aerodrome != null)
			{
				using (ApproachInfoWindow info = new ApproachInfoWindow(dataManager, aerodrome, services.GpsServices, services.NavigationData, services.ExtendedCentrelinePlotter, options.AircraftDisplayOptions, tafMetarContainer, notamDownloadManager))
					info.ShowDialog(this);
				return;
			}

			string text = waypoint.ToString(EntityInformationFormattingType.Extended, dataManager);
			string furtherInfo = string.Empty;

			// The first line becomes the message text and the rest becomes the further
			// information. For example, "A\r\nB\r\nC" gives "A" and "B\r\nC".
			if (text.IndexOf("\r\n") != -1)
			{
				furtherInfo = text.Substring(text.IndexOf("\r\n") + 2);
				text = text.Substring(0, text.IndexOf("\r\n"));
			}

			MessageControl controlInfo = new MessageControl(text, furtherInfo, Color.Orange, Color.White);
			
			// The message control is added on top of this window's controls, and LayoutMessages
			// then positions every message control the window holds.
			Controls.Add(controlInfo);
			controlInfo.BringToFront();

			LayoutMessages();
		}

		void LayoutMessages()
		{
			MessageControl.LayoutMessageControls(this);
		}

		#region InitializeComponent

		/// <summary>
		/// Sets the base size, name and title; it runs before the constructor adds the list.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// frmRoute
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.Name = "frmRoute";
			this.Size = new System.Drawing.Size(240, 320);
			this.Title = "Route";
			this.ResumeLayout(false);

		}

		#endregion


		/// <summary>
		/// Row for a single leg. In editing mode it shows an Insert button, and in flying mode it
		/// shows larger text. In both modes it shows distance and track, and it draws a progress
		/// background when its leg is the current course while flying.
		/// </summary>
		class BetweenTurningpointsItem : SimpleListItem
		{
			/// <summary>
			/// Gradient used for the progress bar, shared by every instance and built once by the
			/// static constructor.
			/// </summary>
			static Bitmap progressForegroundBitmap;

			RouteEditorWindow window;
			RhumbLineLeg leg;
			Rectangle buttonBounds;
			RouteEditorDisplayMode displayMode;

			static BetweenTurningpointsItem()
			{
				Color color = Color.FromArgb(76, 255, 0);
				// The two colours are the same base colour blended 70% and 60% toward white, which
				// gives a lighter bar than the border drawn in FillCourseProgressBackground.
				progressForegroundBitmap = ColorUtility.CreateLinearGradientBitmap(30, false,
					ColorUtility.InterpolateColors(color, Color.White, 0.7f),
					ColorUtility.InterpolateColors(color, Color.White, 0.6f));
			}

			public BetweenTurningpointsItem(RouteEditorWindow window, RhumbLineLeg leg, RouteEditorDisplayMode displayMode)
			{
				this.window = window;
				this.leg = leg;
				this.displayMode = displayMode;
			}

			public RhumbLineLeg Leg
			{
				get { return leg; }
			}

			/// <summary>
			/// Editing rows match the minimum button height plus four scaled pixels. Flying rows
			/// use the sample text height times 1.2, plus four scaled pixels; for example, text 20
			/// high gives 24 + 4 = 28 when ScaleInt(4) is 4.
			/// </summary>
			public override Size Measure(Graphics graphics, int availableWidth)
			{
				if (displayMode == RouteEditorDisplayMode.Editing)
					return new Size(0, SkdColorButton.MinimumButtonSize.Height + ScaledRendering.ScaleInt(4));

				using (Font font = CreateLargeFont())
				{
					Size size = IndependentText.MeasureText(graphics, "AaBbCc", font, TextFormattingInformation.LeftCentreTextFormat);
					size.Height = (int)(size.Height * 1.2);
					size.Height += ScaledRendering.ScaleInt(4);
					return size;
				}
			}

			public override void Draw(DrawingContext context, Rectangle bounds)
			{
				// The progress background depends only on this leg being the current course while
				// flying, not on the display mode.
				if (window.services.CourseGuard.Course == leg && window.services.SituationService.IsFlying)
				{
					FillCourseProgressBackground(context.Graphics, bounds);
				}

				bounds.Inflate(0, -ScaledRendering.ScaleInt(2));

				using (Font font = FontSizing.CreateButtonFont(FontSizing.NormalFontType.Medium, FontStyle.Regular))
				using (Font largeFont = FontSizing.CreateReadingFont(FontSizing.NormalFontType.Large, FontStyle.Regular))
				{
					if (displayMode == RouteEditorDisplayMode.Editing)
					{
						Size buttonSize = SkdColorButton.GetButtonSize(context.Graphics, "Insert", font);
						// The button rectangle is kept so ProcessMouseDown hit-tests where the
						// button was last drawn; in flying mode it is Empty, so no point ever hits
						// it.
						buttonBounds = new Rectangle(bounds.Right - buttonSize.Width, bounds.Y, buttonSize.Width, bounds.Height);
						SkdColorButton.DrawGrayButton(context.Graphics, buttonBounds, "Insert", font);
						bounds.Width -= buttonSize.Width + ScaledRendering.ScaleInt(4);
					}
					else
					{
						buttonBounds = Rectangle.Empty;
					}

					// Leaves an empty left indent of 1.5 times the row height, for example 36
					// pixels for a 24-pixel row, and nothing is drawn in it.
					int checkboxSize = (int)(bounds.Height * 1.5);
					bounds.X += checkboxSize;
					bounds.Width -= checkboxSize;

					// Display Dst and Trk

					double trueCourse = window.options.InstrumentOptions.TrackDisplayType == TrackDisplayType.DegreesMagnetic ? leg.Journey.GetRouteSimpleData(leg).MagneticTrack : leg.Track;
					// In magnetic display mode the track above is the journey's magnetic track for
					// this leg and the suffix is " M"; otherwise it is leg.Track with " T".
					string suffix = window.options.InstrumentOptions.TrackDisplayType == TrackDisplayType.DegreesMagnetic ? " M" : " T";

					string text =
						"Dst " + FormattingOptions.Default.FormatDistance(leg.Distance, false) +
						", Trk " + FormattingOptions.Default.FormatAngle(trueCourse, false) + suffix;

					Size textSize = IndependentText.MeasureText(context.Graphics, text, largeFont, TextFormattingInformation.LeftCentreTextFormat);
					IndependentText.DrawText(context.Graphics, text, largeFont, bounds, TextFormattingInformation.LeftCentreTextFormat, Color.DarkGreen);
				}
			}

			/// <summary>
			/// Widens the row by half the list's horizontal padding on each side, fills it with a
			/// pale blend of the base colour, draws the progress bar and outlines it. The progress
			/// value is used as a fraction of the width: 0.25 on a 200-pixel row fills 50 pixels.
			/// NaN, zero or negative progress draws no bar.
			/// </summary>
			void FillCourseProgressBackground(Graphics graphics, Rectangle bounds)
			{
				bounds.Inflate(parent.HorizontalPadding / 2, 0);
				Color baseColor = Color.FromArgb(76, 255, 0);
				using (Brush brush = new SolidBrush(ColorUtility.InterpolateColors(baseColor, Color.White, 0.9f)))
				{
					graphics.FillRectangle(brush, bounds);
				}

				float progress = LivePlogPreparation.GetRouteProgressPercentage(leg, window.services.NavigationData, 10);
				if (!float.IsNaN(progress) && progress > 0)
				{
					ColorUtility.DrawGradient(graphics, progressForegroundBitmap, new Rectangle(
						bounds.X, bounds.Y, (int)(bounds.Width * progress), bounds.Height));
				}

				using (Pen pen = new Pen(ColorUtility.InterpolateColors(baseColor, Color.White, 0.3f), 1 * ScaledRendering.Scale))
				{
					graphics.DrawRectangle(pen, bounds);
				}
			}

			/// <summary>
			/// A tap on the Insert button opens the finder to insert a leg at this leg's position;
			/// other taps go to the base item.
			/// </summary>
			protected internal override bool ProcessMouseDown(Point point)
			{
				if (buttonBounds.Contains(point))
				{
					SkdButtonBase.PlayActivationSound();
					window.InsertWaypoint(leg.Journey.Legs.IndexOf(leg));

					return true;
				}

				return base.ProcessMouseDown(point);
			}
		}

		/// <summary>
		/// Row for a single turning point. It shows a waypoint icon and name, a Remove button in
		/// editing mode, and departure or arrival times while flying.
		/// </summary>
		class TurningpointRouteItem : SimpleListItem
		{
			RouteEditorWindow window;
			Turningpoint turningpoint;
			Rectangle buttonBounds;
			RouteEditorDisplayMode displayMode;

			Rectangle waypointBounds;
			Waypoint waypoint;
			bool waypointHasFurtherInformation;

			public TurningpointRouteItem(RouteEditorWindow window, Turningpoint turningpoint, RouteEditorDisplayMode displayMode)
			{
				this.window = window;
				this.turningpoint = turningpoint;
				this.displayMode = displayMode;
				// The waypoint is resolved once, here. When it is null, the row shows the
				// formatted position in gray, draws no icon and never opens details.
				waypoint = window.dataManager.WaypointManager.ResolveOrFindCloseWaypoint(turningpoint.Position);
				waypointHasFurtherInformation = waypoint != null && window.DoesWaypointHaveFurtherInformation(waypoint);
			}

			public override Size Measure(Graphics graphics, int availableWidth)
			{
				if (displayMode == RouteEditorDisplayMode.Editing)
					return new Size(0, SkdColorButton.MinimumButtonSize.Height + ScaledRendering.ScaleInt(4));

				using (Font font = FontSizing.CreateReadingFont(FontSizing.NormalFontType.ExtraLarge, FontStyle.Regular))
				{
					Size size = IndependentText.MeasureText(graphics, "AaBbCc", font, TextFormattingInformation.LeftCentreTextFormat);
					size.Height = (int)(size.Height * 1.1);
					size.Height += ScaledRendering.ScaleInt(4);
					return size;
				}
			}

			public override void Draw(DrawingContext context, Rectangle bounds)
			{
				Graphics graphics = context.Graphics;

				// The alternate's destination row is tinted, with orange blended 80% toward white.
				if (turningpoint.Journey != null && turningpoint.Journey.HasAlternate && turningpoint.Journey.Alternate.Finish == turningpoint)
				{
					using (Brush brush = new SolidBrush(ColorUtility.InterpolateColors(Color.Orange, Color.White, 0.8f)))
					{
						graphics.FillRectangle(brush, bounds);
					}
				}

				bounds.Inflate(0, -ScaledRendering.ScaleInt(2));

				using (Font buttonFont = FontSizing.CreateButtonFont(FontSizing.NormalFontType.Medium, FontStyle.Regular))
				using (Font normalFont = CreateNormalFont())
				{
					if (displayMode == RouteEditorDisplayMode.Editing)
					{
						Size buttonSize = SkdColorButton.GetButtonSize(graphics, "Remove", buttonFont);
						buttonBounds = new Rectangle(bounds.Right - buttonSize.Width, bounds.Y, buttonSize.Width, bounds.Height);
						SkdColorButton.DrawGrayButton(graphics, buttonBounds, "Remove", buttonFont);
						bounds.Width -= buttonSize.Width + ScaledRendering.ScaleInt(4);
					}
					else
					{
						buttonBounds = Rectangle.Empty;
					}

					// The icon is a square with the row's height, and its space is reserved even
					// when no waypoint was found.
					int iconSize = bounds.Height;
					Rectangle iconBounds = new Rectangle(bounds.X, bounds.Y + bounds.Height / 2 - iconSize / 2, iconSize, iconSize);
					if (waypoint != null)
					{
						SpotEntityRendering.DrawWaypointIcon(context, waypoint, iconBounds);
					}

					bounds.X += iconSize + ScaledRendering.ScaleInt(2);
					bounds.Width -= iconSize + ScaledRendering.ScaleInt(2);

					using (Font largeFont = FontSizing.CreateReadingFont(FontSizing.NormalFontType.ExtraLarge, waypointHasFurtherInformation ? FontStyle.Bold | FontStyle.Underline : FontStyle.Bold))
					{
						string text = FormattingOptions.Default.FormatPosition(turningpoint.Position);
						Color color = Color.Gray;
						if (waypoint != null)
						{
							PelroZoLabel label = ChartRenderer.Current.CreateEntityLabel(waypoint);
							text = label.Text;
							// The label's own colour is kept only when it is dark, with an HSV
							// value below 128; lighter colours are replaced with black.
							if (ColorUtility.ColorToHsv(label.ForeColor).Value < 128)
							{
								color = label.ForeColor;
							}
							else
							{
								color = Color.Black;
							}
						}

						// The name is capped at 60% of the remaining width; for example, 150
						// pixels left allows at most 90.
						int maxWidth = (int)(bounds.Width * 0.6);
						Size textSize = IndependentText.MeasureText(graphics, text, largeFont, TextFormattingInformation.LeftCentreTextFormat);
						textSize.Width = Math.Min(textSize.Width, maxWidth);
						waypointBounds = new Rectangle(bounds.X, bounds.Y, textSize.Width, bounds.Height);
						IndependentText.DrawText(graphics, text, largeFont, waypointBounds, TextFormattingInformation.LeftCentreTextFormat, color);

						// The tap area is widened back to include the icon, so a tap on either the
						// icon or the name opens the details.
						waypointBounds = new Rectangle(iconBounds.X, bounds.Y, waypointBounds.Right - iconBounds.X, bounds.Height);

						// What remains to the right of the name is the space for the time text.
						bounds.X += textSize.Width + ScaledRendering.ScaleInt(6);
						bounds.Width -= textSize.Width + ScaledRendering.ScaleInt(6);
					}

					if(window.services.SituationService.IsFlying)
						DrawEtaOrAta(graphics, bounds, normalFont);
				}
			}

			/// <summary>
			/// Picks the time to show. A point with no leg finishing at it can show DEP with the
			/// last takeoff time, when that flight started within 2.5 of it, in the units returned
			/// by GreatCircle.CalculateDistance. Otherwise, the final point can show ATA with the
			/// landing time. Other points show ETA at or after the current course leg, and ATA
			/// before it.
			/// </summary>
			void DrawEtaOrAta(Graphics graphics, Rectangle bounds, Font normalFont)
			{

				DateTime ata;
				if (turningpoint.RouteFinishingAt == null)
				{
					if (window.services.JourneyLogger.LastFlight != null && GreatCircle.CalculateDistance(window.services.JourneyLogger.LastFlight.StartPosition, turningpoint.Position) <= 2.5)
					{
						ata = window.services.JourneyLogger.LastFlight.TakeoffTime;
						IndependentText.DrawText(graphics, "DEP " + FormattingOptions.Default.FormatTime(ata, true), normalFont, bounds, TextFormattingInformation.RightCentreTextFormat, Color.Black);
					}
					return;
				}

				if (turningpoint == turningpoint.Journey.Legs[turningpoint.Journey.Legs.Count - 1].Finish &&
					window.services.JourneyLogger.LastFlight != null && window.services.JourneyLogger.LastFlight.LandingTime != DateTime.MinValue &&
					GreatCircle.CalculateDistance(window.services.JourneyLogger.LastFlight.LastPosition, turningpoint.Position) <= 2.5)
				{
					ata = window.services.JourneyLogger.LastFlight.LandingTime;
					IndependentText.DrawText(graphics, "ATA " + FormattingOptions.Default.FormatTime(ata, true), normalFont, bounds, TextFormattingInformation.RightCentreTextFormat, Color.Black);
					return;
				}

				if (window.services.CourseGuard.Course == null)
				{
					return;
				}

				Journey journey = turningpoint.RouteFinishingAt.Journey;

				// Without a current course leg in this journey there is no reference point for ETA
				// or ATA, so nothing is drawn.
				int courseIndex = journey.Legs.IndexOf(window.services.CourseGuard.Course);
				if (courseIndex == -1)
				{
					return;
				}

				int thisIndex = journey.Legs.IndexOf(turningpoint.RouteFinishingAt);
				// For example, with the course on leg 2, leg 3 and leg 2 get an ETA, while leg 1
				// gets the ATA that CourseGuard recorded.
				if (thisIndex >= courseIndex)
				{
					FutureWaypointArrivalDetails[] eta = TimeInstrument.GetEstimatedTimesOfArrival(journey, window.services.NavigationData, window.services.CourseGuard);
					// The estimates are indexed like Legs; a missing array or a zero time means
					// there is no estimate to show.
					if (eta == null || eta[thisIndex].Time == TimeSpan.Zero)
					{
						return;
					}
					// The estimate is a remaining time, so it is added to the current UTC time to
					// give a clock time; the remaining distance is drawn on the left.
					DateTime etaDateTime = DateTime.UtcNow + eta[thisIndex].Time;
					IndependentText.DrawText(graphics, "ETA " + FormattingOptions.Default.FormatTime(etaDateTime, true), normalFont, bounds, TextFormattingInformation.RightCentreTextFormat, Color.FromArgb(92, 92, 92));
					IndependentText.DrawText(graphics, FormattingOptions.Default.FormatDistance(eta[thisIndex].Distance), normalFont, bounds, TextFormattingInformation.LeftCentreTextFormat, Color.DarkBlue);
				}
				else
				{
					ata = window.services.CourseGuard.GetAta(turningpoint.RouteFinishingAt);
					// MinValue means CourseGuard has no arrival recorded for this leg, so nothing
					// is drawn.
					if (ata == DateTime.MinValue)
					{
						return;
					}

					IndependentText.DrawText(graphics, "ATA " + FormattingOptions.Default.FormatTime(ata, true), normalFont, bounds, TextFormattingInformation.RightCentreTextFormat, Color.Black);
				}
			}

			/// <summary>
			/// The Remove button is checked first. The icon and name open details only when further
			/// information exists, and other taps go to the base item.
			/// </summary>
			protected internal override bool ProcessMouseDown(Point point)
			{
				if (buttonBounds.Contains(point))
				{
					SkdButtonBase.PlayActivationSound();
					window.RemoveWaypoint(turningpoint);
					return true;
				}

				if (waypointBounds.Contains(point) && waypointHasFurtherInformation)
				{
					SkdButtonBase.PlayActivationSound();
					window.DisplayWaypointInformation(waypoint);
					return true;
				}

				return base.ProcessMouseDown(point);
			}
		}

		/// <summary>
		/// Base for button-only rows. The height is 1.8 times the sample text height, and never
		/// less than the minimum button height plus four scaled pixels.
		/// </summary>
		class ClickableRouteItem : SimpleListItem
		{
			protected ClickableRouteItem()
			{
			}

			public override Size Measure(Graphics graphics, int availableWidth)
			{
				using (Font font = CreateNormalFont())
				{
					Size size = IndependentText.MeasureText(graphics, "aBcDeFg", font, TextFormattingInformation.LeftCentreTextFormat);
					size.Height = (int)(size.Height * 1.8);
					size.Height = Math.Max(size.Height, SkdColorButton.MinimumButtonSize.Height + ScaledRendering.ScaleInt(4));
					return size;
				}
			}
		}

		/// <summary>
		/// Row that holds a single right-aligned gray button with the given caption; a tap on it
		/// calls AppendWaypoint.
		/// </summary>
		class AddWaypointItem : ClickableRouteItem
		{
			string text;
			RouteEditorWindow window;
			Rectangle buttonBounds;

			public AddWaypointItem(RouteEditorWindow window, string text)
			{
				this.window = window;
				this.text = text;
			}

			public override void Draw(DrawingContext context, Rectangle bounds)
			{
				Graphics graphics = context.Graphics;

				bounds.Inflate(-ScaledRendering.ScaleInt(2), -ScaledRendering.ScaleInt(2));

				using (Font font = FontSizing.CreateButtonFont(FontSizing.NormalFontType.Medium, FontStyle.Regular))
				{
					Size buttonSize = SkdColorButton.GetButtonSize(graphics, text, font);
					// The bounds are kept for hit-testing in ProcessMouseDown and are updated on
					// each draw.
					buttonBounds = new Rectangle(bounds.Right - buttonSize.Width, bounds.Y, buttonSize.Width, bounds.Height);
					SkdColorButton.DrawGrayButton(graphics, buttonBounds, text, font);
				}
			}

			protected internal override bool ProcessMouseDown(Point point)
			{
				if (buttonBounds.Contains(point))
				{
					SkdButtonBase.PlayActivationSound();
					window.AppendWaypoint();
					return true;
				}

				return base.ProcessMouseDown(point);
			}
		}

		/// <summary>
		/// Chosen once per row when the row is built, and controls both the row height and whether
		/// Insert and Remove buttons appear.
		/// </summary>
		enum RouteEditorDisplayMode
		{
			Editing,
			Flying
		}
	}

}
