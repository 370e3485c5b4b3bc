/*
 * Hosts a ScaledUIControl in a maximized, borderless form that has a painted title bar, a red Back
 * button in the top-right corner, and the control's own buttons, which go in a column on the right
 * in landscape or in a row along the bottom in portrait. LayoutControls measures the button texts
 * and the title, then splits the client area into the title bar, the button cells, a spare strip
 * passed to the control's PaintExtraFeatures, and whatever remains for the control. It runs on
 * every resize, after each input-panel change and from NotifyButtonsChanged(true). The Back key
 * and the Back button both set DialogResult to Cancel. Load and closing events are forwarded to
 * the control, and Dispose detaches the control and its buttons from the form.
 */
#region Using

using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

using Microsoft.WindowsCE.Forms;

using Garvelix.PelroZo.Drawing;

using Garvelix.PelroZo.UI;

#endregion

namespace Garvelix.PelroZo.UI {

    /// <summary>
    /// Provides a way for popping up a ScaledUIPanel in a dialog
    /// </summary>
    internal class ScaledUIDialog : Form {
        /// <summary>
        /// Static and shared by every dialog, both gradient bitmaps are created on the first paint
        /// and reused afterwards, each stretched over one half of the title bar.
        /// </summary>
        private static Bitmap titlebarGradient1;
        private static Bitmap titlebarGradient2;
        private ScaledUIControl control;
        /// <summary>
        /// Pixels kept free at the bottom for the on-screen keyboard; it stays 0 when no InputPanel
        /// could be created.
        /// </summary>
        private int bottomSpace;
        /// <summary>
        /// Spare strip beside the button cells, set by LayoutControls and handed to the control in
        /// OnPaint; if the control has no buttons, layout leaves it unchanged.
        /// </summary>
        private Rectangle extraSpaceBounds;
        private SkdColorButton closeButton;
        /// <summary>
        /// Set by LayoutControls and read by OnPaint, so the title bar is painted where the last
        /// layout placed it.
        /// </summary>
        private Rectangle titleBarBounds;
        /// <summary>
        /// Stays null if the InputPanel constructor throws.
        /// </summary>
        private InputPanel inputPanel;

        /// <summary>
        /// Creates a ScaledUIDialog around the supplied control
        /// </summary>
        public ScaledUIDialog(ScaledUIControl control) {
            this.control = control;

            closeButton = this.CreateCloseButton();
            closeButton.Activate +=new EventHandler(this.OnCloseButtonActivate);
            this.Controls.Add(closeButton);

            this.WindowState = FormWindowState.Maximized;
            this.AutoScaleMode = AutoScaleMode.None;
            this.AutoScroll = false;
            this.ControlBox = false;
            this.FormBorderStyle = FormBorderStyle.None;
            this.KeyPreview = true;
            this.BackColor = control.BackgroundColor;
            this.Text = control.Title;
            this.Controls.Add(control);

            // Passing false adds the control's buttons without positioning them; they get their
            // bounds in LayoutControls, which OnResize calls.
            this.NotifyButtonsChanged(false);

            control.TitleChanged += new EventHandler(this.OnTitleChanged);

            // If construction fails, inputPanel stays null, no handler is attached and bottomSpace
            // remains 0, so layout never reserves keyboard space.
            try {
                inputPanel = new InputPanel();
                inputPanel.EnabledChanged +=new EventHandler(this.OnInputPanelEnabledChanged);
            }
            catch {
                // InputPanel is not supported on the device
            }
        }

        protected override void OnClosing(CancelEventArgs e) {
            // The control receives the same CancelEventArgs after the base handler, so it can
            // still set Cancel and keep the dialog open.
            base.OnClosing(e);
            control.OnClosing(e);
        }

