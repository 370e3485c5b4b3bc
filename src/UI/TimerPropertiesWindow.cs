/*
 * Edit form for one ScheduledTimer: a text, an interval of 1 to 120 minutes, and a choice between
 * alert and warning display. A caller either fills it from an existing timer with Populate or
 * keeps the defaults of 10 minutes and alert, shows it, and on OK builds a new timer with
 * CreateTimer. The timer passed to Populate is never modified.
 */
namespace Garvelix.PelroZo.UI
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using Garvelix.PelroZo.Navigation;

    internal class TimerPropertiesWindow : ScaledUIControl
    {
        private SkdButtonBase okButton;
        private System.ComponentModel.IContainer components;
        private InputTextBox textBox1;
        private Label label1;
        private NumericUpDown nudInterval;
        private Label label2;
        private Label label3;
        private RadioButton rdoAlert;
        private RadioButton rdoWarning;

        public TimerPropertiesWindow()
        {
            InitializeComponent();
            this.okButton = SkdColorButton.CreateGreen("Save");
            this.okButton.Activate += new EventHandler(this.OnOkButtonActivate);
            this.Buttons.AddRange(new SkdButtonBase[]
			{
				this.okButton,
			});
        }

        public ScheduledTimer CreateTimer()
        {
            // If the alert option is not checked, the timer is created with the warning display
            // type.
            return new ScheduledTimer(this.textBox1.Text, (int)this.nudInterval.Value, this.rdoAlert.Checked ? ScheduledTimerDisplayType.Alert : ScheduledTimerDisplayType.Warning);
        }

        private void OnOkButtonActivate(object sender, EventArgs e)
        {
            // Save closes the dialog with OK only when the text is not empty; otherwise the press
            // does nothing.
            if (this.textBox1.Text.Length > 0)
            {
                this.DialogResult = DialogResult.OK;
            }
        }

        public void Populate(ScheduledTimer timer)
        {
            this.textBox1.Text = timer.Text;
            // NumericUpDown rejects values outside its Minimum and Maximum, so the duration must
            // lie between 1 and 120.
            this.nudInterval.Value = (decimal)timer.Duration;
            if (timer.DisplayType == ScheduledTimerDisplayType.Alert)
            {
                this.rdoAlert.Checked = true;
            }
            else
            {
                this.rdoWarning.Checked = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.textBox1 = new InputTextBox();
            this.label1 = new Label();
            this.nudInterval = new NumericUpDown();
            this.label2 = new Label();
            this.label3 = new Label();
            this.rdoAlert = new RadioButton();
            this.rdoWarning = new RadioButton();
            this.SuspendLayout();
            //
            // textBox1
            //
            this.textBox1.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.textBox1.Location = new System.Drawing.Point(67, 3);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(151, 21);
            this.textBox1.TabIndex = 0;
            //
            // label1
            //
            this.label1.Location = new System.Drawing.Point(3, 4);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(58, 20);
            this.label1.Text = "Text:";
            //
            // nudInterval
            //
            this.nudInterval.Location = new System.Drawing.Point(67, 30);
            this.nudInterval.Maximum = new decimal(new int[] { 120, 0, 0, 0 });
            this.nudInterval.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudInterval.Name = "nudInterval";
            this.nudInterval.Size = new System.Drawing.Size(71, 22);
            this.nudInterval.TabIndex = 2;
            this.nudInterval.Value = new decimal(new int[] { 10, 0, 0, 0 });
            //
            // label2
            //
            this.label2.Location = new System.Drawing.Point(3, 32);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(58, 20);
            this.label2.Text = "Interval:";
            //
            // label3
            //
            this.label3.Location = new System.Drawing.Point(144, 32);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(58, 20);
            this.label3.Text = "minutes";
            //
            // rdoAlert
            //
            this.rdoAlert.Checked = true;
            this.rdoAlert.Location = new System.Drawing.Point(3, 67);
            this.rdoAlert.Name = "rdoAlert";
            this.rdoAlert.Size = new System.Drawing.Size(166, 20);
            this.rdoAlert.TabIndex = 5;
            this.rdoAlert.Text = "Show for a few seconds";
            //
            // rdoWarning
            //
            this.rdoWarning.Location = new System.Drawing.Point(3, 93);
            this.rdoWarning.Name = "rdoWarning";
            this.rdoWarning.Size = new System.Drawing.Size(199, 20);
            this.rdoWarning.TabIndex = 5;
            this.rdoWarning.TabStop = false;
            this.rdoWarning.Text = "Show until manually dismissed";
            //
            // TimerPropertiesWindow
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.rdoWarning);
            this.Controls.Add(this.rdoAlert);
            this.Controls.Add(this.nudInterval);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBox1);
            this.Name = "TimerPropertiesWindow";
            this.Size = new System.Drawing.Size(221, 294);
            this.Title = "Timer Properties";
            this.ResumeLayout(false);
        }
    }
}
