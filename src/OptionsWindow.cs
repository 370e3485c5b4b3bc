/*
 * Edits the stored application options on two tabs, one for map and aircraft symbol display and
 * one for navigation. OnLoad copies the current values from environment.Options into the controls.
 * The Save button copies them back and sets DialogResult to OK, and nothing is written to the
 * options before that. While the user edits, the preview box repaints from the controls' current
 * state, so the aircraft symbol reflects choices that are not yet saved.
 */
using System;

using Microsoft.WindowsCE.Forms;

using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using Garvelix.PelroZo.UI;

using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// Options window
	/// </summary>
	internal class OptionsWindow : ScaledUIControl
	{
		/// <summary>
		/// Options source that OnLoad reads from and OnOkButtonActivate writes to.
		/// </summary>
		private ApplicationEnvironment environment;
		private SkdButtonBase okButton;
		private bool loaded = false;
		private Container components = null;
		private TabControl tabControl1;
		private TabPage tabPage4;
		private TabPage tabPage1;
		private TrackBar trkAircraftSize;
		private Label label10;
		private PictureBox picAircraftPreview;
		private CheckBox chkAircraftSolid;
		private PictureBox picFillColor;
		private PictureBox picOutlineColor;
		private Label label11;
		private Label label9;
		private ComboBox cmbTrajectory;
		private Label label3;
		private ComboBox comboMapFontSize;
		private Int32TextBox txtDirectToMinimumRunwayLength;
		private Label label2;
		private CheckBox chkDirectToIncludeUnknown;
		private Label label1;
		private Label label4;
		private ComboBox cmbAircraftSymbol;
		private Label label5;
		private ComboBox cmbGlideSafe;

		public OptionsWindow(ApplicationEnvironment environment)
		{
			this.environment = environment;
			InitializeComponent();

			// Create buttons
			okButton = SkdColorButton.CreateGreen("Save");
			okButton.Activate += OnOkButtonActivate;

			// Add buttons, which will automatically unregister the event handlers upon form disposal
			Buttons.AddRange(new SkdButtonBase[] {okButton});
		}

		private void OnOkButtonActivate(object sender, EventArgs e)
		{
			environment.Options.LastDisplayOptions.ExtraFontSize = comboMapFontSize.SelectedIndex;

			// A value of zero or less is not saved, so the previous minimum runway length stays in
			// place.
			if (txtDirectToMinimumRunwayLength.Value > 0)
			{
				environment.Options.NavigationOptions.MinimumDirectToRunwayLength = txtDirectToMinimumRunwayLength.Value;
			}
			environment.Options.NavigationOptions.DirectToIncludeNoRunways = chkDirectToIncludeUnknown.Checked;
			// This enum cast and the others, here and in OnLoad, depend on the combo items being
			// listed in the same order as the enum values, since the selected index is stored as
			// the value.
			environment.Options.GlideSafeOptions.Mode = (GlideSafeMode) cmbGlideSafe.SelectedIndex;

			// The track bar counts tenths of an inch, so a value of 3 is saved as 0.3 inches.
			environment.Options.AircraftDisplayOptions.SymbolSizeInches = trkAircraftSize.Value / 10.0F;
			environment.Options.AircraftDisplayOptions.TrajectoryDisplay = (TrajectoryDisplayType) cmbTrajectory.SelectedIndex;
			environment.Options.AircraftDisplayOptions.SymbolType = (AircraftSymbolType) cmbAircraftSymbol.SelectedIndex;
			environment.Options.AircraftDisplayOptions.SolidFill = chkAircraftSolid.Checked;
			environment.Options.AircraftDisplayOptions.OutlineColor = picOutlineColor.BackColor;
			environment.Options.AircraftDisplayOptions.FillColor = picFillColor.BackColor;

			this.DialogResult = DialogResult.OK;
		}

		#region Lifecycle overrides

		protected internal override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Only stored values of exactly 1 and 2 select a larger size; any other value,
			// fractional ones included, shows as the first item, and since saving writes back the
			// index, 1.5 would be saved as 0.
			if (environment.Options.LastDisplayOptions.ExtraFontSize == 1f)
			{
				comboMapFontSize.SelectedIndex = 1;
			}
			else if (environment.Options.LastDisplayOptions.ExtraFontSize == 2f)
			{
				comboMapFontSize.SelectedIndex = 2;
			}
			else
			{
				comboMapFontSize.SelectedIndex = 0;
			}

			txtDirectToMinimumRunwayLength.Value = environment.Options.NavigationOptions.MinimumDirectToRunwayLength;
			chkDirectToIncludeUnknown.Checked = environment.Options.NavigationOptions.DirectToIncludeNoRunways;
			cmbGlideSafe.SelectedIndex = (int)environment.Options.GlideSafeOptions.Mode;

			// Converts inches back to tenths; Math.Round rounds halves to even, so 0.25 inches
			// gives 2.5 and becomes 2.
			trkAircraftSize.Value = (int) Math.Round(environment.Options.AircraftDisplayOptions.SymbolSizeInches * 10.0f);
			cmbTrajectory.SelectedIndex = (int) environment.Options.AircraftDisplayOptions.TrajectoryDisplay;
			cmbAircraftSymbol.SelectedIndex = (int) environment.Options.AircraftDisplayOptions.SymbolType;
			chkAircraftSolid.Checked = environment.Options.AircraftDisplayOptions.SolidFill;
			picOutlineColor.BackColor = environment.Options.AircraftDisplayOptions.OutlineColor;
			picFillColor.BackColor = environment.Options.AircraftDisplayOptions.FillColor;

			// Set only after every control has been filled from the stored options.
			this.loaded = true;
		}

		internal static bool TryParseInt(string text, out int result)
		{
			try
			{
				// Any failure to parse, including null, non-numeric text or a number outside the
				// int range, is caught and reported as false with result 0.
				result = int.Parse(text);
				return true;
			}
			catch
			{
				result = 0;
				return false;
			}
		}

		private void picAircraftPreview_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			float symbolSizeInches = (float)trkAircraftSize.Value / 10.0f;
			// Integer division centres the symbol; a 75 by 75 client area puts it at (37, 37).
			PointF position = new PointF(
				picAircraftPreview.ClientRectangle.Width / 2,
				picAircraftPreview.ClientRectangle.Height / 2
				);
			AircraftDisplayOptions options = new AircraftDisplayOptions
			{
				SymbolSizeInches = symbolSizeInches,
				SymbolType = (AircraftSymbolType)cmbAircraftSymbol.SelectedIndex,
				SolidFill = chkAircraftSolid.Checked,
				FillColor = picFillColor.BackColor,
				OutlineColor = picOutlineColor.BackColor
			};

			AircraftRendering.DrawPlanAircraft(
				new DrawingContext(e.Graphics, null),
				options,
				position,
				20f
				);
		}

		/// <summary>
		/// Also wired to the aircraft symbol combo box's SelectedIndexChanged, so changing either
		/// the size or the symbol redraws the preview.
		/// </summary>
		private void trkAircraftSize_ValueChanged(object sender, System.EventArgs e)
		{
			picAircraftPreview.Invalidate();
		}

		private void CycleColors(PictureBox pictureBox)
		{
			// A colour not found in ExampleColors gives -1, which the increment turns into 0, so
			// cycling starts at the first example colour; after the last one it wraps back to
			// index 0.
			int index = Array.IndexOf(AircraftRendering.ExampleColors, pictureBox.BackColor);
			index++;
			if (index == AircraftRendering.ExampleColors.Length)
			{
				index = 0;
			}
			pictureBox.BackColor = AircraftRendering.ExampleColors[index];
			picAircraftPreview.Invalidate();
		}

		private void chkAircraftSolid_CheckStateChanged(object sender, System.EventArgs e)
		{
			picAircraftPreview.Invalidate();
		}

		private void picFillColor_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			CycleColors(picFillColor);
		}

		private void picOutlineColor_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			CycleColors(picOutlineColor);
		}
		#endregion

		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.label3 = new System.Windows.Forms.Label();
			this.comboMapFontSize = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.cmbAircraftSymbol = new System.Windows.Forms.ComboBox();
			this.cmbTrajectory = new System.Windows.Forms.ComboBox();
			this.chkAircraftSolid = new System.Windows.Forms.CheckBox();
			this.picFillColor = new System.Windows.Forms.PictureBox();
			this.picOutlineColor = new System.Windows.Forms.PictureBox();
			this.label11 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.picAircraftPreview = new System.Windows.Forms.PictureBox();
			this.trkAircraftSize = new System.Windows.Forms.TrackBar();
			this.tabPage4 = new System.Windows.Forms.TabPage();
			this.label5 = new System.Windows.Forms.Label();
			this.cmbGlideSafe = new System.Windows.Forms.ComboBox();
			this.chkDirectToIncludeUnknown = new System.Windows.Forms.CheckBox();
			this.label2 = new System.Windows.Forms.Label();
			this.txtDirectToMinimumRunwayLength = new Garvelix.PelroZo.UI.Int32TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.tabControl1.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.tabPage4.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabPage1);
			this.tabControl1.Controls.Add(this.tabPage4);
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Location = new System.Drawing.Point(0, 0);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(240, 320);
			this.tabControl1.TabIndex = 0;
			// 
			// tabPage1
			// 
			this.tabPage1.AutoScroll = true;
			this.tabPage1.Controls.Add(this.label3);
			this.tabPage1.Controls.Add(this.comboMapFontSize);
			this.tabPage1.Controls.Add(this.label4);
			this.tabPage1.Controls.Add(this.label9);
			this.tabPage1.Controls.Add(this.cmbAircraftSymbol);
			this.tabPage1.Controls.Add(this.cmbTrajectory);
			this.tabPage1.Controls.Add(this.chkAircraftSolid);
			this.tabPage1.Controls.Add(this.picFillColor);
			this.tabPage1.Controls.Add(this.picOutlineColor);
			this.tabPage1.Controls.Add(this.label11);
			this.tabPage1.Controls.Add(this.label10);
			this.tabPage1.Controls.Add(this.picAircraftPreview);
			this.tabPage1.Controls.Add(this.trkAircraftSize);
			this.tabPage1.Location = new System.Drawing.Point(0, 0);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Size = new System.Drawing.Size(240, 297);
			this.tabPage1.Text = "Moving Map";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(7, 198);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(120, 20);
			this.label3.Text = "Map Font Size:";
			// 
			// comboMapFontSize
			// 
			this.comboMapFontSize.Items.Add("Small");
			this.comboMapFontSize.Items.Add("Medium");
			this.comboMapFontSize.Items.Add("Large");
			this.comboMapFontSize.Location = new System.Drawing.Point(133, 196);
			this.comboMapFontSize.Name = "comboMapFontSize";
			this.comboMapFontSize.Size = new System.Drawing.Size(100, 22);
			this.comboMapFontSize.TabIndex = 43;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(7, 142);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(120, 20);
			this.label4.Text = "Aircraft Symbol:";
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(7, 170);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(120, 20);
			this.label9.Text = "Trajectory Display:";
			// 
			// cmbAircraftSymbol
			// 
			this.cmbAircraftSymbol.Items.Add("Aeroplane");
			this.cmbAircraftSymbol.Items.Add("Helicopter");
			this.cmbAircraftSymbol.Items.Add("Glider");
			this.cmbAircraftSymbol.Items.Add("Microlight");
			this.cmbAircraftSymbol.Location = new System.Drawing.Point(133, 140);
			this.cmbAircraftSymbol.Name = "cmbAircraftSymbol";
			this.cmbAircraftSymbol.Size = new System.Drawing.Size(100, 22);
			this.cmbAircraftSymbol.TabIndex = 16;
			this.cmbAircraftSymbol.SelectedIndexChanged += new System.EventHandler(this.trkAircraftSize_ValueChanged);
			// 
			// cmbTrajectory
			// 
			this.cmbTrajectory.Items.Add("None");
			this.cmbTrajectory.Items.Add("Distance Ahead");
			this.cmbTrajectory.Items.Add("Time Ahead");
			this.cmbTrajectory.Location = new System.Drawing.Point(133, 168);
			this.cmbTrajectory.Name = "cmbTrajectory";
			this.cmbTrajectory.Size = new System.Drawing.Size(100, 22);
			this.cmbTrajectory.TabIndex = 16;
			// 
			// chkAircraftSolid
			// 
			this.chkAircraftSolid.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.chkAircraftSolid.Location = new System.Drawing.Point(159, 101);
			this.chkAircraftSolid.Name = "chkAircraftSolid";
			this.chkAircraftSolid.Size = new System.Drawing.Size(75, 20);
			this.chkAircraftSolid.TabIndex = 8;
			this.chkAircraftSolid.Text = "Solid";
			this.chkAircraftSolid.CheckStateChanged += new System.EventHandler(this.chkAircraftSolid_CheckStateChanged);
			// 
			// picFillColor
			// 
			this.picFillColor.Location = new System.Drawing.Point(76, 101);
			this.picFillColor.Name = "picFillColor";
			this.picFillColor.Size = new System.Drawing.Size(63, 26);
			this.picFillColor.MouseDown += new System.Windows.Forms.MouseEventHandler(this.picFillColor_MouseDown);
			// 
			// picOutlineColor
			// 
			this.picOutlineColor.Location = new System.Drawing.Point(7, 101);
			this.picOutlineColor.Name = "picOutlineColor";
			this.picOutlineColor.Size = new System.Drawing.Size(63, 26);
			this.picOutlineColor.MouseDown += new System.Windows.Forms.MouseEventHandler(this.picOutlineColor_MouseDown);
			// 
			// label11
			// 
			this.label11.Location = new System.Drawing.Point(7, 78);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(145, 20);
			this.label11.Text = "Colours:";
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point(7, 7);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(145, 20);
			this.label10.Text = "Aircraft Symbol Size:";
			// 
			// picAircraftPreview
			// 
			this.picAircraftPreview.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.picAircraftPreview.Location = new System.Drawing.Point(159, 7);
			this.picAircraftPreview.Name = "picAircraftPreview";
			this.picAircraftPreview.Size = new System.Drawing.Size(75, 75);
			this.picAircraftPreview.Paint += new System.Windows.Forms.PaintEventHandler(this.picAircraftPreview_Paint);
			// 
			// trkAircraftSize
			// 
			this.trkAircraftSize.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.trkAircraftSize.LargeChange = 1;
			this.trkAircraftSize.Location = new System.Drawing.Point(7, 30);
			this.trkAircraftSize.Minimum = 2;
			this.trkAircraftSize.Name = "trkAircraftSize";
			this.trkAircraftSize.Size = new System.Drawing.Size(146, 45);
			this.trkAircraftSize.TabIndex = 2;
			this.trkAircraftSize.Value = 3;
			this.trkAircraftSize.ValueChanged += new System.EventHandler(this.trkAircraftSize_ValueChanged);
			// 
			// tabPage4
			// 
			this.tabPage4.AutoScroll = true;
			this.tabPage4.Controls.Add(this.label5);
			this.tabPage4.Controls.Add(this.cmbGlideSafe);
			this.tabPage4.Controls.Add(this.chkDirectToIncludeUnknown);
			this.tabPage4.Controls.Add(this.label2);
			this.tabPage4.Controls.Add(this.txtDirectToMinimumRunwayLength);
			this.tabPage4.Controls.Add(this.label1);
			this.tabPage4.Location = new System.Drawing.Point(0, 0);
			this.tabPage4.Name = "tabPage4";
			this.tabPage4.Size = new System.Drawing.Size(240, 297);
			this.tabPage4.Text = "Navigation";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(7, 91);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(90, 20);
			this.label5.Text = "GlideSafe:";
			// 
			// cmbGlideSafe
			// 
			this.cmbGlideSafe.Items.Add("Off");
			this.cmbGlideSafe.Items.Add("When Over Water");
			this.cmbGlideSafe.Items.Add("On");
			this.cmbGlideSafe.Location = new System.Drawing.Point(103, 89);
			this.cmbGlideSafe.Name = "cmbGlideSafe";
			this.cmbGlideSafe.Size = new System.Drawing.Size(130, 22);
			this.cmbGlideSafe.TabIndex = 49;
			// 
			// chkDirectToIncludeUnknown
			// 
			this.chkDirectToIncludeUnknown.Location = new System.Drawing.Point(3, 54);
			this.chkDirectToIncludeUnknown.Name = "chkDirectToIncludeUnknown";
			this.chkDirectToIncludeUnknown.Size = new System.Drawing.Size(232, 20);
			this.chkDirectToIncludeUnknown.TabIndex = 45;
			this.chkDirectToIncludeUnknown.Text = "Include Runways of Unknown Length";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(85, 30);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(53, 18);
			this.label2.Text = "metres";
			// 
			// txtDirectToMinimumRunwayLength
			// 
			this.txtDirectToMinimumRunwayLength.Location = new System.Drawing.Point(3, 27);
			this.txtDirectToMinimumRunwayLength.Name = "txtDirectToMinimumRunwayLength";
			this.txtDirectToMinimumRunwayLength.Size = new System.Drawing.Size(73, 21);
			this.txtDirectToMinimumRunwayLength.TabIndex = 41;
			this.txtDirectToMinimumRunwayLength.Value = 700;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(3, 4);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(226, 20);
			this.label1.Text = "Direct To Minimum Runway Length:";
			// 
			// OptionsWindow
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.tabControl1);
			this.Name = "OptionsWindow";
			this.Size = new System.Drawing.Size(240, 320);
			this.Title = "Preferences";
			this.tabControl1.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tabPage4.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
