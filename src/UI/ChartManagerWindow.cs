/*
 * Lists the installed charts with a status and an optional Load or Unload button for each, plus a
 * label showing the device's memory status. The list is rebuilt when the window loads and whenever
 * the data manager's background-loading status changes, while a one-second timer refreshes only
 * the memory label. Each row asks the window for its chart status every time it draws. A click on
 * a row's button forces or releases that chart through the chart manager.
 */
using System;
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;

namespace Garvelix.PelroZo.UI
{
	internal class ChartManagerWindow : ScaledUIControl
	{
		private DataManager dataManager;
		private ChartManager chartManager;
		private SimpleList list;
		private Timer memoryUpdateTimer;
		private IContainer components;
		private Label lblMemoryStatus;

		public ChartManagerWindow(DataManager dataManager, ChartManager chartManager)
		{
			this.dataManager = dataManager;
			this.chartManager = chartManager;
			InitializeComponent();

			// Dispose removes this handler so the data manager does not keep calling a closed
			// window.
			dataManager.BackgroundLoadingStatusChanged += OnDependentItemChanged;

			list = new SimpleList();
			list.Dock = DockStyle.Fill;
			this.Controls.Add(list);
			// Bringing the Fill-docked list to the front lets it dock last, so it takes the space
			// above the bottom-docked memory label.
			list.BringToFront();

			memoryUpdateTimer = new Timer();
			memoryUpdateTimer.Interval = 1000;
			memoryUpdateTimer.Tick += OnMemoryUpdateTimerTick;
			// This timer is created outside components, so Dispose has to dispose it explicitly.
			memoryUpdateTimer.Enabled = true;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				dataManager.BackgroundLoadingStatusChanged -= OnDependentItemChanged;
				memoryUpdateTimer.Dispose();
			}
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		void OnMemoryUpdateTimerTick(object sender, EventArgs e)
		{
			RefreshMemoryStatus();
		}

		void OnDependentItemChanged(object sender, EventArgs e)
		{
			PopulateListView();
			RefreshMemoryStatus();
		}

		protected internal override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			PopulateListView();
			RefreshMemoryStatus();
		}

		private void RefreshMemoryStatus()
		{
			uint memoryLength, memoryLoad;
			DrawingMethods.GetMemoryStatus(out memoryLength, out memoryLoad);

			// Integer division truncates bytes to whole megabytes; for example, 3,670,016 becomes
			// 3.
			lblMemoryStatus.Text = "Memory Status: " +
				(memoryLoad / 1024 / 1024).ToString("n0") + "mb / " +
				(memoryLength / 1024 / 1024).ToString("n0") + "mb free";
		}

		private void PopulateListView()
		{
			List<SimpleListItem> items = new List<SimpleListItem>();

			// An explanatory text row always comes first, followed by one ChartItem per available
			// chart.
			items.Add(new TextListItem("The charts below are installed on this device and are automatically loaded when you are inside or close to their region."));

			foreach (SkyDataHeaders chart in chartManager.AvailableCharts)
			{
				items.Add(new ChartItem(this, chart));
			}

			list.SetItems(items);
		}

		/// <summary>
		/// The checks run in order of precedence: background loading hides every other status, and
		/// a forced chart reports "Loaded" even when it would also count as auto-loaded.
		/// </summary>
		private string GetChartStatus(SkyDataHeaders chart)
		{
			if (dataManager.IsBackgroundLoading)
			{
				return "Please Wait";
			}
			else if (chartManager.IsChartForced(chart))
			{
				return "Loaded";
			}
			else if (ChartManager.IsChartLoaded(dataManager.GetPackages(), chart.Filename))
			{
				return "Auto Loaded";
			}
			else
			{
				return "Not Loaded";
			}
		}

