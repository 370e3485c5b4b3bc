/*
 * Paints a black splash screen showing the assembly version, a centred logo, licence status lines,
 * a disclaimer, and an agree and an exit button, and reports which button was pressed. Paint works
 * through one bounds rectangle that shrinks at each step: the logo takes the top,
 * CreateAndPositionButtons takes a strip on the right or the bottom, the two status lines stack up
 * from the bottom, and the disclaimer fills what remains. SetLicense stores the licence and works
 * out the blocked flag, which both the status text and the button setup read. Until SetLicense is
 * called, Paint shows placeholder texts and the buttons are not added to Controls. Pressing either
 * button disables both and raises Continue or Exit.
 */
namespace Garvelix.PelroZo.UI
{
    using System;
    using System.Drawing;
    using Garvelix.PelroZo.Drawing;
    using Garvelix.PelroZo.Properties;
    using System.Reflection;

    internal class SplashControl : DoubleBufferedControl
    {
        #region Event handling

        /// <summary>
        /// Raised when the agree button is activated, after both buttons have been disabled.
        /// </summary>
        public event EventHandler Continue;
        /// <summary>
        /// Raised when the exit button is activated, after both buttons have been disabled.
        /// </summary>
        public event EventHandler Exit;

		/// <summary>
		/// Raises Continue and does nothing when no handler is attached.
		/// </summary>
		protected virtual void OnContinue(EventArgs e)
		{
			if (Continue != null)
				Continue(this, e);
		}

		/// <summary>
		/// Raises Exit and does nothing when no handler is attached.
		/// </summary>
		protected virtual void OnExit(EventArgs e)
		{
			if (Exit != null)
				Exit(this, e);
		}

        #endregion
        #region Fields
        /// <summary>
        /// Set by SetLicense and null until then, which keeps the placeholder status texts on
        /// screen and keeps the buttons out of Controls.
        /// </summary>
        PelroZoLicense deviceLicense;
        #endregion
        #region Foreground buffer helpers

