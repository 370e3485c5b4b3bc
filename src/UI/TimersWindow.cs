/*
 * Lists the timers held by a TimerService and lets the user add, edit or remove them. Every change
 * goes through the service, and the service's TimersChanged event rebuilds the whole list, so the
 * window never edits its own rows. The list is first filled on load. Edit and Remove are enabled
 * only while a row is selected. Adding and editing both use TimerPropertiesWindow as a modal
 * dialog.
 */
namespace Garvelix.PelroZo.UI
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using Garvelix.PelroZo.Navigation;
    using Garvelix.PelroZo.Drawing;
    using System.Globalization;
    using Garvelix.PelroZo.Properties;

    internal class TimersWindow : ScaledUIControl
    {
        /// <summary>
        /// One row per timer, with the timer's text on the left and its interval in the right 40
        /// percent of the row.
        /// </summary>
        private class TimerListItem : SimpleListItem
        {
            TimersWindow dialog;
            ScheduledTimer timer;

            public TimerListItem(TimersWindow dialog, ScheduledTimer timer)
            {
                this.dialog = dialog;
                this.timer = timer;
            }

            public ScheduledTimer Timer
            {
                get { return timer; }
            }

            /// <summary>
            /// The height is the sample text's height times 1.2, plus 4 scaled pixels, and at least
            /// the minimum button height. For example, 20 becomes 24 and then 28. The returned
            /// width is 0.
            /// </summary>
            public override Size Measure(Graphics graphics, int availableWidth)
            {
                int height;
                using (Font font = CreateExtraLargeFont())
                {
                    Size sizing = IndependentText.MeasureText(graphics, "AaBbCc", font, TextFormattingInformation.LeftCentreTextFormat);
                    height = sizing.Height;

                    height = (int)(height * 1.2);
                    height += ScaledRendering.ScaleInt(4);
                    height = Math.Max(height, SkdColorButton.MinimumButtonSize.Height);
                }
                return new Size(0, height);
            }

            public override void Draw(DrawingContext context, Rectangle bounds)
            {
                Graphics graphics = context.Graphics;

                using (Font font = CreateExtraLargeFont())
                {
                    // For example, on a 200-pixel row the interval gets the right 80 pixels and
                    // the text gets 200 - 80 - 2 = 118 pixels.
                    int durationAllotment = (int)(bounds.Width * 0.4);
                    Rectangle durationBounds = new Rectangle(bounds.Right - durationAllotment, bounds.Y,
                        durationAllotment, bounds.Height);

                    string durationText = "Every " + timer.Duration.ToString(CultureInfo.CurrentCulture) + " minutes";
                    DrawForegroundText(graphics, durationText, font, durationBounds,
                        TextFormattingInformation.LeftCentreTextFormat);
                    bounds.Width -= durationAllotment + ScaledRendering.ScaleInt(2);

					DrawForegroundText(graphics, timer.Text, font, bounds,
						TextFormattingInformation.LeftCentreTextFormat);
                }
            }
        }

        Garvelix.PelroZo.Navigation.TimerService timerService;

        /// <summary>
        /// Subscribes to TimersChanged so the list follows the service; Dispose removes the
        /// subscription again.
        /// </summary>
        public TimersWindow(Garvelix.PelroZo.Navigation.TimerService timerService)
        {
            this.timerService = timerService;
            InitializeComponent();
            this.timerService.TimersChanged += new EventHandler(OnTimersChanged);

            this.addButton = SkdColorButton.CreateBlue("Add");
            this.addButton.Activate += new EventHandler(OnAddButtonActivate);

			this.removeButton = SkdColorButton.CreateBlue("Remove");
			// Edit and Remove start disabled until a row is selected.
			this.removeButton.Enabled = false;
			this.removeButton.Activate += new EventHandler(OnRemoveButtonActivate);

			this.editButton = SkdColorButton.CreateBlue("Edit");
			this.editButton.Enabled = false;
			this.editButton.Activate += new EventHandler(OnEditButtonActivate);

			this.Buttons.AddRange(new SkdButtonBase[]
			{
				this.editButton,
				this.removeButton,
				this.addButton,
			});

            this.list = new SimpleList();
            this.list.Dock = DockStyle.Fill;
            this.list.SupportsSelection = true;
            this.list.TabIndex = 0;
            this.list.SelectedIndexChanged += new EventHandler(this.OnListSelectedIndexChanged);
            this.Controls.Add(this.list);
            // With docking, the control at the front is laid out last, so the Fill list takes the
            // space left after the other docked controls.
            this.list.BringToFront();
        }

        private void OnListSelectedIndexChanged(object sender, EventArgs e)
        {
			// Keeps Edit and Remove enabled only while a row is selected, which makes the casts in
			// their handlers valid.
			this.removeButton.Enabled = !(this.list.SelectedItem == null);
			this.editButton.Enabled = !(this.list.SelectedItem == null);
        }

		private void OnEditButtonActivate(object sender, EventArgs e)
		{
            // Editing replaces the timer: the old one is removed and a new one built from the
            // dialog is added. Cancelling leaves the service unchanged.
            ScheduledTimer timer = ((TimerListItem)this.list.SelectedItem).Timer;

            using (TimerPropertiesWindow dialog = new TimerPropertiesWindow())
            {
                dialog.Populate(timer);

                if (dialog.ShowDialog(null) != DialogResult.OK)
                    return;

                this.timerService.RemoveTimer(timer);
                this.timerService.AddTimer(dialog.CreateTimer());
            }
		}

		private void OnRemoveButtonActivate(object sender, EventArgs e)
		{
            ScheduledTimer timer = ((TimerListItem)this.list.SelectedItem).Timer;
            this.timerService.RemoveTimer(timer);
		}

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removing a new delegate instance works because delegates compare equal when
                // their target and method match.
                this.timerService.TimersChanged -= new EventHandler(OnTimersChanged);
            }

            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        private void OnTimersChanged(object sender, EventArgs e)
        {
            this.PopulateListView();
        }

        #region Fields

        private SkdButtonBase addButton;
        private SkdButtonBase removeButton;
        private SkdButtonBase editButton;
        private SimpleList list;
        private System.ComponentModel.IContainer components;

        #endregion

        /// <summary>
        /// Opens the dialog with its default values under a different title, and adds a new timer
        /// only on OK.
        /// </summary>
        private void OnAddButtonActivate(object sender, EventArgs e)
        {
            using (TimerPropertiesWindow dialog = new TimerPropertiesWindow())
            {
                dialog.Title = "Add Timer";

                if (dialog.ShowDialog(null) != DialogResult.OK)
                    return;

                this.timerService.AddTimer(dialog.CreateTimer());
            }
        }

        #region Lazy initalisation

        /// <summary>
        /// The list is filled when the window loads, not in the constructor.
        /// </summary>
        protected internal override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            this.PopulateListView();
        }

        #endregion

        /// <summary>
        /// Rebuilds every row from the service's current timers and replaces the list's items in
        /// one call.
        /// </summary>
        private void PopulateListView()
        {
            List<SimpleListItem> items = new List<SimpleListItem>();

            foreach (ScheduledTimer timer in this.timerService.Timers)
            {
                items.Add(new TimerListItem(this, timer));
            }
            this.list.SetItems(items);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // TimersWindow
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Name = "TimersWindow";
            this.Size = new System.Drawing.Size(236, 329);
            this.Title = "Timers";
            this.ResumeLayout(false);
        }
    }
}
