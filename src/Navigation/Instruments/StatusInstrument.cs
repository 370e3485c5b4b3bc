namespace Garvelix.PelroZo.Navigation.Instruments {
  using System;
  using System.Drawing;
  using System.Windows.Forms;

  using Garvelix.Aviation;
  using Garvelix.PelroZo.Drawing;
  using Garvelix.PelroZo.UI;

  /// <summary>
  /// A code-drawn Status Instrument
  /// </summary>
  class StatusInstrument : InstrumentBase {
    DataManager dataManager;
    GpsServices gpsServices;
    NavigationData navigationData;
    WarningService warningService;
    InstrumentOptions options;
    Timer redrawTimer;
    byte batteryLevelPercent;
    bool batteryCharging;
    int errorMessageCount;
    int errorMessagesViewed;
    MessageLog messageLog;
    Control sync;
    bool showingErrors;

    /// <summary>
    /// Initialises a new instance of the StatusInstrument class.
    /// </summary>
    /// <param name="dataManager"></param>
    /// <param name="gpsServices"></param>
    /// <param name="navigationData"></param>
    /// <param name="warningService"></param>
    /// <param name="messageLog"></param>
    /// <param name="sync"></param>
    /// <param name="options"></param>
    public StatusInstrument(DataManager dataManager, GpsServices gpsServices, NavigationData navigationData, 
                            WarningService warningService, MessageLog messageLog, Control sync, 
                            InstrumentOptions options) {
      this.dataManager = dataManager;
      this.gpsServices = gpsServices;
      this.navigationData = navigationData;
      this.warningService = warningService;
      this.messageLog = messageLog;
      this.sync = sync;
      this.options = options;

      // Register for whether the user changes our state
      gpsServices.DeviceStateChanged += new EventHandler(this.OnGpsDeviceStateChanged);
      navigationData.GpsFixStateChanged += new EventHandler(this.OnGpsFixStateChanged);
      messageLog.MessageAdded += new EventHandler<MessageEventArgs>(this.OnMessageAdded);

      // Register for background loading status
      dataManager.BackgroundLoadingStatusChanged += new EventHandler(OnBackgroundLoadingStatusChanged);

      // Register a redraw timer (for the clock)
      this.redrawTimer = new Timer();
      this.redrawTimer.Tick += new EventHandler(this.OnRedrawTimerTick);
      // A tick every 10 seconds refreshes the clock and also polls the battery. This means battery
      // alerts fire at most once per tick.
      this.redrawTimer.Interval =     10000;
      this.redrawTimer.Enabled = true;

      // Update the battery level
      this.batteryLevelPercent = this.GetBatteryPercent(out this.batteryCharging);

      // For PC let this be 0
      if (batteryLevelPercent == 255) {
        batteryLevelPercent = 0;
      }

      // Update the error count
      UpdateErrorMessageCount();
    }
    
    /// <summary>
    /// Handles the DataManager notifying the system of a loading status change.
    /// </summary>
    void OnBackgroundLoadingStatusChanged(object sender, EventArgs e) {
      // We want to know about whether the loader is working, to respond to it with a color when a dataset is refreshing.
      RequestRedraw();
    }

    /// <summary>
    /// Returns the battery level as a percentage.
    /// </summary>
    byte GetBatteryPercent(out bool batteryCharging) {
      return Win32.GetBatteryPercent(out batteryCharging);
    }
    /// <summary>
    /// Disposes of current resources.
    /// </summary>
    public override void Dispose() {
      base.Dispose();

      // Detaches from the message log so later messages no longer Invoke into this instance.
      messageLog.MessageAdded -= new EventHandler<MessageEventArgs>(this.OnMessageAdded);
      gpsServices.DeviceStateChanged -= new EventHandler(this.OnGpsDeviceStateChanged);
      navigationData.GpsFixStateChanged -= new EventHandler(this.OnGpsFixStateChanged);
      dataManager.BackgroundLoadingStatusChanged -= new EventHandler(OnBackgroundLoadingStatusChanged);

      // Stop the redraw timer
      this.redrawTimer.Enabled = false;
      this.redrawTimer.Tick -= new EventHandler(this.OnRedrawTimerTick);
      this.redrawTimer.Dispose();
    }
    /// <summary>
    /// Shows the user the messages.
    /// </summary>
    protected internal override void NotifyClick() {
      ViewMessages();
    }
    /// <summary>
    /// Allows the user to view the messages in the message log.
    /// </summary>
    public void ViewMessages() {
      using (MessagesWindow messages = new MessagesWindow(this.messageLog)) {
        messages.ShowDialog(null);
      }

      // When the user has viewed the logs, update the error count
      UpdateErrorMessageCount();
      this.errorMessagesViewed = this.errorMessageCount;
      UpdateErrorMessageDisplay();
    }
    /// <summary>
    /// Gets or sets whether error messages are being shown.
    /// </summary>
    bool ShowingErrors {
      get { return this.showingErrors; }
      set { 
        // A redraw is requested only on an actual change, so repeated error arrivals while already
        // red cost nothing extra.
        if (value != this.showingErrors) {
          this.showingErrors = value;
          // Redraw
          RequestRedraw();
        }
      }
    }
    /// <summary>
    /// Updates the count of alert messages, and the display accordingly.
    /// </summary>
    void UpdateErrorMessageCount() {
      errorMessageCount = 0;
      // Counts from the log's synchronized message list, and the count is rebuilt from 0 each
      // call.
      foreach (Garvelix.Aviation.Message message in this.messageLog.GetMessagesSynchronized()) {
        if (message.Severity == MessageSeverity.Error) {
          errorMessageCount++;
        }
      }

      // Update the display
      UpdateErrorMessageDisplay();
    }
    /// <summary>
    /// Handles a message being added to the log.
    /// </summary>
    void OnMessageAdded(object sender, MessageEventArgs e) {
      // Only Error severity counts. This matches the filter in UpdateErrorMessageCount, so
      // incremental and full counts agree.
      if (e.Message.Severity == MessageSeverity.Error) {
        try {
          // Counting and redraw run on the thread that owns sync. This keeps errorMessageCount and
          // ShowingErrors changes on the UI thread whatever thread raised MessageAdded.
          this.sync.Invoke(new EventHandler(delegate {
            errorMessageCount++;
            UpdateErrorMessageDisplay();
          }));
        } catch {
          // Fail silently, probably the handle is destroyed.
        }
      }
    }
    /// <summary>
    /// Updates whether the Error is being shown according to the error count.
    /// </summary>
    void UpdateErrorMessageDisplay() {
      // Red stays on only while there are more errors than the user has already seen. Equal counts
      // give the normal black background.
      this.ShowingErrors = this.errorMessageCount > this.errorMessagesViewed;
    }
    /// <summary>
    /// Handles the GPS device being connected or disconnected.
    /// </summary>
    void OnGpsDeviceStateChanged(object sender, EventArgs e) {
      // Redraw the instrument
      RequestRedraw();
    }
    /// <summary>
    /// Handles the GPS fix changing.
    /// </summary>
    void OnGpsFixStateChanged(object sender, EventArgs e) {
      // Redraw the instrument
      RequestRedraw();
    }
    /// <summary>
    /// Handles a redraw timer tick.
    /// </summary>
    void OnRedrawTimerTick(object sender, EventArgs e) {
      UpdateBatteryLevel();
      RequestRedraw();
    }

    /// <summary>
    /// Returns the color to indicate no signal or status is available.
    /// </summary>
    Color IndeterminateColor {
      // Magenta marks unknown state, such as a closed GPS device or a charging battery.
      get { return Color.FromArgb(175, 0, 175); }
    }
    /// <summary>
    /// Measures the instrument as DrawForeground lays it out: the time in the heading font, then
    /// the GPS and battery icons side by side, each a data line high, inside the border and
    /// padding.
    /// </summary>
    public override Size GetRequiredSize(Graphics graphics) {
      using (Font timeFont = options.CreateHeadingFont()) {
        using (Font dataFont = options.CreateDataFont()) {
          Size timeSize = IndependentText.MeasureText(graphics, FormattingOptions.Default.FormatTime(DateTime.Now), timeFont);
          int iconSize = IndependentText.MeasureText(graphics, "0", dataFont).Height;
          int padding = ScaledRendering.ScaleInt(options.TopBottomPadding);

          return new Size(Math.Max(timeSize.Width, iconSize * 2) + 2 + ScaledRendering.ScaleInt(options.LeftRightPadding) * 2,
                          timeSize.Height + padding + iconSize + 2 + padding * 2);
        }
      }
    }
    /// <summary>
    /// Draws the instrument background.
    /// </summary>
    protected override void DrawBackground(DrawingContext context, Rectangle bounds) { 
      // Clear bad stuff or return to black if back is 
      if (this.ShowingErrors) {
        context.Graphics.Clear(Color.DarkRed);

        using (Pen outlinePen = new Pen(Color.Red)) {
          // Width and height minus 1 keep the right and bottom edges of the outline inside the
          // bounds.
          context.Graphics.DrawRectangle(outlinePen, 0, 0, bounds.Width - 1, bounds.Height - 1);
        }
      } else {
        context.Graphics.Clear(Color.Black);
      }
    }
    /// <summary>
    /// Draws the instrument foreground.
    /// </summary>
    protected override void DrawForeground(DrawingContext context, Rectangle bounds) { 
      // Shrink the environment by one pixel
      bounds.Inflate(-1, -1);

      // Apply padding
      bounds.Inflate(-ScaledRendering.ScaleInt(options.LeftRightPadding), -ScaledRendering.ScaleInt(options.TopBottomPadding));

      // Measure the time
      using (Font timeFont = options.CreateHeadingFont()) {
        using (TextFormattingInformation info = TextFormattingInformation.CreateFormattingInformation(false, false, StringAlignment.Center, StringAlignment.Center, true)) {
          // Get the time string
          string timeString = FormattingOptions.Default.FormatTime(DateTime.Now);

          Size size = IndependentText.MeasureText(context.Graphics, timeString, timeFont, info);
          if (size.Width > bounds.Width) {
            // If the time does not fit, drop its last two characters and measure once more. There
            // is no further shortening after that.
            timeString = timeString.Substring(0, timeString.Length - 2);
            size = IndependentText.MeasureText(context.Graphics, timeString, timeFont, info);
          }

          Rectangle timeBounds = new Rectangle(bounds.X, bounds.Y, bounds.Width, size.Height);
          using (SolidBrush brush = new SolidBrush(Color.White)) {
            IndependentText.DrawText(context.Graphics, timeString, timeFont, timeBounds, info, Color.White);
          }

          // Modify bounds for the rest of the instrument
          bounds.Y += size.Height;
          bounds.Height -= size.Height;

          // Allow a bit more internal padding
          bounds.Y += ScaledRendering.ScaleInt(options.TopBottomPadding);
          bounds.Height -= ScaledRendering.ScaleInt(options.TopBottomPadding);

          // Holder variables
          int iconSize = Math.Min(bounds.Height, bounds.Width/2);
          int internalPadding = 0;
          int groupWidth = iconSize * 2;

          Rectangle groundSpeedBounds = new Rectangle(bounds.X + bounds.Width/2 - (groupWidth)/2, bounds.Y, iconSize, iconSize);
          DrawGpsIcon(context.Graphics, groundSpeedBounds, this.gpsServices.IsDeviceOpen, this.navigationData.GpsFixState, this.gpsServices.LastPosition.FixQuality);

          Rectangle batterySignalBounds = new Rectangle(groundSpeedBounds.Right + internalPadding, bounds.Y, iconSize, iconSize);
          // int.MaxValue marks charging, and DrawBatteryIcon maps it to the indeterminate colour
          // instead of a level colour.
          this.DrawBatteryIcon(context.Graphics, batterySignalBounds, Color.LightGray, this.batteryCharging ? int.MaxValue : this.batteryLevelPercent);
        }
      }
    }
    void DrawHardDriveIcon(Graphics graphics, Rectangle bounds, bool isBackgroundLoading) {
      // Compact the rectangle
      bounds = new Rectangle(bounds.X + (int)(bounds.Width * 0.22), bounds.Y, (int)(bounds.Width*0.56), bounds.Height);
      
      Color color = isBackgroundLoading ? Color.Yellow : Color.Gray;

      // Otherwise draw the octograph disk
      if (bounds.Height <= 16) {
        // Make sure it fits
        bounds.Height -= 1;
        using (Brush brush = new SolidBrush(color)) {
          graphics.FillEllipse(brush, bounds);
        }
      } else {
        using (Pen pen = new Pen(isBackgroundLoading ? Color.Yellow : Color.Gray, 1.0f)) {
          int ellipseHeight = (int)(bounds.Height * 0.22);
          Rectangle topRectangle = new Rectangle(bounds.X, bounds.Y, bounds.Width, ellipseHeight);
          Rectangle bottomRectangle = new Rectangle(bounds.X, bounds.Bottom - ellipseHeight - 1, bounds.Width, ellipseHeight);

          // Draw the solid line
          Region oldClip = graphics.Clip;
          // Clips to the lower half of the bottom ellipse so only its front rim is drawn. The old
          // clip is restored straight after.
          graphics.Clip = new Region(new Rectangle(bottomRectangle.X, bottomRectangle.Top + bottomRectangle.Height/2, bottomRectangle.Width + 1, bottomRectangle.Height));
          graphics.DrawEllipse(pen, bottomRectangle);
          graphics.Clip = oldClip;

          graphics.DrawEllipse(pen, topRectangle);
          // The side lines join the middles of the top and bottom ellipses to form the cylinder
          // walls.
          graphics.DrawLine(pen, bounds.X, topRectangle.Y + topRectangle.Height/2, bounds.X, bounds.Bottom - bottomRectangle.Height/2 - 1);
          graphics.DrawLine(pen, bounds.Right, topRectangle.Y + topRectangle.Height/2, bounds.Right, bounds.Bottom - bottomRectangle.Height/2 - 1);
        }
      }
    }

    void UpdateBatteryLevel() {
      // Important since 255 (no battery status) becomes 0 if not corrected for, which is no batter is being used.
      byte level = GetBatteryPercent(out this.batteryCharging);
      // 255 is the "no battery status" reading. It is folded to 0 so the drain check and the fill
      // height never see 255.
      if (level == 255) {
        level = 0;
      }

      // Draining
      if (level < batteryLevelPercent) {
        // Alert battery low
        int nearestTen = (batteryLevelPercent/10)*10;
        // Alert only when the level drops to or below the multiple of ten under the previous
        // reading. For example, going from 34 to 30 gives nearestTen 30 and alerts. Going from 30
        // to 29 also alerts, because 29 <= 30. Going from 29 to 28 gives nearestTen 20, so there
        // is no repeat alert.
        if (level <= nearestTen) {
          // Alarms start at 30 percent. A reading of 0 is skipped because 0 also stands for "no
          // battery status" after the 255 mapping.
          if (level <= 30 && level != 0) {
            // Rounds up to the tenth the level has just crossed. For example, 29 becomes 30 and 9
            // becomes 10. Only the 10 percent step uses the urgent sound.
            int percentValue = (int)Math.Ceiling(level/10.0)*10;
            PelroZoSound sound = PelroZoSound.AlarmNonUrgent;
            if (percentValue == 10) {
              sound = PelroZoSound.AlarmUrgent;
            }

            warningService.AddAlert(new Alert("Battery at " + percentValue.ToString() + "%", sound));
          }
        }
      }

      // Store the new level even when it rose, so charging resets the baseline and the same
      // thresholds can alert again on the next drain.
      batteryLevelPercent = level;
    }

    void DrawBatteryIcon(Graphics graphics, Rectangle bounds, Color outlineColor, int percent) {
      // Work out the color
      Color batteryColor;
      // Colour bands: charging is indeterminate, 50 and above is green, 20 to 49 is yellow, and
      // below 20 is red.
      if (percent == int.MaxValue) {
        batteryColor = IndeterminateColor;
      } else if (percent >= 50) {
        batteryColor = Color.FromArgb(4, 150, 3);
      } else if (percent >= 20) {
        batteryColor = Color.FromArgb(242, 209, 16);
      } else {
        batteryColor = Color.FromArgb(195, 36, 33);
      }
      
      // Inner body of the battery, inset from the outline below. For example, a 32-pixel-wide icon
      // gives x offset 6 and width 20.
      Rectangle useBounds = Rectangle.Round(new RectangleF(bounds.X + bounds.Width * 0.1875f, bounds.Y + bounds.Height * 0.0625f, bounds.Width * 0.625f, bounds.Height * 0.9375f));

      // Draw the filling first so it stays within the bounds
      int batteryPixelHeight = (int)System.Math.Round((this.batteryLevelPercent/100.0) * useBounds.Height);
      if (batteryPixelHeight > 0) {
        // Anchor the fill to the bottom so it grows upward.
        useBounds.Y = useBounds.Bottom - batteryPixelHeight;
        useBounds.Height = batteryPixelHeight;

        this.FillShinyRectangle(graphics, useBounds, batteryColor);
      }

      // Outline thickness scales with icon width, but is never thinner than one pixel. For
      // example, a 32-pixel width gives 2.
      float outlineWidth = Math.Max(bounds.Width/16f, 1.0f);
      using (Pen outlinePen = new Pen(outlineColor, outlineWidth)) {
        GraphicsExtensions.DrawLines(graphics, outlinePen, new PointF[] { new PointF(bounds.X + bounds.Width * 0.1875f, bounds.Y + bounds.Height - 1),
                                                      new PointF(bounds.X + bounds.Width * 0.1875f, bounds.Y + bounds.Height * 0.0625f),
                                                      new PointF(bounds.X + bounds.Width * 0.3125f, bounds.Y + bounds.Height * 0.0625f),
                                                      new PointF(bounds.X + bounds.Width * 0.375f, bounds.Y),
                                                      new PointF(bounds.X + bounds.Width * 0.625f, bounds.Y),
                                                      new PointF(bounds.X + bounds.Width * 0.6875f, bounds.Y + bounds.Height * 0.0625f),
                                                      new PointF(bounds.X + bounds.Width * 0.8125f, bounds.Y + bounds.Height * 0.0625f),
                                                      new PointF(bounds.X + bounds.Width * 0.8125f, bounds.Y + bounds.Height) });
      }
    }

    void FillShinyRectangle(Graphics graphics, Rectangle bounds, Color color) {
      // Make a gradient infinitely hand.
      Color startColor = ColorUtility.AdjustColorBrightness(color, 50);
      Color endColor = ColorUtility.AdjustColorBrightness(color, -20);
      // The gradient runs from 50 brighter to 20 darker than the base colour, stretched over the
      // fill rectangle.
      using (Bitmap topLeftGradient = ColorUtility.CreateLinearGradientBitmap(20, true, startColor, endColor)) {
        ColorUtility.DrawGradient(graphics, topLeftGradient, bounds);
      }
    }

    void DrawGpsIcon(Graphics graphics, Rectangle bounds, bool deviceOpen, GpsFixState fixState, GpsFixQuality fixQuality) {
      // Figure the color to use
      Color color;
      // A closed device always shows the indeterminate colour, whatever fix state is reported.
      if (!deviceOpen) {
        color = this.IndeterminateColor;
      } else if (this.navigationData.GpsFixState == GpsFixState.Excellent) {
        // With an excellent fix, differential GPS is shown in blue and others in lime.
        if (fixQuality == GpsFixQuality.DGps) {
          color = Color.DodgerBlue;
        } else {
          color = Color.Lime;
        }
      } else if (this.navigationData.GpsFixState == GpsFixState.Good) {
        color = Color.Yellow;
      } else if (this.navigationData.GpsFixState == GpsFixState.Moderate || this.navigationData.GpsFixState == GpsFixState.Poor) {
        color = Color.Orange;
      } else {
        color = Color.Red;
      }

      DrawGpsIcon(graphics, bounds, color);
    }
    void DrawGpsIcon(Graphics graphics, Rectangle bounds, Color color) {
      PointF centrePoint = new PointF(bounds.X + bounds.Width / 2f, bounds.Y + bounds.Height / 2f);
      // Radius comes from the width, so the glyph assumes square bounds. Points at 1.06 and 1.20
      // times the radius reach past the bounds edge.
      double radius = bounds.Width/2f;
      using (Brush brush = new SolidBrush(color)) {
        GraphicsExtensions.FillPolygon(graphics, brush, new PointF[] {GetCirclePoint(centrePoint, radius * 0.58, -5.4),
                                                             GetCirclePoint(centrePoint, radius * 1.06, 20.6),
                                                             GetCirclePoint(centrePoint, radius * 1.20, 35.1),
                                                             GetCirclePoint(centrePoint, radius * 1.20, 39.0),
                                                             GetCirclePoint(centrePoint, radius * 0.42, 29.5)});
        GraphicsExtensions.FillPolygon(graphics, brush, new PointF[] {GetCirclePoint(centrePoint, radius * 0.58, -86.9),
                                                             GetCirclePoint(centrePoint, radius * 0.38, -119.2),
                                                             GetCirclePoint(centrePoint, radius * 1.20, -129.8),
                                                             GetCirclePoint(centrePoint, radius * 1.20, -124.8),
                                                             GetCirclePoint(centrePoint, radius * 1.06, -111.7)});
        PointF antennaBase = GetCirclePoint(centrePoint, radius * 0.25, -47.5);
        float antennaBaseWidth = bounds.Width * 0.11f;
        GraphicsExtensions.FillEllipse(graphics, brush, new RectangleF(antennaBase.X - antennaBaseWidth, antennaBase.Y - antennaBaseWidth, antennaBaseWidth*2, antennaBaseWidth * 2));
      }
      using (Pen pen = new Pen(color)) {
        GraphicsExtensions.DrawLines(graphics, pen, new PointF[] {GetCirclePoint(centrePoint, radius * 0.6, -108.9),
                                                         GetCirclePoint(centrePoint, radius * 0.63, 18.2)});
        GraphicsExtensions.DrawLines(graphics, pen, new PointF[] {GetCirclePoint(centrePoint, radius * 0.29, -163.0),
                                                         GetCirclePoint(centrePoint, radius * 0.19, 138.4),
                                                         GetCirclePoint(centrePoint, radius * 0.25, 69.9)});
        GraphicsExtensions.DrawLines(graphics, pen, new PointF[] {GetCirclePoint(centrePoint, radius * 0.5, -175.5),
                                                         GetCirclePoint(centrePoint, radius * 0.44, 149.4),
                                                         GetCirclePoint(centrePoint, radius * 0.44, 119.7),
                                                         GetCirclePoint(centrePoint, radius * 0.46, 92.9)});
        GraphicsExtensions.DrawLines(graphics, pen, new PointF[] {GetCirclePoint(centrePoint, radius * 0.79, 179.4),
                                                         GetCirclePoint(centrePoint, radius * 0.77, 150.8),
                                                         GetCirclePoint(centrePoint, radius * 0.74, 120.3),
                                                         GetCirclePoint(centrePoint, radius * 0.75, 93.6)});
      }
    }
    
    /// <summary>
    /// Gets a point on a circle.
    /// </summary>
    /// <remarks>The calculation starts at 0 degrees or true North and is measured clockwise (positive).</remarks>
    /// <param name="centrePoint">The centre point of the circle to draw on.</param>
    /// <param name="radius">The radius of the circle.</param>
    /// <param name="radial">The radial position in degrees.</param>
    /// <returns>The x,y coordinates on the circle specified.</returns>
    public static PointF GetCirclePoint(PointF centrePoint, double radius, double radial) {
      // Degrees are converted to radians for Math.Sin and Math.Cos.
      radial = radial * Math.PI/180.0;

      // Calculate the x,y coordinates
      double yPosition = centrePoint.Y - Math.Cos(radial)*radius;
      double xPosition = centrePoint.X + Math.Sin(radial)*radius;
      return new PointF((float)xPosition, (float)yPosition);
    }
  }
}