        /// <summary>
        /// The order of the steps matters, because each step draws into bounds and then removes the
        /// space it used before the next step runs.
        /// </summary>
        protected override void Paint(DrawingContext context)
        {
            Graphics graphics = context.Graphics;
			graphics.Clear(Color.Black);

            // ToString(3) shows only the major, minor and build numbers.
            Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            using (Font versionFont = FontSizing.CreateReadingFont(FontSizing.NormalFontType.Small, FontStyle.Regular))
            {
                // The version uses its own rectangle, inset 5 scaled pixels from the client area,
                // so the later bounds layout reserves no space for it.
                Rectangle versionBounds = new Rectangle(
                    ScaledRendering.ScaleInt(5),
                    ScaledRendering.ScaleInt(5),
                    ClientRectangle.Width - ScaledRendering.ScaleInt(5) * 2,
                    ClientRectangle.Height - ScaledRendering.ScaleInt(5) * 2);
                using (TextFormattingInformation versionTextFormat =
                    TextFormattingInformation.CreateFormattingInformation(
                    false, false, StringAlignment.Far, StringAlignment.Near, true))
                {
                    IndependentText.DrawText(graphics, version.ToString(3), versionFont,
                        versionBounds, versionTextFormat, Color.White);
                }
            }

            // Rectangle is a struct, so this is a working copy that the steps below narrow without
            // affecting ClientRectangle.
            Rectangle bounds = this.ClientRectangle;

            // Draw logo bitmap
            if (this.logo != null)
            {
                // The logo is drawn at its own pixel size, unscaled, and centred horizontally at
                // the top.
                graphics.DrawImage(this.logo,
                    new Rectangle(bounds.X + bounds.Width / 2 - (this.logo.Width / 2), bounds.Y, this.logo.Width, this.logo.Height),
                    new Rectangle(0, 0, this.logo.Width, this.logo.Height), GraphicsUnit.Pixel);

                // For example, with a logo 100 pixels high and ScaleInt(5) returning 5, bounds.Y
                // moves down by 105 and Height shrinks by 105.
                bounds.Y += this.logo.Height + ScaledRendering.ScaleInt(5);
                bounds.Height -= this.logo.Height + ScaledRendering.ScaleInt(5);
            }

            // Leaves a 5-pixel scaled margin on the left and right, and another at the bottom,
            // before the buttons take their strip.
            bounds.Inflate(-ScaledRendering.ScaleInt(5), 0);
            bounds.Height -= ScaledRendering.ScaleInt(5);

            // Passed by ref so the button layout can cut its strip out of bounds.
            CreateAndPositionButtons(graphics, ref bounds);

            using (TextFormattingInformation textFormat =
                TextFormattingInformation.CreateFormattingInformation(false, true,
                StringAlignment.Near, StringAlignment.Near, false))
            {
                // Draw licence status text
                using (Font versionFont = FontSizing.CreateReadingFont(FontSizing.NormalFontType.Medium, FontStyle.Regular))
                {
                    Color versionColor = Color.Lime;
                    // With no licence set, the status line keeps this loading text in lime.
                    string versionText = LanguageStrings.StatusLoadingSettings;
                    if (this.deviceLicense != null)
                    {
                        // For non-evaluation licences the checks run in priority order: blocked,
                        // then unregistered, then expired, then expiring within a month, then
                        // valid. For example, an expiration 20 days ahead fails the expired check
                        // but is earlier than now plus one month, so the renewal text is shown in
                        // orange.
                        if (this.deviceLicense.Type != PelroZoLicenseType.Evaluation)
                        {
                            if (this.blocked)
                            {
                                versionText = "This software version is not covered by your license. Check the system date and time.";
                                versionColor = Color.Red;
                            }
                            else if (this.deviceLicense.LicenseCode == PelroZoLicensing.UnregisteredProductLicenseGuid)
                            {
                                versionText = "Register at www.flightvendor.example/register";
                                versionColor = Color.DeepSkyBlue;
                            }
                            else if (this.deviceLicense.DataEligibilityExpiration < DateTime.UtcNow)
                            {
                                versionText = "Subscription expired " + this.deviceLicense.DataEligibilityExpiration.ToString("dd MMM yyyy") + "; live data unavailable";
                                versionColor = Color.Orange;
                            }
                            else if (this.deviceLicense.DataEligibilityExpiration < DateTime.UtcNow.AddMonths(1))
                            {
                                versionText = "Subscription due for renewal on " + this.deviceLicense.DataEligibilityExpiration.ToString("dd MMM yyyy");
                                versionColor = Color.Orange;
                            }
                            else
                            {
                                versionText = "Subscription valid until " + this.deviceLicense.DataEligibilityExpiration.ToString("dd MMM yyyy");
                            }
                        }
                        else
                        {
                            // For evaluation licences, blocked is also set by SetLicense once the
                            // expiration has passed, so this branch shows the expired-trial text
                            // in that case too.
                            if (this.blocked)
                            {
                                versionText = "30 day trial period has now expired";
                                versionColor = Color.Red;
                            }
                            else
                            {
                                versionText = "Limited to 30 minutes running";
                            }
                        }
                    }
                    // The text is measured wrapped to the width of bounds and drawn flush with the
                    // bottom of bounds. Bounds then shrinks by the text's height, so the next line
                    // sits directly above it.
                    Size versionMeasurement = IndependentText.MeasureText(graphics, versionText, versionFont, bounds.Width, textFormat);
                    IndependentText.DrawText(graphics, versionText, versionFont,
                        new Rectangle(bounds.X, bounds.Bottom - versionMeasurement.Height, bounds.Width, versionMeasurement.Height),
                        textFormat, versionColor);
                    bounds.Height -= versionMeasurement.Height;

                    // The second line, in yellow, states who holds the licence, or the please-wait
                    // text if no licence is set.
                    versionText = LanguageStrings.StatusPleaseWait;
                    if (this.deviceLicense != null)
                    {
                        if (this.deviceLicense.Type != PelroZoLicenseType.Evaluation)
                        {
                            if (this.deviceLicense.LicenseCode == PelroZoLicensing.UnregisteredProductLicenseGuid)
                            {
                                versionText = "Unregistered Device";
                            }
                            else
                            {
                                versionText = "Licensed to " + PelroZoLicenseContainer.LicenseOwner;
                            }
                        }
                        else
                        {
                            versionText = "Evaluation Version";
                        }
                    }

                    versionMeasurement = IndependentText.MeasureText(graphics, versionText, versionFont, bounds.Width, textFormat);
                    IndependentText.DrawText(graphics, versionText, versionFont,
                        new Rectangle(bounds.X, bounds.Bottom - versionMeasurement.Height, bounds.Width, versionMeasurement.Height),
                        textFormat, Color.Yellow);
                    bounds.Height -= versionMeasurement.Height;
                    // Leaves an extra scaled gap between the status lines and the disclaimer.
                    bounds.Height -= ScaledRendering.ScaleInt(5);
                }

                // Draw disclaimer text
                float normalSize = FontSizing.GetNormalFontSize(FontSizing.NormalFontType.Large);
                // Starts at the Large reading size and shrinks the font by 0.5 points until the
                // disclaimer fits the remaining height or the size is down to 0.5 points. The text is then centred vertically in
                // that space.
                while (true)
                {
                    using (Font disclaimerFont = FontSizing.CreateReadingFont(normalSize, FontStyle.Regular))
                    {
                        Size disclaimerMeasurement = IndependentText.MeasureText(graphics, LanguageStrings.NoticeDisclaimer, disclaimerFont, bounds.Width, textFormat);
                        // For example, if the Large size is 12 points and the text first fits at
                        // 10.5, the loop tries 12, 11.5, 11 and then draws at 10.5. The 0.5-point
                        // floor ends the loop even when the text never fits; the text is then
                        // still centred and runs past the top and bottom of bounds.
                        if (disclaimerMeasurement.Height <= bounds.Height || normalSize <= 0.5f)
                        {
                            IndependentText.DrawText(graphics, LanguageStrings.NoticeDisclaimer, disclaimerFont,
                                new Rectangle(bounds.X, bounds.Y + bounds.Height / 2 - disclaimerMeasurement.Height / 2, bounds.Width, disclaimerMeasurement.Height),
                                textFormat, Color.White);
                            break;
                        }
                        normalSize -= 0.5f;
                    }
                }
            }
        }