        void OnCloseButtonActivate(object sender, EventArgs e) {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        ///  Create the big red button in the corner
        /// </summary>
        private SkdColorButton CreateCloseButton() {
            SkdColorButton b = SkdColorButton.CreateRed("Back");
            b.Font = FontSizing.CreateButtonFont(FontSizing.NormalFontType.Large, FontStyle.Bold);
            b.TabStop = false;
            b.TabIndex = 999;
            return b;
        }

        protected override void OnKeyDown(KeyEventArgs e) {
            // A hardware key mapped to the Back function closes the dialog the same way the Back
            // button does; all other keys go to the base handler unless already handled.
            PelroZoKeyFunction function = HardwareKeyFunctions.GetKeyFunction(e.KeyCode);

            if (function == PelroZoKeyFunction.Back) {
                this.DialogResult = DialogResult.Cancel;
                e.Handled = true;
                return;
            }
            if (!e.Handled) {
                base.OnKeyDown(e);
            }
        }

        /// <summary>
        /// A shortcut to ShowDialog
        /// </summary>
        public DialogResult ShowDialog(Control owner) {
            // The owner argument is not used; this only calls the parameterless ShowDialog.
            return this.ShowDialog();
        }

        /// <summary>
        /// Create the font to use in the titlebar
        /// </summary>
        private Font CreateTitleBarFont() {
            return FontSizing.CreateReadingFont(FontSizing.NormalFontType.ExtraLarge, FontStyle.Regular);
        }

        protected override void Dispose(bool disposing) {
            // The control and its buttons are removed from Controls before base.Dispose, which
            // disposes the form's child controls, so they survive the dialog and can be shown
            // again.
            if (disposing) {
                try {
                    if (this.inputPanel != null) {
                        this.inputPanel.EnabledChanged -=new EventHandler(this.OnInputPanelEnabledChanged);
                    }
                } catch {}
                this.control.TitleChanged -= new EventHandler(this.OnTitleChanged);
                this.Controls.Remove(this.control);
                foreach (SkdButtonBase button in this.control.Buttons) {
                    this.Controls.Remove(button);
                }
            }
            base.Dispose(disposing);
        }

        protected override void OnResize(EventArgs e) {
            base.OnResize(e);
            this.LayoutControls();
            this.Invalidate();
        }

        public void NotifyButtonsChanged(bool layout) {
            // Remove old buttons
            Control[] controls = new Control[this.Controls.Count];
            this.Controls.CopyTo(controls, 0);
            foreach (Control control in controls) {
                // Any SkdButtonBase child except the Back button is removed, not only the
                // control's previous buttons.
                if (control is SkdButtonBase && control != this.closeButton) {
                    this.Controls.Remove(control);
                }
            }
            // Add new buttons
            foreach (SkdButtonBase button in this.control.Buttons) {
                // Each call creates a new medium bold font for every button.
                button.Font = FontSizing.CreateButtonFont(FontSizing.NormalFontType.Medium, FontStyle.Bold);
                this.Controls.Add(button);
            }
            // Layout the new size
            if (layout) {
                this.LayoutControls();
            }
        }

        private void LayoutControls() {
            // Measure out button size
            using (Graphics g = CreateGraphics()) {
                using (TextFormattingInformation tfi = TextFormattingInformation.CreateFormattingInformation(false, true, StringAlignment.Center, StringAlignment.Center, false)) {

                    // All buttons share one cell size: the widest and tallest measured text among
                    // them.
                    Size buttonSpace = new Size(0, 0);
                    foreach (SkdButtonBase button in this.control.Buttons) {
                        Size textSize = IndependentText.MeasureText(g, button.Text, button.Font, tfi);
                        buttonSpace.Width = Math.Max(buttonSpace.Width, textSize.Width);
                        buttonSpace.Height = Math.Max(buttonSpace.Height, textSize.Height);
                    }
                    // Adds a scaled 4-pixel margin on each side, then enforces a minimum of 0.6 by
                    // 0.4 inch; for example, text 50 by 20 with a scale of 1 gives 58 by 28, and
                    // at 96 dpi the minimum of 57 by 38 raises that to 58 by 38.
                    buttonSpace.Width += ScaledRendering.ScaleInt(4) * 2;
                    buttonSpace.Height += ScaledRendering.ScaleInt(4) * 2;

                    buttonSpace.Width = Math.Max(buttonSpace.Width, (int)(ScaledRendering.DotsPerInch * 0.6));
                    buttonSpace.Height = Math.Max(buttonSpace.Height, (int)(ScaledRendering.DotsPerInch * 0.4));

                    // With no buttons the cell size becomes empty, which skips the button layout
                    // below and gives the control the full area under the title bar.
                    if (this.control.Buttons.Count == 0) {
                        buttonSpace = Size.Empty;
                    }

                    // Layout our nice button layout
                    Rectangle freeShape = this.ClientRectangle;
                    Size titleSize;
                    using (Font titleBarFont = this.CreateTitleBarFont()) {
                        titleSize = IndependentText.MeasureText(g, control.Title, titleBarFont, tfi);
                    }
                    // The title bar is 25 percent taller than the measured title text.
                    titleSize.Height = (int)(titleSize.Height * 1.25);
                    // The Back button is half an inch wide and as tall as the minimum button size;
                    // in landscape it grows to at least the button cell so it lines up with the
                    // button column.
                    int closeButtonWidth = (int)(ScaledRendering.DotsPerInch * 0.5);
                    int closeButtonHeight = SkdColorButton.MinimumButtonSize.Height;
                    if (ClientRectangle.Width > ClientRectangle.Height) {
                        closeButtonWidth = Math.Max(closeButtonWidth, buttonSpace.Width);
                        closeButtonHeight = Math.Max(closeButtonHeight, buttonSpace.Height);
                    }
                    this.closeButton.Bounds = new Rectangle(this.ClientRectangle.Right - closeButtonWidth, this.titleBarBounds.Y, closeButtonWidth, closeButtonHeight);

                    // TitleBar
                    this.titleBarBounds = new Rectangle(freeShape.X, freeShape.Y, this.ClientRectangle.Width - closeButtonWidth, titleSize.Height);
                    // When the control asks for a title bar border, a scaled 4-pixel gap is left
                    // below the bar.
                    int actualTitleBarHeight = this.titleBarBounds.Height + (this.control.TitleBarBorder ? ScaledRendering.ScaleInt(4) : 0);
                    freeShape.Y += actualTitleBarHeight;
                    freeShape.Height -= actualTitleBarHeight;
                    // Leaves room at the bottom for the on-screen keyboard, as last measured in
                    // OnInputPanelEnabledChanged.
                    freeShape.Height -= this.bottomSpace;

                    if (buttonSpace != Size.Empty) {
                        // Buttons
                        if (ClientRectangle.Width > ClientRectangle.Height) {
                            // Landscape: buttons stack upward from the bottom of the free area at
                            // the right edge, first button lowest. With free top 40, bottom 300,
                            // cell height 38 and gap 4, two buttons land at 262 and 220, ypos ends
                            // at 178, and the spare strip runs from 40 with height 176, stopping 4
                            // pixels above the top button; its height is clamped at 0 when buttons
                            // fill the column.
                            int ypos = freeShape.Bottom - buttonSpace.Height;
                            freeShape.Width -= buttonSpace.Width + ScaledRendering.ScaleInt(4);
                            foreach (SkdButtonBase button in this.control.Buttons) {
                                button.Bounds = new Rectangle(ClientRectangle.Right - buttonSpace.Width, ypos, buttonSpace.Width, buttonSpace.Height);
                                ypos -= buttonSpace.Height + ScaledRendering.ScaleInt(4);
                            }
                            this.extraSpaceBounds = new Rectangle(ClientRectangle.Right - buttonSpace.Width, freeShape.Top, buttonSpace.Width, Math.Max(ypos + buttonSpace.Height - freeShape.Top, 0));
                        }
                        else {
                            // Portrait: buttons run right to left along the bottom, first button
                            // rightmost. With free right edge 240, cell width 58 and gap 4, two
                            // buttons land at 182 and 120, xpos ends at 58, and the spare strip
                            // starts at x 0 with width 116, stopping 4 pixels left of the last
                            // button, at the same height as the button row.
                            int xpos = freeShape.Right - buttonSpace.Width;
                            foreach (SkdButtonBase button in this.control.Buttons) {
                                button.Bounds = new Rectangle(xpos, freeShape.Bottom - buttonSpace.Height, buttonSpace.Width, buttonSpace.Height);
                                xpos -= buttonSpace.Width + ScaledRendering.ScaleInt(4);
                            }
                            freeShape.Height -= buttonSpace.Height + ScaledRendering.ScaleInt(4);
                            this.extraSpaceBounds = new Rectangle(0, freeShape.Bottom + ScaledRendering.ScaleInt(4), Math.Max(xpos + buttonSpace.Width, 0), buttonSpace.Height);
                        }
                    }

                    // Control bounds
                    this.control.Bounds = freeShape;
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);

            // Created lazily on the first paint of any dialog and kept for later dialogs.
            if (titlebarGradient1 == null) {
                titlebarGradient1 = ColorUtility.CreateLinearGradientBitmap(25, false, Color.FromArgb(249, 247, 250), Color.FromArgb(231, 226, 230));
            }
            if (titlebarGradient2 == null) {
                titlebarGradient2 = ColorUtility.CreateLinearGradientBitmap(25, false, Color.FromArgb(217, 215, 218), Color.FromArgb(195, 193, 196));
            }

            
            // TitleBar
            e.Graphics.DrawImage(titlebarGradient1, new Rectangle(titleBarBounds.X, titleBarBounds.Y, titleBarBounds.Width, titleBarBounds.Height / 2), new Rectangle(0, 0, titlebarGradient1.Width, titlebarGradient1.Height), GraphicsUnit.Pixel);
            e.Graphics.DrawImage(titlebarGradient2, new Rectangle(titleBarBounds.X, titleBarBounds.Y + (titleBarBounds.Height / 2), titleBarBounds.Width, titleBarBounds.Height / 2), new Rectangle(0, 0, titlebarGradient2.Width, titlebarGradient2.Height), GraphicsUnit.Pixel);
            using (Pen titleBarShadowPen = new Pen(Color.FromArgb(170, 170, 170))) {
                // A grey line along the bottom pixel row of the title bar.
                e.Graphics.DrawLine(titleBarShadowPen, titleBarBounds.X, titleBarBounds.Bottom - 1, titleBarBounds.Right, titleBarBounds.Bottom - 1);
            }
            using (Font titleBarFont = this.CreateTitleBarFont()) {
                using (TextFormattingInformation tfi = TextFormattingInformation.CreateFormattingInformation(false, false, StringAlignment.Center, StringAlignment.Center, true)) {
                    // The title is drawn twice, first in white offset by one pixel and then in
                    // dark grey at the original position, so it looks embossed; the two-pixel
                    // height cut keeps the offset copy inside the bar.
                    Rectangle titleTextBounds = new Rectangle(this.titleBarBounds.X, this.titleBarBounds.Y, this.titleBarBounds.Width, this.titleBarBounds.Height - 2);

                    titleTextBounds.Offset(1, 1);
                    IndependentText.DrawText(e.Graphics, control.Title, titleBarFont, titleTextBounds, tfi, Color.FromArgb(255, 255, 255));
                    titleTextBounds.Offset(-1, -1);
                    IndependentText.DrawText(e.Graphics, control.Title, titleBarFont, titleTextBounds, tfi, Color.FromArgb(60, 60, 60));
                }
            }
            // Squeeze what we have left
            this.control.PaintExtraFeatures(e.Graphics, this.extraSpaceBounds);
        }

        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            control.OnLoad(e);
        }

        private void OnTitleChanged(object sender, EventArgs e) {
            // Only repaints; the title bar height is not measured again until the next
            // LayoutControls call.
            this.Text = control.Title;
            this.Invalidate();
        }

        private void OnInputPanelEnabledChanged(object sender, EventArgs e) {
            // Space is reserved only when the panel is enabled and the visible desktop differs
            // from the working area; for example, a 320-pixel-tall screen with the visible desktop
            // ending at 240 reserves 80 pixels.
            if (inputPanel.Enabled && inputPanel.VisibleDesktop != Screen.PrimaryScreen.WorkingArea) {
                bottomSpace = Screen.PrimaryScreen.Bounds.Height - inputPanel.VisibleDesktop.Bottom;
            }
            else {
                bottomSpace = 0;
            }

            // Layout runs at once, so the control shrinks or grows to match the keyboard.
            LayoutControls();
        }
    }
}