		private void InitializeComponent()
		{
			this.lblMemoryStatus = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblMemoryStatus
			// 
			this.lblMemoryStatus.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.lblMemoryStatus.Location = new System.Drawing.Point( 0, 191 );
			this.lblMemoryStatus.Name = "lblMemoryStatus";
			this.lblMemoryStatus.Size = new System.Drawing.Size( 291, 20 );
			this.lblMemoryStatus.Text = "label1";
			// 
			// ChartManagerWindow
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 96F, 96F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add( this.lblMemoryStatus );
			this.Name = "ChartManagerWindow";
			this.Size = new System.Drawing.Size( 291, 211 );
			this.Title = "Chart Manager";
			this.ResumeLayout( false );

		}

		private class ChartItem : SimpleListItem
		{
			/// <summary>
			/// Shared by all rows and loaded once by the static constructor.
			/// </summary>
			static Image chartImage;
			private ChartManagerWindow window;
			private SkyDataHeaders chart;
			/// <summary>
			/// Set during Draw and read by ProcessMouseDown; it is Rectangle.Empty when no button
			/// is drawn, and an empty rectangle contains no point, so clicks then fall through.
			/// </summary>
			private Rectangle hyperlinkBounds;

			public ChartItem(ChartManagerWindow window, SkyDataHeaders chart)
			{
				this.window = window;
				this.chart = chart;
			}