        #endregion
        #region Button visibility helpers

        /// <summary>
        /// Sizes both buttons to the measured agree caption plus 6 scaled pixels of padding, with a
        /// minimum of 0.8 by 0.4 inches. At 96 DPI that minimum is 76 by 38 pixels. The buttons are
        /// then placed and their strip is removed from bounds.
        /// </summary>
        private void CreateAndPositionButtons(Graphics graphics, ref Rectangle bounds)
        {
            Rectangle continueBounds;
            Rectangle exitBounds;

            // Work out the optimal size for the buttons
            Size sizing;
            using (TextFormattingInformation format = TextFormattingInformation.CreateFormattingInformation(
                false, false, StringAlignment.Center, StringAlignment.Center, false))
            {

                using (Font buttonFont = CreateButtonFont())
                {
                    sizing = IndependentText.MeasureText(graphics, LanguageStrings.ButtonIAgree, buttonFont, format);
                    sizing.Width += ScaledRendering.ScaleInt(6);
                    sizing.Height += ScaledRendering.ScaleInt(6);
                    sizing.Width = Math.Max(sizing.Width, (int)(ScaledRendering.DotsPerInch * 0.8F));
                    sizing.Height = Math.Max(sizing.Height, (int)(ScaledRendering.DotsPerInch * 0.4F));
                }
            }

            // In landscape, bounds loses the button width plus 5 scaled pixels on the right. In
            // portrait, it loses the button height plus 8 scaled pixels at the bottom.
            if (bounds.Width > bounds.Height)
            {
                // Landscape, so place buttons in top-right and bottom-right
                continueBounds = new Rectangle(bounds.Right - sizing.Width,
                    bounds.Bottom - sizing.Height, sizing.Width, sizing.Height);
                exitBounds = new Rectangle(bounds.Right - sizing.Width,
                    bounds.Y, sizing.Width, sizing.Height);
                bounds.Width -= sizing.Width + ScaledRendering.ScaleInt(5);
            }
            else
            {
                // Portrait, place buttons in bottom-right and bottom-left
                continueBounds = new Rectangle(bounds.Right - sizing.Width,
                    bounds.Bottom - sizing.Height, sizing.Width, sizing.Height);
                exitBounds = new Rectangle(bounds.X,
                    bounds.Bottom - sizing.Height, sizing.Width, sizing.Height);
                bounds.Height -= sizing.Height + ScaledRendering.ScaleInt(8);
            }

            // Each button is created once, on the first paint, and keeps its own font instance for
            // as long as it exists.
            if (this.continueButton == null)
            {
                this.continueButton = SkdColorButton.CreateGreen(LanguageStrings.ButtonIAgree);
				this.continueButton.Font = CreateButtonFont();
				this.continueButton.Activate += new EventHandler(OnButtonActivate);
            }

			if (this.exitButton == null)
			{
                this.exitButton = SkdColorButton.CreateRed(LanguageStrings.ButtonExit);
                this.exitButton.Font = CreateButtonFont();
				this.exitButton.Activate += new EventHandler(OnButtonActivate);
			}

			// Bounds are assigned only when they differ, so a repaint at an unchanged size leaves
			// the buttons alone.
			if (this.continueButton.Bounds != continueBounds)
				this.continueButton.Bounds = continueBounds;
			if (this.exitButton.Bounds != exitBounds)
				this.exitButton.Bounds = exitBounds;

            // Both buttons are added together, and only after a licence is set. The check looks at
            // the agree button alone, because the two are always added as a pair.
            if (!Controls.Contains(this.continueButton) && this.deviceLicense != null)
            {
                Controls.Add(this.continueButton);
                Controls.Add(this.exitButton);
            }

            // When blocked, only the exit button remains usable.
            if (this.blocked)
            {
                this.continueButton.Visible = false;
            }
        }

