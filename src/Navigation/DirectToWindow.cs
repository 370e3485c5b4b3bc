/*
 * Shows a modal list of aerodromes the trip can be routed straight to, and routes the trip to
 * whichever one the user picks. With fewer than three characters of search text, the list holds
 * the route-direct targets from the navigation services, filtered by the runway options. With
 * three or more characters, it holds the aerodromes returned by a waypoint search. Text edits and
 * waypoint changes restart a 500 ms timer, so a search runs once after input settles, and each
 * search sorts its rows by great-circle distance from the current position. Picking a row with OK,
 * or a waypoint through the Find dialog, calls RouteDirect and closes with DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;

namespace Garvelix.PelroZo.Navigation
{
	internal class DirectToWindow : ScaledUIControl
	{
		private Trip trip;
		private NavigationServices navigationServices;
		private WaypointManager waypointManager;
		private PostCodeSearch postcodeSearch;
		private SkdButtonBase okButton;
		private SkdButtonBase findButton;
		private SimpleList list;
		private NavigationOptions navigationOptions;
		private IContainer components;
		private InputTextBox txtSearch;
		private System.Windows.Forms.Timer tmrSearch;
		private Panel panel1;

		public DirectToWindow(Trip trip, NavigationServices navigationServices, WaypointManager waypointManager, PostCodeSearch postcodeSearch, NavigationOptions navigationOptions)
		{
			this.trip = trip;
			this.navigationServices = navigationServices;
			this.waypointManager = waypointManager;
			this.postcodeSearch = postcodeSearch;
			this.navigationOptions = navigationOptions;

			// Dispose removes this handler; without that, the waypoint manager would keep a
			// reference to the closed window and keep calling it.
			waypointManager.WaypointsChanged += OnWaypointsChanged;

			InitializeComponent();

			okButton = SkdColorButton.CreateGreen(LanguageStrings.ButtonOK);
			// OK starts disabled and is enabled only once a list row is selected.
			okButton.Enabled = false;
			okButton.Activate += OnOkButtonActivate;

			findButton = SkdColorButton.CreateBlue(LanguageStrings.ButtonFind);
			findButton.Activate += OnFindButtonActivate;

			Buttons.AddRange(new SkdButtonBase[] { okButton, findButton });

			list = new SimpleList();
			list.Dock = DockStyle.Fill;
			list.SupportsSelection = true;
			list.SelectedIndexChanged += OnListSelectedIndexChanged;
			this.Controls.Add(list);
			// WinForms docks the front-most control last, so bringing the Fill-docked list forward
			// makes it take only the space left below the Top-docked search box and panel.
			list.BringToFront();
		}

		void OnListSelectedIndexChanged(object sender, EventArgs e)
		{
			// Any selected row enables OK, including the single message row shown when a search
			// finds nothing; OnOkButtonActivate ignores rows that are not airfields.
			this.okButton.Enabled = (list.SelectedItem != null);
		}

		private void OnOkButtonActivate(object sender, EventArgs e)
		{
			// The cast yields null for a message row, so OK does nothing in that case.
			DirectToAirfieldItem item = list.SelectedItem as DirectToAirfieldItem;
			if (item != null)
			{
				SelectAirfield(item.Airfield);
			}
		}

		private void OnFindButtonActivate(object sender, EventArgs e)
		{
			// Cancelling the finder returns without routing and leaves this window open.
			using ( WaypointFinder finder = new WaypointFinder(waypointManager, postcodeSearch) )
			{
				if (finder.ShowDialog(this) != DialogResult.OK)
				{
					return;
				}

				navigationServices.RouteDirect(trip, finder.SelectedWaypointPosition);
				this.DialogResult = DialogResult.OK;
			}
		}

		/// <summary>
		/// Routing is done inside the window's own handlers, so the caller only needs the modal
		/// call to finish.
		/// </summary>
		public static void ShowShell(ApplicationEnvironment environment)
		{
			using ( DirectToWindow window = new DirectToWindow(environment.Trip, environment.InFlightServices, environment.DataManager.WaypointManager, environment.PostCodeSearch, environment.Options.NavigationOptions) )
			{
				if (window.ShowDialog(environment.Interface) != DialogResult.OK)
				{
					return;
				}
			}
		}

		/// <summary>
		/// One list row, split across its width: the icon and name take the left half, the distance
		/// and compass point take the next fifth, and a runway-length badge fills the last 30%.
		/// </summary>
		private class DirectToAirfieldItem : SimpleListItem
		{
			private DirectToWindow window;
			private EarthPosition currentPosition;
			private Aerodrome airfield;
			/// <summary>
			/// Filled lazily on first Draw from the position captured at construction, so it does
			/// not follow later aircraft movement.
			/// </summary>
			private string relativePosition;

			public DirectToAirfieldItem(DirectToWindow window, EarthPosition currentPosition, Aerodrome airfield)
			{
				this.window = window;
				this.currentPosition = currentPosition;
				this.airfield = airfield;
			}

			/// <summary>
			/// Packs two enum values into one number; for example, traffic type 2 and ownership 3
			/// give 203.
			/// </summary>
			private static int GetAirfieldKey(AirfieldPrimaryTrafficType trafficType, AirfieldOwnership type)
			{
				return ((int) trafficType) * 100 + (int) type;
			}

			public Aerodrome Airfield
			{
				get { return airfield; }
			}

			private Font CreateAirfieldFont()
			{
				return FontSizing.CreateReadingFont(FontSizing.NormalFontType.Large, FontStyle.Bold);
			}

			public override Size Measure(Graphics graphics, int availableWidth)
			{
				using (Font font = CreateAirfieldFont())
				{
					Size measure = IndependentText.MeasureText(graphics, airfield.Name, font, TextFormattingInformation.LeftCentreTextFormat);

					int height = measure.Height;
					// The row is 2.1 times the bold name height (20 px gives 42), but never
					// shorter than the minimum button height plus 4 scaled pixels.
					height = (int) (height * 2.1);
					height = Math.Max(height, SkdColorButton.MinimumButtonSize.Height + ScaledRendering.ScaleInt(4));
					return new Size(0, height);
				}
			}

			public override void Draw(DrawingContext context, Rectangle bounds)
			{
				Graphics g = context.Graphics;
				using (Font normalFont = CreateNormalFont())
				{
					int nameWidth = (int)(bounds.Width * 0.5);

					ChartRenderer.Current.CreateEntityLabel(airfield);
					Rectangle labelBounds = new Rectangle(bounds.X, bounds.Y, nameWidth - ScaledRendering.ScaleInt(4), bounds.Height);

					// The marker is 90% of the row height and centred vertically, and the name
					// label is then shifted right by the marker's width.
					int markerSize = (int)(bounds.Height * 0.9);
					DrawingContext markerContext = new DrawingContext(g, null);
					SpotEntityRendering.DrawWaypointIcon(markerContext, airfield, Rectangle.Round(new RectangleF(labelBounds.X, labelBounds.Y+(labelBounds.Height/2) - markerSize/2, markerSize, markerSize)));
					labelBounds.X += markerSize;
					labelBounds.Width -= markerSize;

					Color textColor = ChartRenderer.Current.CreateEntityLabel(airfield).ForeColor;
					// Chart label colours with an HSV value of 160 or more are drawn black
					// instead, so light label colours stay readable in the list.
					if (ColorUtility.ColorToHsv(textColor).Value >= 160)
					{
						textColor = Color.Black;
					}
					using (Font font = CreateAirfieldFont())
					{
						DrawForegroundText(g, airfield.Name, font, labelBounds, TextFormattingInformation.LeftCentreTextFormat, textColor);
					}


					if (relativePosition == null)
					{
						relativePosition = FormattingOptions.Default.FormatDistance(GreatCircle.CalculateDistance(currentPosition, airfield.Position)) + " " +
						                   BearingUtilities.GetCompassPoint(GreatCircle.CalculateHeading(currentPosition, airfield.Position));
					}
					int distanceWidth = (int) (bounds.Width*0.2);
					{
						Rectangle  distanceBounds = new Rectangle(bounds.X + nameWidth, bounds.Y, distanceWidth - ScaledRendering.ScaleInt(4), bounds.Height);
						DrawForegroundText(g, relativePosition, normalFont, distanceBounds, TextFormattingInformation.LeftCentreTextFormat, Color.Black);
					}

					string lengthString = (airfield.LongestRunway == null) ? "Unknown" : airfield.LongestRunway.Length.ToString("n0") + " m";
					int lengthWidth = (int) (bounds.Width*0.3);
					{
						if (airfield.LongestRunway != null)
						{
							Color back, fore, light;
							AirfieldDetailRendering.GetRunwayColors(airfield.LongestRunway.SurfaceType, out back, out fore, out light);

							Size runwaySize = IndependentText.MeasureText(g, lengthString, normalFont, TextFormattingInformation.LeftCentreTextFormat);
							runwaySize.Width += ScaledRendering.ScaleInt(6);
							runwaySize.Height += ScaledRendering.ScaleInt(6);
							// The badge is the measured text plus 6 scaled pixels of padding,
							// centred vertically in the runway column, and 8 scaled pixels
							// narrower than that column; its fill, border and text colours come
							// from the runway surface type.
							Rectangle runwayBounds = new Rectangle(bounds.X + nameWidth + distanceWidth, bounds.Y + bounds.Height/2 - runwaySize.Height/2, lengthWidth - ScaledRendering.ScaleInt(8), runwaySize.Height);

							using (Brush backBrush = new SolidBrush(back))
							{
								g.FillRectangle(backBrush, runwayBounds);
							}
							using (Pen borderPen = new Pen(fore, ScaledRendering.ScaleInt(1)))
							{
								g.DrawRectangle(borderPen, runwayBounds);
							}

							using (TextFormattingInformation format = TextFormattingInformation.CreateFormattingInformation(false, false, StringAlignment.Center, StringAlignment.Center, true))
							{
								IndependentText.DrawText(g, lengthString, normalFont, runwayBounds, format, light);
							}
						}
					}
				}
			}
		}

		private void txtSearch_TextChanged(object sender, EventArgs e)
		{
			this.SearchText = txtSearch.Text;
		}

		private string searchText = string.Empty;
		/// <summary>
		/// The setter restarts the search timer only when the text actually changes.
		/// </summary>
		private string SearchText
		{
			get { return this.searchText; }
			set
			{
				if (value != this.searchText)
				{
					this.searchText = value;
					TriggerSearch();
				}
			}
		}

		protected internal override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			this.txtSearch.Font = FontSizing.CreateReadingFont(Drawing.FontSizing.NormalFontType.Large, FontStyle.Regular);

			// Runs an immediate search so the list is filled when the window opens, instead of
			// waiting for the timer.
			PerformSearch();
			list.Focus();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				waypointManager.WaypointsChanged -= OnWaypointsChanged;
				tmrSearch.Dispose();
			}
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void OnWaypointsChanged(object sender, EventArgs e)
		{
			TriggerSearch();
		}

		private void TriggerSearch()
		{
			// Turning the timer off and on again restarts its interval, so a burst of triggers
			// produces a single search 500 ms after the last one.
			this.tmrSearch.Enabled = false;
			this.tmrSearch.Enabled = true;
		}

		private void tmrSearch_Tick(object sender, EventArgs e)
		{
			PerformSearch();
		}

		private void PerformSearch()
		{
			// Stopping the timer here makes each trigger tick only once. While the position is
			// unknown, the list is left unchanged.
			tmrSearch.Enabled = false;
			if (navigationServices.NavigationData.Position == EarthPosition.Unknown)
			{
				return;
			}

			List<DirectToAirfieldItem> results = new List<DirectToAirfieldItem>();
			string emptyMessage;
			if (SearchText.Length >= 3)
			{
				foreach (Waypoint waypoint in waypointManager.Search(SearchText, true))
				{
					if (waypoint is Aerodrome)
					{
						results.Add(new DirectToAirfieldItem(this, navigationServices.NavigationData.Position, waypoint as Aerodrome));
					}
				}
				emptyMessage = "No results were found.";
			}
			else
			{
				// The filtering below applies only to this short-text branch; search results skip
				// the runway checks.
				List<Aerodrome> candidates = new List<Aerodrome>( navigationServices.GetRouteDirectTargets(trip.SelectedJourney, waypointManager) );
				foreach (Aerodrome candidate in candidates)
				{
					// Because && binds tighter than ||, a candidate passes if it has a runway at
					// least the minimum length, or if it has no runway and the option allows that;
					// with a minimum of 600, a 550 m runway is excluded.
					if (candidate.LongestRunway != null && candidate.LongestRunway.Length >= navigationOptions.MinimumDirectToRunwayLength
						||
						(candidate.LongestRunway == null && navigationOptions.DirectToIncludeNoRunways)
						)
					{
						results.Add(new DirectToAirfieldItem(this, navigationServices.NavigationData.Position, candidate));
					}
				}

				emptyMessage = "No airfields within 100 miles were found.";
			}

			if (results.Count == 0)
			{
				// An empty result becomes a single text row, so the user sees why the list is
				// blank.
				list.SetItems(new List<SimpleListItem>(new SimpleListItem[]{new TextListItem(emptyMessage)}));
			}
			else
			{
				double[] distances = new double[results.Count];
				DirectToAirfieldItem[] array = results.ToArray();

				for(int i=0; i<distances.Length; i++)
				{
					distances[i] = GreatCircle.CalculateDistance(this.navigationServices.NavigationData.Position, array[i].Airfield.Position);
				}

				// Array.Sort with keys reorders the items alongside their distances, putting the
				// nearest airfield first.
				Array.Sort<double, DirectToAirfieldItem>(distances, array);
				list.SetItems(new List<SimpleListItem>(array));
			}
		}

		public void SelectAirfield(Aerodrome airfield)
		{
			navigationServices.RouteDirect(trip, airfield.Position);

			// Setting DialogResult closes the modal window and makes ShowDialog return OK.
			this.DialogResult = DialogResult.OK;
		}

		private void mnuCancel_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// The 500 ms timer interval set here is the search delay used by TriggerSearch.
		/// </summary>
		private void InitializeComponent()
		{
			this.txtSearch = new Garvelix.PelroZo.UI.InputTextBox();
			this.tmrSearch = new System.Windows.Forms.Timer();
			this.panel1 = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// txtSearch
			// 
			this.txtSearch.Dock = System.Windows.Forms.DockStyle.Top;
			this.txtSearch.Location = new System.Drawing.Point( 0, 0 );
			this.txtSearch.Name = "txtSearch";
			this.txtSearch.Size = new System.Drawing.Size( 240, 21 );
			this.txtSearch.TabIndex = 1;
			this.txtSearch.TextChanged += new System.EventHandler( this.txtSearch_TextChanged );
			this.txtSearch.Visible = false;
			// 
			// tmrSearch
			// 
			this.tmrSearch.Interval = 500;
			this.tmrSearch.Tick += new System.EventHandler( this.tmrSearch_Tick );
			// 
			// panel1
			// 
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point( 0, 21 );
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size( 240, 4 );
			this.panel1.Visible = false;
			// 
			// DirectToWindow
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF( 96F, 96F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.Controls.Add( this.panel1 );
			this.Controls.Add( this.txtSearch );
			this.Name = "DirectToWindow";
			this.Size = new System.Drawing.Size( 240, 240 );
			this.Title = "Direct To";
			this.ResumeLayout( false );

		}
	}
}
