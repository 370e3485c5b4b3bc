/*
 * Builds a two-tab weather briefing control that lists every cached METAR and TAF, once as
 * decoded, drawn summary rows and once as plain bulletin text. The constructor subscribes to the
 * container's TAF and METAR cache events and to the aerodrome manager's change event. Each of
 * those events, and OnLoad, rebuilds both lists from scratch through PopulateList. The decoded
 * builders turn one bulletin into a title row followed by air, visibility, cloud and weather rows,
 * and each TAF change group gets its own header row. Every row type works out its height and
 * layout in Measure and reads those stored values back in Draw, so Measure has to run before Draw.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Garvelix.Aviation;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing {

	/// <summary>
	/// This control shows TAF and METAR data, both decoded and in the original format.
	/// </summary>
	internal class WeatherBriefing : ScaledUIControl {

		private ApplicationEnvironment environment;

		private Aviation.Managers.WaypointManager waypointManager;

		private TafMetarContainer tafMetarContainer;
		
		private SimpleList listDecoded;
		
		private SimpleList listRaw;
		
		private System.ComponentModel.IContainer components;
		
		private System.Windows.Forms.TabControl tabControl1;
		
		private System.Windows.Forms.TabPage tabPageDecoded;
		
		private System.Windows.Forms.TabPage tabPageRaw;
		
		private System.Windows.Forms.Panel panel1;

		/// <summary>
		/// InitializeComponent must run before the lists are added, because it creates the tab
		/// pages they are docked into. The lists start empty and are filled by PopulateList on load
		/// or on the next change event.
		/// </summary>
		public WeatherBriefing(TafMetarContainer tafMetarContainer, Aviation.Managers.WaypointManager waypointManager, ApplicationEnvironment environment) {
			this.tafMetarContainer = tafMetarContainer;
			this.waypointManager = waypointManager;
			this.environment = environment;

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			tafMetarContainer.TafCacheChanged += new EventHandler(OnDependentItemChanged);
			tafMetarContainer.MetarCacheChanged += new EventHandler(OnDependentItemChanged);
			waypointManager.AerodromeManager.EntitiesChanged += new EventHandler(OnDependentItemChanged);

			listDecoded = new SimpleList();

			listDecoded.Dock = System.Windows.Forms.DockStyle.Fill;
			tabPageDecoded.Controls.Add(listDecoded);

			listRaw = new SimpleList();

			listRaw.Dock = System.Windows.Forms.DockStyle.Fill;
			tabPageRaw.Controls.Add(listRaw);

			tabControl1.SelectedIndex = 0;
		}

		/// <summary>
		/// A new EventHandler over the same instance method compares equal to the one added in the
		/// constructor, so these lines remove the original subscriptions. Without them, the
		/// container and aerodrome manager would keep this control reachable and keep invoking
		/// PopulateList after disposal.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				tafMetarContainer.TafCacheChanged -= new EventHandler(OnDependentItemChanged);
				tafMetarContainer.MetarCacheChanged -= new EventHandler(OnDependentItemChanged);
				waypointManager.AerodromeManager.EntitiesChanged -= new EventHandler(OnDependentItemChanged);
			}

			if (disposing && (components != null)) {
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		#region Dependency handling
		/// <summary>
		/// Called when any of the data items this object depends on changes,
		/// causing the lists to be repopulated.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnDependentItemChanged(object sender, EventArgs e) {
			// Update the list items
			PopulateList();
		}
		#endregion

		/// <summary>
		/// Builds fresh item lists and hands them to the two controls, replacing whatever they
		/// showed before. METARs come before TAFs in both tabs, and each bulletin starts with its
		/// own title row.
		/// </summary>
		private void PopulateList() {
			List<SimpleListItem> itemsDecoded = new List<SimpleListItem>();
			List<SimpleListItem> itemsRaw = new List<SimpleListItem>();

			// Now going to process the METARs and TAFs
			foreach(Aviation.Weather.Metar metar in tafMetarContainer.AllCachedMetars) {
				PelroZo.Briefing.WeatherBriefing.AddDecodedMetarItems(itemsDecoded, metar, waypointManager);
				AddRawMetarItems(itemsRaw, metar);
			}

			foreach(Aviation.Weather.Taf taf in tafMetarContainer.AllCachedTafs) {
				PelroZo.Briefing.WeatherBriefing.AddDecodedTafItems(itemsDecoded, taf, waypointManager);
				AddRawTafItems(itemsRaw, taf);
			}
			// Insert dummy message if there are no items
			if(itemsDecoded.Count == 0) {
				// Every bulletin adds at least a title row to both lists, so the two lists are
				// empty in exactly the same case, when both caches are empty.
				itemsDecoded.Add(new TextListItem(
					"There are no bulletins to show in this list because no TAF and METAR data " +
					"has been loaded on the device. To load TAF and METAR data, perform a Sync operation from PelroZo Plan."
				));
			}

			// Insert dummy message if there are no items
			if(itemsRaw.Count == 0) {
				itemsRaw.Add(new TextListItem(
					"There are no bulletins to show in this list because no TAF and METAR data " +
					"has been loaded on the device. To load TAF and METAR data, perform a Sync operation from PelroZo Plan."
				));
			}

			// Update the lists
			listDecoded.SetItems(itemsDecoded);
			listRaw.SetItems(itemsRaw);
		}

		/// <summary>
		/// The raw tab shows the same title row as the decoded tab, followed by the bulletin's
		/// ToString text.
		/// </summary>
		private void AddRawTafItems(List<SimpleListItem> items, Aviation.Weather.Taf taf) {
			items.Add(new MetarTafTitleItem(waypointManager.AerodromeManager, taf));

			items.Add(new TextListItem(taf.ToString()));
		}

		/// <summary>
		/// The TAF itself is passed to AddTafPartItems first, so its main forecast conditions
		/// appear directly under the title. Each change group then follows as a header row plus its
		/// own condition rows.
		/// </summary>
		public static void AddDecodedTafItems(List<SimpleListItem> items, Aviation.Weather.Taf taf, Aviation.Managers.WaypointManager waypointManager) {
			items.Add(new MetarTafTitleItem(waypointManager.AerodromeManager, taf));

			AddTafPartItems(items, taf);

			foreach(Aviation.Weather.TafPart part in taf.Parts) {
				// Any part type other than Becoming is labelled Occasional.
				string heading =
					part.Type == Aviation.Weather.TafPartType.Becoming ? "Becoming " : "Occasional ";

				// The date is only included once a time reaches the day after the TAF starts. For
				// example, a TAF from the 12th at 18:00 has its cut-off at the 13th at 00:00, so a
				// group starting on the 13th at 02:00 shows date and time, while one starting on
				// the 12th at 21:00 shows only the time.
				if(part.FromDate >= taf.FromDate.Date.AddDays(1.0))
					heading += FormattingOptions.Default.FormatDateTime(part.FromDate, true);
				else
					heading += FormattingOptions.Default.FormatTime(part.FromDate, true);

				// DateTime.MaxValue marks a group with no end time, and then the range is left
				// open.
				if(part.ToDate != DateTime.MaxValue) {
					heading += " - ";
					if(part.ToDate >= taf.FromDate.Date.AddDays(1.0))
						heading += FormattingOptions.Default.FormatDateTime(part.ToDate, true);
					else
						heading += FormattingOptions.Default.FormatTime(part.ToDate, true);
				}
				// Groups below 100 get a chance suffix, and the two-digit format pads small
				// values, so 5 becomes "05% chance".
				if(part.Probability < 100)
					heading += " (" + part.Probability.ToString("00") + "% chance)";

				items.Add(new HeaderItem(heading));

				AddTafPartItems(items, part);
			}
		}

		/// <summary>
		/// Each row is added only when the data it shows is present, and a NaN pressure counts as
		/// not reported. Visibility uses only the prevailing value here, with empty directional and
		/// runway collections and no vertical visibility.
		/// </summary>
		private static void AddTafPartItems(List<SimpleListItem> items, Aviation.Weather.TafPart taf) {
			if(taf.Wind != null || taf.TemperatureInformation != null || !float.IsNaN(taf.Pressure))
				items.Add(new AirItem(taf.Wind, taf.TemperatureInformation, taf.Pressure));

			// Visibility
			if(taf.PrevailingVisibility != null)
				items.Add(new VisibilityItem(taf.PrevailingVisibility, new Aviation.Weather.VisibilityInformation[0], new Aviation.Weather.RunwayVisualRange[0], null));

			// Clouds
			if(taf.CloudLayers.Count != 0 || taf.CloudCoverage != Aviation.Weather.CloudCoverageDescription.None)
				items.Add(new CloudItem(taf.CloudLayers, taf.CloudCoverage));

			// Weather
			if(taf.Weather.Count != 0)
				items.Add(new WeatherItem(taf.Weather, taf.CloudLayers, taf.CloudCoverage));
		}

		/// <summary>
		/// The raw METAR entry uses the same title row as the decoded one and then the bulletin's
		/// ToString text.
		/// </summary>
		private void AddRawMetarItems(List<SimpleListItem> items, Aviation.Weather.Metar metar) {
			items.Add(new MetarTafTitleItem(waypointManager.AerodromeManager, metar));

			items.Add(new TextListItem(metar.ToString()));
		}

		/// <summary>
		/// Follows the same row order as AddTafPartItems, but pressure comes from Qnh and
		/// visibility uses all four METAR visibility sources.
		/// </summary>
		public static void AddDecodedMetarItems(List<SimpleListItem> items, Aviation.Weather.Metar metar, Aviation.Managers.WaypointManager waypointManager) {
			items.Add(new MetarTafTitleItem(waypointManager.AerodromeManager, metar));

			// Go through them in order
			// Wind and pressure
			if(metar.Wind != null || metar.TemperatureInformation != null || !float.IsNaN(metar.Qnh))
				items.Add(new AirItem(metar.Wind, metar.TemperatureInformation, metar.Qnh));

			// Visibility
			if(metar.PrevailingVisibility != null || metar.Visibility.Count != 0 ||
				metar.RunwayVisualRanges.Count != 0 || metar.VerticalVisibility != null)
			{
				// The visibility row is added if any one of the four sources has a value.
				items.Add(new VisibilityItem(
					metar.PrevailingVisibility, metar.Visibility, metar.RunwayVisualRanges, metar.VerticalVisibility
				));
			}

			// Clouds
			if(metar.CloudLayers.Count != 0 || metar.CloudCoverage != Aviation.Weather.CloudCoverageDescription.None)
				items.Add(new CloudItem(metar.CloudLayers, metar.CloudCoverage));

			// Weather
			if(metar.Weather.Count != 0)
				items.Add(new WeatherItem(metar.Weather, metar.CloudLayers, metar.CloudCoverage));
		}

		/// <summary>
		/// Fills both lists once the control loads, then puts the cursor back to the default.
		/// Further refreshes come only from the change events.
		/// </summary>
		protected internal override void OnLoad(EventArgs e) {
			base.OnLoad (e);

			PopulateList();

			Cursor.Current = Cursors.Default;
		}
		#region Weather related render items
		/// <summary>
		/// Draws the reported weather phenomena in a grid. The cloud layers and coverage are passed
		/// through to the grid drawing as well.
		/// </summary>
		private class WeatherItem : SimpleListItem {

			private ICollection<Aviation.Weather.WeatherInformation> weatherInformation;

			private IEnumerable<Aviation.Weather.CloudInformation> clouds;

			private Aviation.Weather.CloudCoverageDescription cloudCoverage;

			private int textHeight;

			private int bottomPadding;

			private int columns;

			private WeatherWarningOptions options = new WeatherWarningOptions();

			public WeatherItem(ICollection<Aviation.Weather.WeatherInformation> weatherInformation, IEnumerable<Aviation.Weather.CloudInformation> clouds, Aviation.Weather.CloudCoverageDescription cloudCoverage) {
				this.weatherInformation = weatherInformation;
				this.clouds = clouds;
				this.cloudCoverage = cloudCoverage;
			}

			/// <summary>
			/// Sizes the grid using a sample cloud string as the typical cell width. The text
			/// height, column count and padding stored here are used again by Draw.
			/// </summary>
			public override Size Measure(Graphics graphics, int availableWidth) {
				using(Font font = CreateNormalFont()) {
					Size size = Drawing.IndependentText.MeasureText(
						graphics, "Scattered at 9999", font, Drawing.TextFormattingInformation.LeftCentreTextFormat
					);

					textHeight = size.Height;

					// Uses three columns when the sample fits in a third of the width, otherwise
					// two.
					if(size.Width < availableWidth / 3)
						this.columns = 3;
					else
						this.columns = 2;
				}

				// We want a bit of padding between the items
				bottomPadding = Drawing.ScaledRendering.ScaleInt(4);

				// The row count rounds up and is never below one. For example, 4 entries in 3
				// columns give ceil(4/3) = 2 rows, and 0 entries still reserve 1 row.
				int rows = (int) Math.Ceiling(Math.Max(weatherInformation.Count, 1) / (double) columns);

				return new Size(0, textHeight * rows + bottomPadding);
			}

			/// <summary>
			/// Draw removes the padding reserved in Measure, so the grid is drawn above the gap.
			/// </summary>
			public override void Draw(Drawing.DrawingContext context, Rectangle bounds) {
				Graphics graphics = context.Graphics;

				bounds.Height -= bottomPadding;

				// Create the font
				using(Font font = CreateNormalFont()) {
					// Render the weather
					WeatherGridDrawing.DrawWeatherCell(
						graphics, bounds, font, Drawing.TextFormattingInformation.LeftCentreTextFormat, SystemColors.WindowText,
						this.weatherInformation, this.clouds, this.cloudCoverage, this.columns
					);
				}
			}
		}

		/// <summary>
		/// Draws the cloud layers and coverage in a grid.
		/// </summary>
		private class CloudItem : SimpleListItem {

			private ICollection<Aviation.Weather.CloudInformation> cloudLayers;
			
			private Aviation.Weather.CloudCoverageDescription cloudCoverage;

			private int bottomPadding;

			private int columns;

			private WeatherWarningOptions options = new WeatherWarningOptions();

			public CloudItem(ICollection<Aviation.Weather.CloudInformation> cloudLayers, Aviation.Weather.CloudCoverageDescription cloudCoverage) {
				this.cloudLayers = cloudLayers;
				this.cloudCoverage = cloudCoverage;
			}

			public override Size Measure(Graphics graphics, int availableWidth) {
				int textHeight;

				using(Font font = CreateNormalFont()) {
					Size size = Drawing.IndependentText.MeasureText(
						graphics, "Scattered at 9999", font, Drawing.TextFormattingInformation.LeftCentreTextFormat
					);

					// Adds a fixed 4 pixels to each row, which is not scaled, unlike
					// bottomPadding.
					textHeight = size.Height + 4;

					// Unlike WeatherItem, this can fall back to a single column when the sample is
					// wider than half the width.
					if(size.Width < availableWidth / 3)
						this.columns = 3;
					else if(size.Width < availableWidth / 2)
						this.columns = 2;
					else
						this.columns = 1;
				}

				// We want a bit of padding between the items
				bottomPadding = Drawing.ScaledRendering.ScaleInt(4);

				// For example, 5 layers in 2 columns give ceil(5/2) = 3 rows. With no layers, one
				// row is still reserved for the coverage.
				int rows = (int) Math.Ceiling(Math.Max(cloudLayers.Count, 1) / (double) columns);

				return new Size(0, textHeight * rows + bottomPadding);
			}

			public override void Draw(Drawing.DrawingContext context, Rectangle bounds) {
				Graphics graphics = context.Graphics;

				bounds.Height -= bottomPadding;

				// Create the font
				using(Font font = CreateNormalFont()) {
					// Render the clouds
					WeatherGridDrawing.DrawCloudCell(
						context, bounds, font, Drawing.TextFormattingInformation.LeftCentreTextFormat, SystemColors.WindowText,
						this.cloudLayers, this.cloudCoverage, this.columns, this.options
					);
				}
			}
		}

		/// <summary>
		/// Draws prevailing, directional, runway and vertical visibility together in one cell.
		/// </summary>
		private class VisibilityItem : SimpleListItem {

			private Aviation.Weather.VisibilityInformation prevailing;

			private ICollection<Aviation.Weather.VisibilityInformation> visibility;
			
			private ICollection<Aviation.Weather.RunwayVisualRange> rvrs;

			private Aviation.Weather.VerticalVisibility vertical;

			private int textHeight;

			private int bottomPadding;

			private WeatherWarningOptions options = new WeatherWarningOptions();

			public VisibilityItem(Aviation.Weather.VisibilityInformation prevailing, ICollection<Aviation.Weather.VisibilityInformation> visibility, ICollection<Aviation.Weather.RunwayVisualRange> rvrs, Aviation.Weather.VerticalVisibility vertical) {
				this.prevailing = prevailing;
				this.visibility = visibility;
				this.rvrs = rvrs;
				this.vertical = vertical;
			}

			/// <summary>
			/// The height is one line of the lowercase alphabet's height, or two lines when
			/// GetVisibilityItemCount reports more than one visibility element.
			/// </summary>
			public override Size Measure(Graphics graphics, int availableWidth) {
				using(Font font = CreateNormalFont()) {
					Size size = Drawing.IndependentText.MeasureText(
						graphics, "abcdefghijklmnopqrstuvwxyz", font, Drawing.TextFormattingInformation.LeftCentreTextFormat
					);

					textHeight = size.Height;
				}

				bottomPadding = Drawing.ScaledRendering.ScaleInt(4);

				if(WeatherGridDrawing.GetVisibilityItemCount(this.prevailing, this.visibility, this.rvrs, this.vertical) > 1)
					return new Size(0, textHeight * 2 + bottomPadding);
				else
					return new Size(0, textHeight + bottomPadding);
			}

			public override void Draw(Drawing.DrawingContext context, Rectangle bounds) {
				Graphics graphics = context.Graphics;

				bounds.Height -= bottomPadding;

				// Create the font
				using(Font font = CreateNormalFont()) {
					WeatherGridDrawing.DrawVisibilityCell(
						graphics, bounds, font, Drawing.TextFormattingInformation.LeftCentreTextFormat, SystemColors.WindowText,
						this.prevailing, this.visibility, this.rvrs, this.vertical, options
					);
				}
			}
		}
		#endregion

		// Used for showing the header for the becoming/occasionally headers for TAFs
		public class HeaderItem : SimpleListItem {
			private string text;

			public HeaderItem(string text) {
				this.text = text;
			}

			private Drawing.TextFormattingInformation CreateTextFormat() {
				return Drawing.TextFormattingInformation.CreateFormattingInformation(
					false, true, StringAlignment.Near, StringAlignment.Near, false
				);
			}

			private int textHeight;
			
			private int bottomPadding;

			/// <summary>
			/// The header is 1.2 times the wrapped text height, truncated to an int, plus scaled
			/// padding. The result is stored so Draw can size the text rectangle.
			/// </summary>
			public override Size Measure(Graphics graphics, int availableWidth) {
				using(Font font = CreateNormalFont())
				using(Drawing.TextFormattingInformation tfi = CreateTextFormat()) {
					textHeight = (int) (Drawing.IndependentText.MeasureText(graphics, text, font, availableWidth, tfi).Height * 1.2);
					this.bottomPadding = Drawing.ScaledRendering.ScaleInt(4);

					return new Size(0, textHeight + bottomPadding);
				}
			}

			public override void Draw(Drawing.DrawingContext context, Rectangle bounds) {
				Graphics graphics = context.Graphics;

				bounds.Height -= bottomPadding;

				// The grey band starts at x = 0 and spans the parent's full client width, rather
				// than only the item bounds. The white text still uses the item bounds.
				Rectangle rect = new Rectangle(0, bounds.Y, parent.ClientRectangle.Width, bounds.Height);

				using(Brush b = new SolidBrush(Color.FromArgb(170, 170, 170)))
					graphics.FillRectangle(b, rect);

				using(Pen p = new Pen(Color.FromArgb(80, 80, 80), 1f))
					graphics.DrawLine(p, rect.X, rect.Bottom - 1, rect.Right, rect.Bottom - 1);

				using(Font font = CreateNormalFont())
				using(Drawing.TextFormattingInformation tfi = CreateTextFormat())
					Drawing.IndependentText.DrawText(graphics, text, font, new Rectangle(bounds.X, bounds.Y, bounds.Width, textHeight), tfi, Color.White);
			}
		}
		#region Wind/temp/qnh render item
		/// <summary>
		/// Shows wind, temperature with dewpoint, and pressure. Measure decides between a
		/// side-by-side layout and a stacked one.
		/// </summary>
		private class AirItem : SimpleListItem {
			
			private Aviation.Weather.WindInformation wind;

			private Aviation.Weather.TemperatureInformation temperature;

			private float qnh;

			private int textHeight;

			private int bottomPadding;

			private bool oneLine;

			private WeatherWarningOptions options = new WeatherWarningOptions();

			public AirItem(Aviation.Weather.WindInformation wind, Aviation.Weather.TemperatureInformation temperature, float qnh) {
				this.wind = wind;
				this.temperature = temperature;
				this.qnh = qnh;
			}

			public override Size Measure(Graphics graphics, int availableWidth) {
				using(Font font = CreateNormalFont()) {
					Size size = Drawing.IndependentText.MeasureText(
						graphics, "130/26", font, Drawing.TextFormattingInformation.LeftCentreTextFormat
					);

					// Side by side is chosen when twice the width of a sample wind string fits in
					// a third of the available width.
					this.oneLine = (size.Width * 2 < availableWidth / 3);

					this.textHeight = Drawing.IndependentText.MeasureText(
						graphics, "abcdefghijklmnopqrstuvwxyz", font, Drawing.TextFormattingInformation.LeftCentreTextFormat
					).Height;

					// We want a bit of padding between the items
					this.bottomPadding = Drawing.ScaledRendering.ScaleInt(4);

					// The side-by-side layout always takes two lines plus padding, whatever values
					// are present.
					if(oneLine)
						return new Size(0, textHeight * 2 + bottomPadding);

					// Three sets of lines
					int lines = textHeight * 2 + bottomPadding;

					if(temperature != null)
						lines += textHeight;
					
					if(!float.IsNaN(qnh))
						lines += textHeight;

					return new Size(0, lines);
				}
			}

			public override void Draw(Drawing.DrawingContext context, Rectangle bounds) {
				Graphics graphics = context.Graphics;

				bounds.Height -= bottomPadding;

				// Create the font
				using(Font font = CreateNormalFont()) {

					Rectangle rowOne, rowTwo;

					// In the side-by-side case, wind takes the left third and temperature and
					// pressure share the remaining width. In the stacked case, wind takes two
					// lines and the values start below them.
					if(oneLine) {
						// Split the cell into two columns
						int columnWidth = bounds.Width / 3;
						rowOne = new Rectangle(bounds.X, bounds.Y, columnWidth, bounds.Height);
						rowTwo = new Rectangle(bounds.X + columnWidth, bounds.Y, bounds.Width - columnWidth, bounds.Height);
					}
					else {
						// Split the cell into two rows
						rowOne = new Rectangle(bounds.X, bounds.Y, bounds.Width, textHeight * 2);
						// The second row starts directly after the two wind rows.
						rowTwo = new Rectangle(bounds.X, bounds.Y + textHeight * 2, bounds.Width, textHeight * 2);
					}

					// Wind is drawn in fixed black, while the other values use system or warning
					// colours.
					if(wind != null)
						WeatherGridDrawing.DrawWindCell(
							graphics, rowOne, font, Drawing.TextFormattingInformation.LeftCentreTextFormat, Color.Black, wind
						);

					// Draw the temperature and qnh rows
					Rectangle rect = new Rectangle(rowTwo.X, rowTwo.Y, rowTwo.Width, textHeight);
					Color color = SystemColors.WindowText;

					if(temperature != null) {
						// The temperature turns red when the warning options rate it as Bad.
						Color clr = WeatherWarningOptions.GetTemperatureConditions(options, temperature) == VfrConditionsType.Bad ? Color.Red : color;
						// This is the dewpoint divided by the temperature, shown as a whole
						// percentage. For example, a dewpoint of 10 and a temperature of 20 gives
						// 0.5, shown as 50 percent.
						double degreesDifference = ((double) temperature.Dewpoint / (double) temperature.Temperature);

						string text = "Temp: " + temperature.Temperature + "° ";

						Drawing.IndependentText.DrawText(graphics, text, font, rect, Drawing.TextFormattingInformation.LeftCentreTextFormat, clr);

						Size size = Drawing.IndependentText.MeasureText(graphics, text, font, Drawing.TextFormattingInformation.LeftCentreTextFormat);
						text = "(DP " + temperature.Dewpoint + "°, " + degreesDifference.ToString("p0") + ")";

						Drawing.IndependentText.DrawText(
							graphics, text, font, new Rectangle(rect.X + size.Width, rect.Y, rect.Width - size.Width, rect.Height),
							Drawing.TextFormattingInformation.LeftCentreTextFormat, SystemColors.GrayText
						);

						// Each drawn line moves the rectangle down one text height, so pressure
						// sits under the temperature, or in its place when there is no
						// temperature.
						rect.Offset(0, rect.Height);
					}

					if(!float.IsNaN(qnh)) {
						Drawing.IndependentText.DrawText(
							graphics, "Pressure: " + FormattingOptions.Default.FormatPressure(qnh), font, rect,
							Drawing.TextFormattingInformation.LeftCentreTextFormat, Color.Green
						);

						rect.Offset(0, rect.Height);
					}
				}
			}
		}
		#endregion

		#region TAF/METAR title render item
		// Used to show a title for a TAF or METAR, that can be embedded in the item list
		private class MetarTafTitleItem : SimpleListItem {

			// All the Items of this type share a gradient header background. It is a waste to have one per
			// row for performance reasons.
			private static Bitmap backgroundBitmap;

			private string title;

			private string text;

			private int titleHeight;
			private int textHeight;
			private int bottomPadding;

			/// <summary>
			/// The title uses the aerodrome name and ICAO identifier when the aerodrome manager
			/// knows the station, otherwise just the station identifier.
			/// </summary>
			public MetarTafTitleItem(Aviation.Managers.AerodromeManager aerodromeManager, Aviation.Weather.Metar metar) {
				Aviation.Aerodrome aerodrome = aerodromeManager.FindByIcao(metar.Entity);

				if(aerodrome != null)
					this.title = aerodrome.Name + " (" + aerodrome.IcaoEntity.Identifier + ")";
				else
					this.title = metar.Entity.Identifier;

				this.title = "METAR for " + this.title;

				this.text = FormattingOptions.Default.FormatDateTime(metar.Observed, true);

				// The age is measured against the current UTC time, so it is fixed when the item
				// is built and does not advance until the list is rebuilt.
				TimeSpan ts = DateTime.UtcNow - metar.Observed;
				this.text += " (" + FormattingOptions.Default.FormatTimeSpan(ts) + " ago)";
			}

			/// <summary>
			/// For a TAF, the subtitle shows the validity period instead of an age.
			/// </summary>
			public MetarTafTitleItem(Aviation.Managers.AerodromeManager aerodromeManager, Aviation.Weather.Taf taf) {
				Aviation.Aerodrome aerodrome = aerodromeManager.FindByIcao(taf.Entity);

				if(aerodrome != null)
					this.title = aerodrome.Name + " (" + aerodrome.IcaoEntity.Identifier + ")";
				else
					this.title = taf.Entity.Identifier;

				this.title = "TAF for " + title;

				this.text = FormattingOptions.Default.FormatDateTime(taf.FromDate, true) + " - " +
					FormattingOptions.Default.FormatDateTime(taf.ToDate, true);
			}

			private Drawing.TextFormattingInformation CreateTextFormat() {
				return Drawing.TextFormattingInformation.CreateFormattingInformation(
					false, true, StringAlignment.Near, StringAlignment.Near, true
				);
			}

			private Font CreateTitleFont() {
				return Drawing.FontSizing.CreateReadingFont(
					Drawing.FontSizing.NormalFontType.Large, FontStyle.Bold
				);
			}

			/// <summary>
			/// This is half an inch in device pixels, for example 48 at 96 dpi. It is removed from
			/// the text width and also sets the minimum row height.
			/// </summary>
			private int GraphicWidth {
				get {
					return (int) (Drawing.ScaledRendering.DotsPerInch * 0.5);
				}
			}

			/// <summary>
			/// Both text heights are measured with wrapping in the reduced width and then stored
			/// for Draw.
			/// </summary>
			public override Size Measure(Graphics graphics, int availableWidth) {
				availableWidth -= GraphicWidth;

				using(Font titleFont = CreateTitleFont())
				using(Font metaFont = CreateNormalFont())
				using(Drawing.TextFormattingInformation tfi = CreateTextFormat()) {
					titleHeight = Drawing.IndependentText.MeasureText(graphics, title, titleFont, availableWidth, tfi).Height;
					textHeight = Drawing.IndependentText.MeasureText(graphics, text, metaFont, availableWidth, tfi).Height;

					// Gap at the bottom
					bottomPadding = Drawing.ScaledRendering.ScaleInt(4);
					// For example, with a title of 20, text of 15 and padding of 4, the row is 39
					// pixels, which is raised to 48 at 96 dpi.
					return new Size(0, Math.Max(titleHeight + textHeight + bottomPadding, GraphicWidth));
				}
			}

			public override void Draw(Drawing.DrawingContext context, Rectangle bounds) {
				Graphics graphics = context.Graphics;

				bounds.Height -= bottomPadding;

				// The gradient bitmap is made on the first draw and kept in the static field.
				// Every title row then reuses it, stretched over its own band.
				if(backgroundBitmap == null) {
					backgroundBitmap = Drawing.ColorUtility.CreateLinearGradientBitmap(
						30, false, Drawing.PelroZoColorTable.TafHeadingGradientColor, SystemColors.Window
					);
				}

				// Draw the background for this cell
				graphics.DrawImage(
					backgroundBitmap,
					new Rectangle(0, bounds.Y, parent.ClientRectangle.Width, bounds.Height),
					new Rectangle(0, 0, backgroundBitmap.Width, backgroundBitmap.Height),
					GraphicsUnit.Pixel
				);

				// Just above the text also have a line
				using(Pen p = new Pen(Drawing.PelroZoColorTable.TafHeadingGradientColor, 1.0F))
					graphics.DrawLine(p, 0, bounds.Y, parent.ClientRectangle.Width, bounds.Y);

				using(Drawing.TextFormattingInformation tfi = CreateTextFormat()) {
					// The subtitle starts right below the title, using the title height stored in
					// Measure.
					int y = bounds.Y;

					using(Font font = CreateTitleFont())
						Drawing.IndependentText.DrawText(graphics, title, font, new Rectangle(bounds.X, y, bounds.Width, titleHeight), tfi, SystemColors.WindowText);

					y += titleHeight;

					using(Font font = CreateNormalFont())
						Drawing.IndependentText.DrawText(graphics, text, font, new Rectangle(bounds.X, y, bounds.Width, textHeight), tfi, Color.FromArgb(100, 100, 100));
				}
			}
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPageDecoded = new System.Windows.Forms.TabPage();
			this.tabPageRaw = new System.Windows.Forms.TabPage();
			this.panel1 = new System.Windows.Forms.Panel();
			this.tabControl1.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabPageDecoded);
			this.tabControl1.Controls.Add(this.tabPageRaw);
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Location = new System.Drawing.Point(0, 0);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(320, 240);
			this.tabControl1.TabIndex = 7;
			// 
			// tabPageDecoded
			// 
			this.tabPageDecoded.Location = new System.Drawing.Point(0, 0);
			this.tabPageDecoded.Name = "tabPageDecoded";
			this.tabPageDecoded.Size = new System.Drawing.Size(320, 217);
			this.tabPageDecoded.Text = "Decoded";
			// 
			// tabPageRaw
			// 
			this.tabPageRaw.Location = new System.Drawing.Point(0, 0);
			this.tabPageRaw.Name = "tabPageRaw";
			this.tabPageRaw.Size = new System.Drawing.Size(312, 214);
			this.tabPageRaw.Text = "Raw";
			// 
			// WeatherBriefing
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.tabControl1);
			this.Name = "WeatherBriefing";
			this.Size = new System.Drawing.Size(320, 240);
			this.Title = "Weather Briefing";
			this.tabControl1.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