			static ChartItem()
			{
				try
				{
					chartImage = new Bitmap(typeof(ChartItem).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.data24.bmp"));
				}
				catch
				{
					// If the embedded bitmap cannot be loaded, a blank white 24×24 image is used
					// instead, so Draw always has an image to draw.
					chartImage = new Bitmap(24, 24);
					using (Graphics graphics = Graphics.FromImage(chartImage))
					{
						graphics.Clear(Color.White);
					}
				}
			}

			public override Size Measure(Graphics graphics, int availableWidth)
			{
				using (Font normalFont = CreateNormalFont())
				{
					Size size = IndependentText.MeasureText(graphics, "aBcDeFg", normalFont, TextFormattingInformation.LeftCentreTextFormat);
					// The row is 1.8 times the sample text height, but at least the minimum button
					// height plus 4 scaled pixels.
					size.Height = (int)(size.Height * 1.8);
					size.Height = Math.Max(size.Height, SkdColorButton.MinimumButtonSize.Height + ScaledRendering.ScaleInt(4));
					return size;
				}
			}

			public override void Draw(DrawingContext context, Rectangle bounds)
			{
				Graphics g = context.Graphics;

				int bitmapGap = ScaledRendering.ScaleInt(2);
				// Shrinks the row by the gap at the top and bottom.
				bounds.Inflate(0, -bitmapGap);

				int iconSize = (int)(bounds.Height * 0.8);
				g.DrawImage(
					chartImage,
					new Rectangle(bounds.X, bounds.Y + bounds.Height / 2 - iconSize/2, iconSize, iconSize),
					new Rectangle(0, 0, chartImage.Width, chartImage.Height),
					GraphicsUnit.Pixel
					);
				bounds.X += iconSize + bitmapGap;
				bounds.Width -= iconSize + bitmapGap;

				int titleWidth = (int)(bounds.Width * 0.3);
				using (Font titleFont = FontSizing.CreateReadingFont(FontSizing.NormalFontType.Medium, FontStyle.Bold))
				{
					IndependentText.DrawText(g, chart.Name, titleFont, new Rectangle(bounds.X, bounds.Y, titleWidth, bounds.Height), TextFormattingInformation.LeftCentreTextFormat, Color.Black);
					bounds.X += titleWidth + bitmapGap;
					bounds.Width -= titleWidth + bitmapGap;
				}

				using (Font normalFont = CreateNormalFont())
				{
					// The status column's width is taken from "Auto Loaded" plus the wider of the
					// "Unload" text and the minimum button width, so the column stays the same
					// width whatever status a row shows.
					Size statusSize = IndependentText.MeasureText(g, "Auto Loaded", normalFont, TextFormattingInformation.LeftCentreTextFormat);
					int statusWidth = statusSize.Width;
					statusWidth += Math.Max(IndependentText.MeasureText(g, "Unload", normalFont, TextFormattingInformation.LeftCentreTextFormat).Width, SkdColorButton.MinimumButtonSize.Width);

					Rectangle statusBounds = new Rectangle(bounds.Right - statusWidth, bounds.Y, statusWidth, bounds.Height);
					bounds.Width -= statusWidth + bitmapGap;

					string statusText = window.GetChartStatus(this.chart);
					statusSize = IndependentText.MeasureText(g, statusText, normalFont, TextFormattingInformation.LeftCentreTextFormat);
					IndependentText.DrawText(g, statusText, normalFont, new Rectangle(statusBounds.X, statusBounds.Y, statusSize.Width, statusBounds.Height), TextFormattingInformation.LeftCentreTextFormat, Color.DarkRed);
					statusBounds.X += statusSize.Width + bitmapGap;
					statusBounds.Width -= statusSize.Width + bitmapGap;

					string actionText = null;
					// No button is shown while background loading is running or when auto chart
					// loading is unavailable. A forced chart offers Unload, a chart that is not
					// loaded offers Load, and an auto-loaded chart gets no button.
					if (!window.dataManager.IsBackgroundLoading && window.chartManager.AutoChartLoadingAvailable)
					{
						if (window.chartManager.IsChartForced(chart))
						{
							actionText = "Unload";
						}
						else if (!ChartManager.IsChartLoaded(window.dataManager.GetPackages(), chart.Filename))
						{
							actionText = "Load";
						}
					}
					if (actionText != null)
					{
						using (Font colorButtonFont = FontSizing.CreateButtonFont(FontSizing.NormalFontType.Medium, FontStyle.Regular))
						{
							Size actionSize = SkdColorButton.GetButtonSize(g, actionText, colorButtonFont);
							// The button is right-aligned in the status column and centred
							// vertically.
							hyperlinkBounds = new Rectangle(statusBounds.Right - actionSize.Width, statusBounds.Y + statusBounds.Height / 2 - actionSize.Height / 2, actionSize.Width, actionSize.Height);

							SkdColorButton.DrawGrayButton(g, hyperlinkBounds, actionText, colorButtonFont);
						}
					}
					else
					{
						hyperlinkBounds = Rectangle.Empty;
					}
				}

				// When the fixed columns use up the whole row, the dates and file size are not
				// drawn.
				if (bounds.Width <= 0)
				{
					return;
				}

				using (Font smallFont = FontSizing.CreateReadingFont(FontSizing.NormalFontType.Small, FontStyle.Regular))
				{
					// The dates take 65% of the remaining width and the file size gets the rest;
					// the size is whole kilobytes, so 2,560,000 bytes shows as 2,500kb.
					int dateWidth = (int)(bounds.Width * 0.65);

					string dateText = chart.ValidFrom.ToString("dd MMM") + " - " + chart.ValidTo.ToString("dd MMM yy");
					IndependentText.DrawText(g, dateText, smallFont, new Rectangle(bounds.X, bounds.Y, dateWidth, bounds.Height), TextFormattingInformation.LeftCentreTextFormat, Color.Black);
					bounds.X += dateWidth + bitmapGap;
					bounds.Width -= dateWidth + bitmapGap;

					string sizeText = (new System.IO.FileInfo(chart.Filename).Length / 1024).ToString("n0") + "kb";
					IndependentText.DrawText(g, sizeText, smallFont, bounds, TextFormattingInformation.LeftCentreTextFormat, Color.Black);
				}
			}

			protected internal override bool ProcessMouseDown(Point point)
			{
				// Repeats Draw's button choice using the current state, and returns true to
				// consume a click that lands on the button.
				if (hyperlinkBounds.Contains(point))
				{
					SkdButtonBase.PlayActivationSound();
					if (window.chartManager.IsChartForced(this.chart))
					{
						window.chartManager.RemoveForcedChart(this.chart);
					}
					else if (!ChartManager.IsChartLoaded(window.dataManager.GetPackages(), chart.Filename))
					{
						window.chartManager.AddForcedChart(this.chart);
					}
					return true;
				}
				return base.ProcessMouseDown(point);
			}
		}

	}
}