		/// <summary>
		/// Both buttons are disabled and repainted at once before the event is raised, so the
		/// disabled state shows even if a handler takes time, and a second press cannot raise
		/// another event.
		/// </summary>
		private void OnButtonActivate(object sender, EventArgs e)
		{
			continueButton.Enabled = false;
			continueButton.Refresh();

			exitButton.Enabled = false;
			exitButton.Refresh();

			if (sender == continueButton)
			{
				OnContinue(e);
				return;
			}
			if (sender == exitButton)
			{
				OnExit(e);
				return;
			}
		}

        #endregion
        #region Helper methods

        /// <summary>
        /// Returns a new Font on each call. The caller owns it: the measuring copy is disposed
        /// right away, while the buttons keep theirs.
        /// </summary>
        private Font CreateButtonFont()
        {
            return FontSizing.CreateButtonFont(
                FontSizing.NormalFontType.Medium, FontStyle.Bold);
        }

        #endregion
        #region Overridden members

        /// <summary>
        /// The logo may be null if it failed to load in the constructor.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.logo != null)
                this.logo.Dispose();
            base.Dispose(disposing);
        }
        #endregion
        #region Fields

        /// <summary>
        /// Loaded in the constructor and null if the resource could not be read; Paint then skips
        /// the logo.
        /// </summary>
        private Bitmap logo;

        private SkdColorButton continueButton;
        private SkdColorButton exitButton;

        #endregion
        #region Construction

        /// <summary>
        /// Any error while loading the logo is swallowed, so the splash still works without it.
        /// </summary>
        public SplashControl()
        {
		    try
		    {
				this.logo = new Bitmap(typeof(SplashControl).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.pelrozo.bmp"));
		    }
            catch
		    {
		    }
        }

        /// <summary>
        /// Set by SetLicense. It switches the status text to red and hides the agree button.
        /// </summary>
        bool blocked;

        /// <summary>
        /// Blocked is true when the date from AssemblyDateAttribute is later than the licence's
        /// data eligibility expiration. It is also true for an evaluation licence whose expiration
        /// has passed. Invalidate then repaints, so the new texts and buttons appear.
        /// </summary>
        public void SetLicense(PelroZoLicense deviceLicense)
        {
            this.deviceLicense = deviceLicense;

            var attrs = (AssemblyDateAttribute[])typeof(SplashControl).Assembly.GetCustomAttributes(typeof(AssemblyDateAttribute), false);
            this.blocked = attrs[0].Date > deviceLicense.DataEligibilityExpiration;

            if (deviceLicense.Type == PelroZoLicenseType.Evaluation && deviceLicense.DataEligibilityExpiration < DateTime.UtcNow)
            {
                this.blocked = true;
            }

            Invalidate();
        }
        #endregion
    }
}
