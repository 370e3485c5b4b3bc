/*
 * Base for push buttons that track a pressed state from the left mouse button and paint in two
 * passes. Pressing sets IsPressed, dragging keeps it true only while the pointer is inside the
 * client area, and releasing while still pressed plays the click sound and raises Activate; every
 * release clears the pressed state. Changes to pressed state, size, enabled state and text
 * invalidate the control, and painting calls PaintBackground and then PaintForeground.
 */
using System;
using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
    internal abstract class SkdButtonBase : DoubleBufferedControl
    {
        private bool isPressed;

        public event EventHandler Activate;

        protected abstract void PaintBackground(Graphics graphics);
        protected abstract void PaintForeground(Graphics graphics);

        protected SkdButtonBase()
        {
        }

        protected SkdButtonBase(string text)
        {
            this.Text = text;
        }

        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                this.IsPressed = true;
            }
        }

        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // Moving off the button clears the press, so a release outside does not activate;
                // moving back on restores it.
                this.IsPressed = this.ClientRectangle.Contains(e.X, e.Y);
            }
        }

        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Checked before IsPressed is cleared below; reversing these steps would stop every
            // activation.
            if (e.Button == System.Windows.Forms.MouseButtons.Left && this.IsPressed)
            {
                OnActivate(EventArgs.Empty);
            }
            this.IsPressed = false;
        }

        protected virtual void OnActivate(EventArgs e)
        {
            // The sound plays even when no handler is attached.
            PlayActivationSound();

            if (Activate != null)
            {
                this.Activate(this, e);
            }
        }

        /// <summary>
        /// Public and static so list controls play the same click sound.
        /// </summary>
        public static void PlayActivationSound()
        {
            SoundService.PlaySound(PelroZoSound.Click);
        }

        public bool IsPressed
        {
            get { return isPressed; }
            set
            {
                // Only a real change invalidates the control.
                if (value != isPressed)
                {
                    this.isPressed = value;
                    this.Invalidate();
                }
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            this.Invalidate();
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            this.Invalidate();
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            this.Invalidate();
        }

        protected override void Paint(DrawingContext context)
        {
            PaintBackground(context.Graphics);
            PaintForeground(context.Graphics);
        }
    }
}
