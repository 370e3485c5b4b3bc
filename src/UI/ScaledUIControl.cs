/*
 * Base user control for content shown in a ScaledUIDialog. ShowDialog wraps the control in a new
 * dialog, shows it modally and disposes the dialog afterward. Close, Hide and DialogResult forward
 * to that dialog through Parent, so they only work while the control is hosted in one. The control
 * also carries a title with a change event, a list of buttons and overridable hooks for loading,
 * closing and extra painting.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Collections.Generic;

namespace Garvelix.PelroZo.UI
{
    /// <summary>
    /// A user control to use in scaled dialog boxes.
    /// </summary>
	internal class ScaledUIControl : UserControl
	{
        public ScaledUIControl()
        {
            BackColor = SystemColors.Window;
            AutoScroll = true;
        }

        protected internal virtual void PaintExtraFeatures(Graphics graphics, Rectangle bounds)
        {
        }

        /// <summary>
        /// This is a separate method from UserControl.OnLoad, and it raises the Load event declared
        /// below, which hides the base one. Subclasses such as NearbyAts override it to do their
        /// first-time setup.
        /// </summary>
        protected internal virtual void OnLoad(EventArgs e)
        {
            if (Load != null)
            {
                Load(this, e);
            }
        }

        protected internal virtual void OnClosing(CancelEventArgs e)
        {
        }

        public DialogResult ShowDialog(Control owner)
        {
            using (ScaledUIDialog dlg = new ScaledUIDialog(this))
            {
                return dlg.ShowDialog(owner);
            }
        }

        public void Close()
        {
            Dialog.Close();
        }

        public void Hide()
        {
            Dialog.Hide();
        }

        protected internal virtual Color BackgroundColor
        {
            get { return SystemColors.Window; }
        }

        protected internal virtual bool TitleBarBorder
        {
            get { return true; }
        }

        [DefaultValue("True")]
        public override bool AutoScroll
        {
            get
            {
                return base.AutoScroll;
            }
            set
            {
                base.AutoScroll = value;
            }
        }

        [DefaultValue("Window")]
        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                base.BackColor = value;
            }
        }

        string title = string.Empty;
        public string Title
        {
            get { return title; }
            set
            {
                // TitleChanged fires only when the value actually changes.
                if (value != title)
                {
                    title = value;
                    OnTitleChanged(EventArgs.Empty);
                }
            }
        }

        protected virtual void OnTitleChanged(EventArgs e)
        {
            if (TitleChanged != null)
            {
                TitleChanged(this, e);
            }
        }
        public event EventHandler TitleChanged;

        public new event EventHandler Load;

        List<SkdButtonBase> buttons = new List<SkdButtonBase>();
        /// <summary>
        /// The live list is returned, so callers add buttons by changing it directly.
        /// </summary>
        public List<SkdButtonBase> Buttons
        {
            get { return buttons; }
        }

        /// <summary>
        /// Casts Parent, so calling Close, Hide or DialogResult before the control sits in a
        /// ScaledUIDialog throws a null reference or an invalid cast exception.
        /// </summary>
        protected ScaledUIDialog Dialog
        {
            get { return (ScaledUIDialog)Parent; }
        }

        public DialogResult DialogResult
        {
            get { return Dialog.DialogResult; }
            set { Dialog.DialogResult = value; }
        }
    }
}
