/*
 * Shows radio frequencies for the journey as a scrollable list with header rows, inside a scaled
 * UI control titled "Radio". PopulateList gets three lists from LivePlogPreparation (current, next
 * and other) and turns each entry into a FrequencyItem row. It builds the list once in OnLoad and
 * rebuilds it each time the position monitor raises ValueChanged, and Dispose removes that
 * handler. Each FrequencyItem draws the callsign on the left and the frequency in a larger font in
 * a fixed-width column on the right.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Garvelix.PelroZo;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.Briefing
{
    class NearbyAts : ScaledUIControl
    {
        private DataManager dataManager;
        private Garvelix.PelroZo.Navigation.NavigationServices navigationServices;
        private Journey journey;
        private SimpleList list;
        private System.ComponentModel.IContainer components;

        public NearbyAts(DataManager dataManager, Garvelix.PelroZo.Navigation.NavigationServices navigationServices, Journey journey)
        {
            this.dataManager = dataManager;
            this.navigationServices = navigationServices;
            this.journey = journey;

            InitializeComponent();

            Panel topEdgePanel = new Panel
            {
                Height = ScaledRendering.ScaleInt(4),
                Dock = DockStyle.Top,
                BackColor = Color.White
            };

            list = new SimpleList
            {
                Dock = DockStyle.Fill
            };
            // Windows Forms docks controls starting from the last one added, so the strip claims
            // the top edge first and the Fill list takes what remains; reversing these two calls
            // would let the list claim the whole area first.
            Controls.Add(list);
            Controls.Add(topEdgePanel);


            // Every position update rebuilds the whole list; Dispose repeats the same monitor
            // lookup to remove this handler.
            navigationServices.NavigationData.GetPositionMonitor(1.0).ValueChanged += OnDependentItemChanged;
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaching here stops the monitor from calling PopulateList on a control that has
                // been disposed.
                navigationServices.NavigationData.GetPositionMonitor(1.0).ValueChanged -= OnDependentItemChanged;
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }


        private void OnDependentItemChanged(object sender, EventArgs e)
        {
            PopulateList();
        }


        /// <summary>
        /// Collects every row locally and hands them over in one SetItems call. Sections come in a
        /// fixed order (current, next, then the rest under category headers), and a section with no
        /// entries gets no header.
        /// </summary>
        private void PopulateList()
        {
            List<SimpleListItem> items = new List<SimpleListItem>();

            List<PlogFrequencyDetail> currentClearances;
            List<PlogFrequencyDetail> nextClearances;
            List<PlogFrequencyDetail> otherClearances;
            LivePlogPreparation.GetCommunicationFrequencies(dataManager, navigationServices, journey,
                                                            out currentClearances, out nextClearances, out otherClearances);

            if (currentClearances.Count != 0)
            {
                items.Add(new HeaderListItem("Flight Information and Clearances (Now)"));

                foreach (PlogFrequencyDetail clearance in currentClearances)
                {
                    items.Add(new FrequencyItem(ColorUtility.Black, clearance.Callsign, clearance.FormattedFrequency));    
                }
            }

            if (nextClearances.Count != 0)
            {
                items.Add(new HeaderListItem("Flight Information and Clearances (Next)"));

                foreach (PlogFrequencyDetail clearance in nextClearances)
                {
                    items.Add(new FrequencyItem(ColorUtility.Black, clearance.Callsign, clearance.FormattedFrequency)); 
                }
            }

            if (otherClearances.Count != 0)
            {
                // A header is added whenever an entry's category differs from the previous
                // entry's, so entries need to arrive grouped by category; categories A, A, B, A
                // give headers A, B and then A again.
                string lastCategory = string.Empty;
                
                foreach (PlogFrequencyDetail clearance in otherClearances)
                {
                    if (clearance.Category != lastCategory)
                    {
                        items.Add(new HeaderListItem(clearance.Category));
                        lastCategory = clearance.Category;
                    }

                    items.Add(new FrequencyItem(ColorUtility.Black, clearance.Callsign, clearance.FormattedFrequency)); 
                }
            }
            
            // When all three lists are empty, the control shows one text row instead of an empty
            // list.
            if (items.Count == 0)
            {
                items.Add(new TextListItem("No frequencies found."));
            }

            list.SetItems(items);
        }


        protected internal override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Fills the list on first display, before any position change arrives, and then resets
            // the cursor to the default.
            PopulateList();

            Cursor.Current = Cursors.Default;
        }


        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // NearbyAts
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Name = "NearbyAts";
            this.Size = new System.Drawing.Size(320, 240);
            this.Title = "Radio";
            this.ResumeLayout(false);
        }


        class FrequencyItem : SimpleListItem
        {
            Color color;
            string callsign;
            string formattedFrequency;

            public FrequencyItem(Color color, string callsign, string formattedFrequency)
            {
                this.color = color;
                this.callsign = callsign;
                this.formattedFrequency = formattedFrequency;
            }

            public override Size Measure(Graphics graphics, int availableWidth)
            {
                using (Font extraLargeFont = CreateExtraLargeFont())
                {
                    Size extraLargeSize = IndependentText.MeasureText(graphics, "AaBbCc", extraLargeFont, TextFormattingInformation.LeftCentreTextFormat);
                    // Only the height is measured: the extra-large sample height plus a fifth, so
                    // a sample 20 pixels high gives a 24-pixel row.
                    extraLargeSize.Height = (int) (extraLargeSize.Height * 1.2);
                    return new Size(0, extraLargeSize.Height);
                }
            }

            public override void Draw(DrawingContext context, Rectangle bounds)
            {
                Graphics graphics = context.Graphics;

                using (Font normalFont = CreateNormalFont())
                {
                    using (Font extraLargeFont = CreateExtraLargeFont())
                    {
                        // The column width comes from a fixed sample string, not the real
                        // frequency, so the column lines up on every row. The column is anchored
                        // to the right edge; with bounds 300 wide, a sample 120 wide and a 4-pixel
                        // gap, the callsign gets 176.
                        Size sampleFrequencySize = IndependentText.MeasureText(graphics, "123.750#", extraLargeFont, TextFormattingInformation.LeftCentreTextFormat);
                        Rectangle frequencyBounds = new Rectangle(bounds.Right - sampleFrequencySize.Width, bounds.Y, sampleFrequencySize.Width, bounds.Height);
                        int callsignWidth = bounds.Width - sampleFrequencySize.Width - ScaledRendering.ScaleInt(4);

                        IndependentText.DrawText(graphics, callsign, normalFont,
                           new Rectangle(bounds.X, bounds.Y, callsignWidth, bounds.Height),
                           TextFormattingInformation.LeftCentreTextFormat, color);

                        // The frequency is always drawn in black, while the callsign uses the
                        // colour passed to the constructor.
                        IndependentText.DrawText(graphics, formattedFrequency, extraLargeFont, frequencyBounds, 
                            TextFormattingInformation.LeftCentreTextFormat, Color.Black);
                    }
                }
            }
        }
    }
}
