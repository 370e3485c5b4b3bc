using System;
using System.Drawing;
using System.Windows.Forms;

using Garvelix.PelroZo.Drawing;
using Garvelix.Aviation;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Bar that displays the current warning, with optional information and dismiss buttons.
	/// </summary>
	class WarningInterface : DoubleBufferedControl
	{
		#region

		float headerFontSize = 11;
		float detailFontSize = 9;
		#endregion

		/// <summary>
		/// Class constructor.
		/// </summary>
		public WarningInterface(FlightDisplay flightDisplay, WarningService warningService,
			NavigationData navigationData)
		{
			this.flightDisplay = flightDisplay;
			this.warningService = warningService;
			this.navigationData = navigationData;

			// Both buttons start hidden; PositionButtons sets their visibility from the warning
			// parameters.
			informationButton = SkdColorButton.CreateBlue("?");
			informationButton.Visible = false;
			informationButton.Font = FontSizing.CreateButtonFont(FontSizing.NormalFontType.ExtraHuge, FontStyle.Regular);
			informationButton.Activate += new EventHandler(OnInformationButtonClick);
			this.Controls.Add(informationButton);

			dismissButton = SkdColorButton.CreateRed("X");
			dismissButton.Visible = false;
			dismissButton.Font = FontSizing.CreateButtonFont(FontSizing.NormalFontType.ExtraHuge, FontStyle.Regular);
			dismissButton.Activate += new EventHandler(OnDismissButtonClick);
			this.Controls.Add(dismissButton);

			this.updateTimer = new Timer();
			// Repaints every 5 seconds while a warning is active, so the text it shows is
			// refreshed.
			this.updateTimer.Interval = 5000;
			this.updateTimer.Tick += new EventHandler(OnUpdateTimerTick);

			// Hook onto the warning service by receiving events telling us when the warning itself
			// has changed.
			warningService.WarningChanged += new EventHandler(OnWarningChanged);
			// Run the handler once straight away so the background, buttons and timer match any
			// warning that is already active.
			OnWarningChanged(warningService, null);
		}

		void OnUpdateTimerTick(object sender, EventArgs e)
		{
			this.Invalidate();
		}

		/// <summary>
		/// Each warning type is dismissed in its own way. A timer warning has its counter reset
		/// instead of being dismissed, and only the first type that matches is handled.
		/// </summary>
		void OnDismissButtonClick(object sender, EventArgs e)
		{
			TimerWarning timerWarning = this.warningService.Warning as TimerWarning;
			if(timerWarning != null)
			{
				timerWarning.Timer.ResetCounter();
				return;
			}

			AirspaceWarning airspaceWarning = this.warningService.Warning as AirspaceWarning;
			if(airspaceWarning != null)
			{
				this.warningService.DismissWarning(airspaceWarning);
				return;
			}

			ObstructionWarning obstructionWarning = this.warningService.Warning as ObstructionWarning;
			if(obstructionWarning != null)
			{
				this.warningService.DismissWarning(obstructionWarning);
				return;
			}

			GpsWarning gpsWarning = this.warningService.Warning as GpsWarning;
			if(gpsWarning != null)
			{
				this.warningService.DismissGpsWarning();
				return;
			}

			OffCourseWarning offCourseWarning = this.warningService.Warning as OffCourseWarning;
			if(offCourseWarning != null)
			{
				this.warningService.DismissOffCourseWarning();
				return;
			}

			TerrainWarning terrainWarning = this.warningService.Warning as TerrainWarning;
			if(terrainWarning != null)
				this.warningService.DismissTerrainWarning();
		}

		/// <summary>
		/// Only airspace and obstruction warnings have details to show. Airspace details use that
		/// airspace's own warning colours, and obstructions use red and white.
		/// </summary>
		void OnInformationButtonClick(object sender, EventArgs e)
		{
			AirspaceWarning airspaceWarning = this.warningService.Warning as AirspaceWarning;
			if(airspaceWarning != null)
			{
				PelroZoWarningColors colors = AirspaceWarning.GetWarningColorFromAirspace(
					airspaceWarning.PassedAirspace.Airspace);
				ShowInformationMessage(airspaceWarning.PassedAirspace.Airspace,
					colors.Background1, colors.Text);
				return;
			}
			ObstructionWarning obstructionWarning = this.warningService.Warning as ObstructionWarning;
			if(obstructionWarning != null)
				this.ShowInformationMessage(obstructionWarning.PassedEntity.Entity,
					Color.Red, Color.White);
		}
		
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(this.backgroundGradient != null)
					this.backgroundGradient.Dispose();
				this.updateTimer.Dispose();
				// Unhook from the service so it no longer keeps this control alive or calls into
				// it after disposal. Removing a new delegate for the same target and method works
				// because delegates compare equal by target and method.
				this.warningService.WarningChanged -= new EventHandler(OnWarningChanged);
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Measures the amount of space this control requires.
		/// </summary>
		/// <param name="graphics">The graphics to use when measuring the control.</param>
		/// <param name="availableWidth">The area available for this control cannot exceed the width given, although only the
		/// height is actually used.</param>
		/// <returns>The amount of space this control will require on the control.</returns>
		public Size GetRequiredSize(Graphics graphics, int availableWidth)
		{
			string headerLine, detailLine;
			PelroZoWarningColors colors;
			bool showDismissButton, showInformationButton;
			WarningService.GetWarningParameters(this.warningService.Warning, this.navigationData,
				out headerLine, out detailLine, out colors, out showDismissButton, out showInformationButton);

			// No header means no warning to show, so the bar takes up no space.
			if(headerLine == null)
				return Size.Empty;


			int buttonWidth = SkdColorButton.MinimumButtonSize.Width;
			int buttonMargin = ScaledRendering.ScaleInt(3);
			// For example, with a margin of 3 and 40-pixel buttons, a 240-pixel bar with both
			// buttons leaves 240 - 6 - 86 = 148 for the text.
			availableWidth -= buttonMargin * 2;
			if(showDismissButton)
				availableWidth -= (buttonWidth + buttonMargin);
			if(showInformationButton)
				availableWidth -= (buttonWidth + buttonMargin);

			using(Font headerFont = FontSizing.CreateReadingFont(FontSizing.ScaleFontSize(this.headerFontSize), FontStyle.Bold))
			using(Font detailFont = FontSizing.CreateReadingFont(FontSizing.ScaleFontSize(this.detailFontSize), FontStyle.Regular))
			using(TextFormattingInformation textFormat = TextFormattingInformation.CreateFormattingInformation(false, true,
					  StringAlignment.Center, StringAlignment.Near, true))
			{
				Size headerSize = IndependentText.MeasureText(graphics, headerLine, headerFont, availableWidth, textFormat);
				Size detailsSize = detailLine == null ? Size.Empty :
					IndependentText.MeasureText(graphics, detailLine, detailFont, availableWidth, textFormat);

				Size totalSize = new Size(
					Math.Max(headerSize.Width, detailsSize.Width),
					Math.Max(headerSize.Height + detailsSize.Height, SkdColorButton.MinimumButtonSize.Height) + buttonMargin * 2);
				return totalSize;
			}
		}

		/// <summary>
		/// Called when this control needs to be painted.
		/// </summary>
		/// <param name="context">The context in which to draw.</param>
		protected override void Paint(DrawingContext context)
		{
			if(this.backgroundGradient != null)
				ColorUtility.DrawGradient(context.Graphics, backgroundGradient, this.ClientRectangle);

			using(Font headerFont = FontSizing.CreateReadingFont(FontSizing.ScaleFontSize(this.headerFontSize), FontStyle.Bold))
			using(Font detailFont = FontSizing.CreateReadingFont(FontSizing.ScaleFontSize(this.detailFontSize), FontStyle.Regular))
			using(TextFormattingInformation textFormat = TextFormattingInformation.CreateFormattingInformation(false, true,
					  StringAlignment.Center, StringAlignment.Near, true))
			{
				this.DrawCurrentWarning(context.Graphics, headerFont, detailFont, textFormat);
			}
		}

		/// <summary>
		/// Draws the current warning bar.
		/// </summary>
		/// <param name="graphics">The graphics to use when drawing.</param>
		/// <param name="headerFont">The font to use when drawing the first line of the
		/// 2-line text.</param>
		/// <param name="detailFont">The font to use when drawing the second line of the
		/// 2-line text.</param>
		/// <param name="textFormat">The formatting information to use in drawing the text.</param>
		void DrawCurrentWarning(Graphics graphics, Font headerFont, Font detailFont,
			TextFormattingInformation textFormat)
		{
			string headerLine, detailLine;
			PelroZoWarningColors colors;
			bool showDismissButton, showInformationButton;
			WarningService.GetWarningParameters(this.warningService.Warning, this.navigationData,
				out headerLine, out detailLine, out colors, out showDismissButton, out showInformationButton);

			if(headerLine == null)
				return;

			int buttonMargin = ScaledRendering.ScaleInt(3);
			Rectangle itemBounds = this.ClientRectangle;
			// Here the button space comes from the buttons' actual visibility and bounds, while
			// GetRequiredSize works it out from the show flags; the two need to stay in step.
			itemBounds.Inflate(-buttonMargin, -buttonMargin);
			if(this.informationButton.Visible)
			{
				itemBounds.X += this.informationButton.Bounds.Width + buttonMargin;
				itemBounds.Width -= this.informationButton.Bounds.Width + buttonMargin;
			}
			if(this.dismissButton.Visible)
				itemBounds.Width -= this.dismissButton.Width + buttonMargin;

			Size headerSize = IndependentText.MeasureText(graphics, headerLine, headerFont, itemBounds.Width, textFormat);
			Size detailsSize = detailLine == null ? Size.Empty :
				IndependentText.MeasureText(graphics, detailLine, detailFont, itemBounds.Width, textFormat);

			// Thin bands at the top and bottom in the warning's border colour.
			int borderExtra = ScaledRendering.ScaleInt(2);
			using(Brush borderBrush = new SolidBrush(colors.Border))
			{
				graphics.FillRectangle(borderBrush,
					this.ClientRectangle.X, this.ClientRectangle.Y, this.ClientRectangle.Width, borderExtra);
				graphics.FillRectangle(borderBrush,
					this.ClientRectangle.X, this.ClientRectangle.Bottom - borderExtra, this.ClientRectangle.Width, borderExtra);
			}

			// The header and detail lines are centred vertically together as one block.
			int totalLines = headerSize.Height + detailsSize.Height;
			Rectangle headerBounds = new Rectangle(
				itemBounds.X, itemBounds.Y + itemBounds.Height / 2 - totalLines / 2,
				itemBounds.Width, headerSize.Height);
			IndependentText.DrawText(graphics, headerLine, headerFont, headerBounds, textFormat,
				colors.Text, colors.TextShadow);
			if(detailLine != null)
			{
				headerBounds.Offset(0, headerBounds.Height);
				headerBounds.Height = detailsSize.Height;
				IndependentText.DrawText(graphics, detailLine, detailFont, headerBounds, textFormat,
					colors.Text, colors.TextShadow);
			}
		}

		/// <summary>
		/// Shows a pop-up informational message about a warning source.
		/// </summary>
		/// <param name="entity">The entity providing the information that should be displayed.</param>
		/// <param name="backgroundColor">The background color to draw the pop-up with.</param>
		/// <param name="foregroundColor">The foreground color to draw the pop-up with.</param>
		void ShowInformationMessage(Garvelix.Mapping.Entity entity, Color backgroundColor, Color foregroundColor)
		{
			string info = entity.ToString(Garvelix.Mapping.EntityInformationFormattingType.HTML);
			string info2 = string.Empty;

			// Split the first line off as the heading.
			if(info.IndexOf("\r\n") != -1)
			{
				// Everything after the first CRLF becomes the body, and what comes before it
				// becomes the heading. Without a CRLF the body stays empty.
				info2 = info.Substring(info.IndexOf("\r\n") + 2);
				info = info.Substring(0, info.IndexOf("\r\n"));
			}
			Notam entityAsNotam = entity as Notam;
			if(entityAsNotam != null)
				// In NOTAMs, flatten the description onto a single line.
				info2 = info2.Replace(entityAsNotam.Description,
					entityAsNotam.Description.Replace("\n", " "));

			this.flightDisplay.ShowDismissableMessage(info, info2, backgroundColor, foregroundColor);
		}
		
		/// <summary>
		/// Called when this control is resized.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			this.PositionButtons();
			this.Invalidate();
		}

		/// <summary>
		/// Raised when this control requires measurement.
		/// </summary>
		public event EventHandler MeasureNeeded;

		/// <summary>
		/// Raises the MeasureNeeded event.
		/// </summary>
		/// <param name="e">The event arguments.</param>
		protected virtual void OnMeasureNeeded(EventArgs e)
		{
			if(this.MeasureNeeded != null)
				this.MeasureNeeded(this, e);
		}

		/// <summary>
		/// Called when the warning is changed by the warning service.
		/// </summary>
		void OnWarningChanged(object sender, EventArgs e)
		{
			string headerLine, detailLine;
			PelroZoWarningColors colors;
			bool showDismissButton, showInformationButton;
			WarningService.GetWarningParameters(this.warningService.Warning, this.navigationData,
				out headerLine, out detailLine, out colors, out showDismissButton, out showInformationButton);

			if(headerLine != null)
			{
				// Redraw the background bitmap.
				if(this.backgroundGradient != null)
					this.backgroundGradient.Dispose();
				// The bitmap is rebuilt only when a warning exists. With no warning the old bitmap
				// is kept, but nothing is drawn over it, because Paint finds no header.
				this.backgroundGradient = ColorUtility.CreateDoubleLinearGradientBitmap(
					50, colors.Background1, colors.Background2, colors.Background3, colors.Background4);
			}

			PositionButtons();
			// The parent is asked to re-measure, since the bar's height depends on the warning
			// text.
			this.RequestMeasure();
			// The timer only runs while there is a warning.
			this.updateTimer.Enabled = this.warningService.Warning != null;
		}

		/// <summary>
		/// Positions the buttons for the warning bar in their correct location.
		/// </summary>
		void PositionButtons()
		{
			string headerLine, detailLine;
			PelroZoWarningColors colors;
			bool showDismissButton, showInformationButton;
			WarningService.GetWarningParameters(this.warningService.Warning, this.navigationData,
				out headerLine, out detailLine, out colors, out showDismissButton, out showInformationButton);

			int buttonWidth = SkdColorButton.MinimumButtonSize.Width;
			int buttonMargin = ScaledRendering.ScaleInt(3);

			this.informationButton.Visible = showInformationButton;
			if(showInformationButton)
			{
				Rectangle bounds = new Rectangle(this.ClientRectangle.X + buttonMargin,
					this.ClientRectangle.Y + buttonMargin,
					buttonWidth, this.ClientRectangle.Height - buttonMargin * 2);
				// Bounds are only set when they change, to avoid needless relayout and repaint.
				if(bounds != this.informationButton.Bounds)
					this.informationButton.Bounds = bounds;
			}

			this.dismissButton.Visible = showDismissButton;
			if(showDismissButton)
			{
				Rectangle bounds = new Rectangle(
					this.ClientRectangle.Right - buttonMargin - buttonWidth, this.ClientRectangle.Y + buttonMargin,
					buttonWidth, this.ClientRectangle.Height - buttonMargin * 2);
				if(bounds != this.dismissButton.Bounds)
					this.dismissButton.Bounds = bounds;
			}
		}

		/// <summary>
		/// Requests that the control be remeasured.
		/// </summary>
		void RequestMeasure()
		{
			this.OnMeasureNeeded(EventArgs.Empty);
			this.Invalidate();
		}


		FlightDisplay flightDisplay;

		WarningService warningService;
		NavigationData navigationData;

		Timer updateTimer;

		SkdButtonBase informationButton, dismissButton;

		/// <summary>
		/// A 2-color gradient bitmap that is drawn as the background of this control.
		/// </summary>
		Bitmap backgroundGradient;
	}
}
