/*
 * Shows a black full-screen "Rotating Screen..." form and toggles the device orientation between 0
 * and 270 degrees while it is up. RotateScreenShell shows it modally and returns whether it closed
 * with OK. A 500 ms timer drives two steps: the first tick rotates the screen, re-maximizes the
 * supplied form and records landscape mode in the options; the second tick closes the dialog with
 * OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.WindowsCE.Forms;

using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI {
    internal class ScreenRotator : Form {
        private LastDisplayOptions options;
        private Form form;
        private Timer timer;
        private bool showExceptions;
        /// <summary>
        /// False until the first tick has tried to rotate; the next tick then closes the dialog.
        /// </summary>
        private bool rotated;

        public ScreenRotator(LastDisplayOptions options, Form form, bool showExceptions) {
            this.options = options;
            this.form = form;
            this.showExceptions = showExceptions;

            this.FormBorderStyle = FormBorderStyle.None;
            this.WindowState = FormWindowState.Maximized;
            this.ControlBox = false;
            this.Font = FontSizing.CreateReadingFont(FontSizing.NormalFontType.Huge, FontStyle.Regular);

            this.timer = new Timer();
            this.timer.Interval = 500;
            this.timer.Tick +=new EventHandler(this.OnTimerTick);
            this.timer.Enabled = true;
        }

        public static bool RotateScreenShell(LastDisplayOptions options, Form form, bool showExceptions) {
            using (ScreenRotator rotator = new ScreenRotator(options, form, showExceptions)) {
                return rotator.ShowDialog() == DialogResult.OK;
            }
        }

        protected override void Dispose(bool disposing) {
            if (this.timer != null) {
                this.timer.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void OnPaintBackground(PaintEventArgs e) {
            e.Graphics.Clear(Color.Black);
        }

        protected override void OnPaint(PaintEventArgs e) {
            using (TextFormattingInformation tfi = TextFormattingInformation.CreateFormattingInformation(false, false, StringAlignment.Center, StringAlignment.Center, false)) {
                IndependentText.DrawText(e.Graphics, "Rotating Screen...", this.Font, this.ClientRectangle, tfi, Color.White);
            }
        }

        private void OnTimerTick(object sender, EventArgs e) {
            // The timer is stopped while a tick runs, then restarted only after the rotation step,
            // so the closing tick comes 500 ms later.
            timer.Enabled = false;

            if (!rotated) {
                try {
					// Angle0 switches to Angle270; any other orientation, including 90, switches
					// back to Angle0.
					SystemSettings.ScreenOrientation = Microsoft.WindowsCE.Forms.ScreenOrientation.Angle0 == SystemSettings.ScreenOrientation ? 
					Microsoft.WindowsCE.Forms.ScreenOrientation.Angle270 : Microsoft.WindowsCE.Forms.ScreenOrientation.Angle0;
                    // Setting a maximized form to Normal and back to Maximized makes it refit the
                    // rotated screen.
                    if (this.form.WindowState == FormWindowState.Maximized) {
                        this.form.WindowState = FormWindowState.Normal;
                        this.form.WindowState = FormWindowState.Maximized;
                    }
                    // Landscape is read back from the system, so it reflects the orientation
                    // actually applied.
                    this.options.Landscape = SystemSettings.ScreenOrientation == Microsoft.WindowsCE.Forms.ScreenOrientation.Angle90 || SystemSettings.ScreenOrientation == Microsoft.WindowsCE.Forms.ScreenOrientation.Angle270;
                }
                catch {
                    if (showExceptions) {
                        MessageBox.Show("Failed to change the orientation of the screen. This indicates that screen rotation is not supported by this device.", ApplicationEnvironment.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    }
                }

                // Set even when rotation fails, so the dialog still closes with OK and
                // RotateScreenShell returns true.
                rotated = true;
                timer.Enabled = true;
            }
            else {
                this.DialogResult = DialogResult.OK;
            }
        }
    }
}
