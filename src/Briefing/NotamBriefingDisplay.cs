/*
 * Shows a narrow-route NOTAM briefing as a scrolling list on the first tab, with a Filters tab for
 * an effective-date range and a Download tab that lists FIRs with check boxes. OnLoad fills the
 * FIR list first and then checks the FIRs the route passes through, plus the one holding the
 * aircraft. It then sets the date pickers from the shared mapping options and builds the briefing
 * list. PopulateListView runs again whenever the NOTAM manager raises NotamsChanged. The
 * subscription is made in the constructor and removed in Dispose. Download clears the stored
 * packages and fetches one briefing per checked FIR, while Apply writes the picker dates back to
 * the mapping options.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Garvelix.PelroZo.UI;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Drawing;
using System.Drawing;
using Garvelix.PelroZo.Planning;

namespace Garvelix.PelroZo.Briefing
{
    /// <summary>
    /// Scaled control whose briefing list is built in code rather than in InitializeComponent,
    /// because its rows are custom SimpleListItem subclasses.
    /// </summary>
    internal class NotamBriefingDisplay : ScaledUIControl
    {
        #region Sub Classes

        /// <summary>
        /// Row for a briefing warning: a gradient bar in the warning's colours with top and bottom
        /// border lines, and the warning text drawn in the warning's text colour.
        /// </summary>
        private class PlanningWarningItem : SimpleListItem
        {
            /// <summary>
            /// Shared by every instance and keyed by colour set, so each distinct set builds its
            /// gradient bitmap once; bitmaps stay in this static dictionary after rows are
            /// discarded.
            /// </summary>
            private static Dictionary<PelroZoWarningColors, Bitmap> gradients;
            private PlanningWarning warning;

            static PlanningWarningItem()
            {
                gradients = new Dictionary<PelroZoWarningColors, Bitmap>();
            }

            public PlanningWarningItem(PlanningWarning warning)
            {
                this.warning = warning;
            }

            TextFormattingInformation CreateTextFormat()
            {
                return TextFormattingInformation.CreateFormattingInformation(false, true, StringAlignment.Near, StringAlignment.Near, false);
            }

            /// <summary>
            /// Height is the wrapped text height plus 4 scaled pixels above and below, the same
            /// inset Draw removes; at scale 1 a 30-pixel text block gives a 38-pixel row.
            /// </summary>
            public override Size Measure(Graphics graphics, int availableWidth)
            {
                using (Font font = CreateLargeFont())
                using (TextFormattingInformation tf = CreateTextFormat())
                {
                    Size ret = (IndependentText.MeasureText(graphics, warning.Text, font, availableWidth, tf));
                    ret.Height += (ScaledRendering.ScaleInt(4)) * 2;
                    return ret;
                }
            }

            public override void DrawBackground(Graphics graphics, Rectangle bounds)
            {
                // Widens the background by the parent's horizontal padding on each side, so the
                // bar spans the full row while the text in Draw stays inside the padding.
                bounds.Inflate(parent.HorizontalPadding, 0);
                this.DrawShinyBar(graphics, bounds, warning.Colors);
            }

            void DrawShinyBar(Graphics graphics, Rectangle bounds, PelroZoWarningColors warningColors)
            {
                Bitmap gradient;
                // Looks up the gradient for this colour set and creates and stores it only on the
                // first miss.
                if (!gradients.TryGetValue(warningColors, out gradient))
                {
                    gradient = ColorUtility.CreateDoubleLinearGradientBitmap(25, warningColors.Background1, warningColors.Background2, warningColors.Background3, warningColors.Background4);
                    gradients[warningColors] = gradient;
                }
                ColorUtility.DrawGradient(graphics, gradient, bounds);

                using (Pen borderPen = new Pen(warningColors.Border))
                {
                    // Lines run from X to Right - 1 because Right is one pixel past the last
                    // column inside the bounds; the same holds for Bottom - 1 on the lower edge.
                    graphics.DrawLine(borderPen, bounds.X, bounds.Y, bounds.Right - 1, bounds.Y);
                }
                using (Pen borderPen = new Pen(warningColors.Border))
                {
                    graphics.DrawLine(borderPen, bounds.X, bounds.Bottom - 1, bounds.Right - 1, bounds.Bottom - 1);
                }
            }

            public override void Draw(DrawingContext context, Rectangle bounds)
            {
                // Removes the 4 scaled pixels top and bottom that Measure added, so the text sits
                // vertically centred in the extra space.
                bounds.Inflate(0, -ScaledRendering.ScaleInt(4));

                using (Font font = CreateLargeFont())
                using (TextFormattingInformation tf = CreateTextFormat())
                {
                    Color color = warning.Colors.Text;
                    IndependentText.DrawText(context.Graphics, warning.Text, font, bounds, tf, color);
                }
            }
        }

        /// <summary>
        /// Row that shows a NOTAM's ItemE text as one flowing paragraph inside a light gradient box
        /// with a grey outline.
        /// </summary>
        public class NotamTextItem : SimpleListItem
        {
            const int VERTICALMARGIN = 3;
            const int PADDING = 4;

            Notam notam;
            string text;

            static Bitmap gradientBitmap;

            public NotamTextItem(Notam notam)
            {
                this.notam = notam;
                this.text = notam.ItemE;
                // CRLF is folded to LF before LF becomes a space, so "A\r\nB" yields "A B";
                // replacing only LF would leave a stray carriage return in the text.
                this.text = this.text.Replace("\r\n", "\n");
                this.text = this.text.Replace("\n", " ");
            }

            Font CreateFont()
            {
                return FontSizing.CreateReadingFont(FontSizing.NormalFontType.Small, FontStyle.Regular);
            }

            TextFormattingInformation CreateTextFormat()
            {
                return TextFormattingInformation.CreateFormattingInformation(false, true, StringAlignment.Near, StringAlignment.Near, false);
            }

            public override Size Measure(Graphics graphics, int availableWidth)
            {
                // Narrows the wrap width by the 4-pixel text inset on both sides, the same width
                // Draw uses, so the measured height is not too small.
                availableWidth -= ScaledRendering.ScaleInt(PADDING) * 2;

                int textHeight;
                using (Font font = CreateFont())
                using (TextFormattingInformation tf = CreateTextFormat())
                {
                    textHeight = IndependentText.MeasureText(graphics, this.text, font, availableWidth, tf).Height;
                    // Width is returned as 0; height is text plus inner padding and outer margin
                    // on both sides, so at scale 1 a 40-pixel text gives 40 + 8 + 6 = 54.
                    return new Size(0, textHeight + ((ScaledRendering.ScaleInt(PADDING)) * 2 + (ScaledRendering.ScaleInt(VERTICALMARGIN) * 2)));
                }
            }

            public override void Draw(DrawingContext context, Rectangle bounds)
            {
                Graphics graphics = context.Graphics;

                // Takes off the outer margin; what remains is the box that gets the gradient and
                // outline.
                bounds.Inflate(0, -ScaledRendering.ScaleInt(VERTICALMARGIN));
                
                // Created lazily on the first draw and shared by every text row through the static
                // field.
                if (gradientBitmap == null)
                {
                    gradientBitmap = ColorUtility.CreateLinearGradientBitmap(20, false, Color.White, Color.FromArgb(240, 240, 240));
                }
                ColorUtility.DrawGradient(graphics, gradientBitmap, bounds);

                using (Pen p = new Pen(Color.FromArgb(221, 221, 221), 1.0f))
                {
                    graphics.DrawRectangle(p, bounds);
                }

                // Inner padding on all sides; the horizontal part matches the width Measure
                // subtracted before wrapping.
                bounds.Inflate(-ScaledRendering.ScaleInt(PADDING), -ScaledRendering.ScaleInt(PADDING));

                using (Font font = CreateFont())
                using (TextFormattingInformation tf = CreateTextFormat())
                {
                    IndependentText.DrawText(graphics, this.text, font, bounds, tf, Color.DarkBlue);
                }
            }
        }

        /// <summary>
        /// Row that heads each NOTAM: a coloured bar at the left, then a bold subject line above an
        /// italic grey line giving when it applies.
        /// </summary>
        public class NotamHeaderItem : SimpleListItem
        {
            const int VERTICALMARGIN = 2;
            const int BARWIDTH = 4;
            const int BARPADDING = 3;
            const int TEXTPADDING = 3;

            Notam notam;
            string text1;
            string text2;

            public NotamHeaderItem(Notam notam)
            {
                this.notam = notam;
                // Both strings are computed once here; Measure and Draw use the stored copies.
                this.text1 = NotamInterpretation.GetNotamSubject(notam);
                this.text2 = NotamInterpretation.GetNotamWhen(notam);
            }

            Font CreateSubjectFont()
            {
                return FontSizing.CreateReadingFont(FontSizing.NormalFontType.Medium, FontStyle.Bold);
            }

            Font CreateWhenFont()
            {
                return FontSizing.CreateReadingFont(FontSizing.NormalFontType.Medium, FontStyle.Italic);
            }

            TextFormattingInformation CreateTextFormat()
            {
                return TextFormattingInformation.CreateFormattingInformation(false, true, StringAlignment.Near, StringAlignment.Near, false);
            }

            public override Size Measure(Graphics graphics, int availableWidth)
            {
                // Wrap width excludes the 4 scaled-pixel bar and the bar padding, the same amount
                // Draw shifts the text to the right.
                availableWidth -= ScaledRendering.ScaleInt(4) + ScaledRendering.ScaleInt(BARPADDING);

                int textHeight1;
                int textHeight2;
                using (Font fontSubject = CreateSubjectFont())
                using (Font fontWhen = CreateWhenFont())
                using (TextFormattingInformation tf = CreateTextFormat())
                {
                    Size size1 = IndependentText.MeasureText(graphics, this.text1, fontSubject, availableWidth, tf);
                    textHeight1 = size1.Height;
                    textHeight2 = IndependentText.MeasureText(graphics, this.text2, fontWhen, availableWidth, tf).Height;
                    // Subject height, padding, when height and both margins; at scale 1 with 18-
                    // and 15-pixel lines this gives 18 + 3 + 15 + 4 = 40.
                    return new Size(0, textHeight1 + ScaledRendering.ScaleInt(TEXTPADDING) + textHeight2 + ((ScaledRendering.ScaleInt(VERTICALMARGIN)) * 2));
                }
            }

            public override void Draw(DrawingContext context, Rectangle bounds)
            {
                Graphics graphics = context.Graphics;

                bounds.Inflate(0, -ScaledRendering.ScaleInt(VERTICALMARGIN));

                // The bar runs the full height of the margin-reduced bounds at the row's left
                // edge.
                Rectangle barBounds = new Rectangle(bounds.X, bounds.Y, ScaledRendering.ScaleInt(BARWIDTH), bounds.Height);
                // Only the colour of the chart pen is used, so the bar matches how this NOTAM is
                // coloured by ChartRenderer.
                PelroZoPen linePen = ChartRenderer.CreateNotamPen(notam, 6.0f);
                using (Brush brush = new SolidBrush(linePen.Color))
                {
                    graphics.FillRectangle(brush, barBounds);
                }

                bounds.X += ScaledRendering.ScaleInt(4) + ScaledRendering.ScaleInt(BARPADDING);
                bounds.Width -= ScaledRendering.ScaleInt(4) + ScaledRendering.ScaleInt(BARPADDING);
                using (Font fontSubject = CreateSubjectFont())
                using (Font fontWhen = CreateWhenFont())
                using (TextFormattingInformation tf = CreateTextFormat())
                {
                    // The subject is measured again at the drawing width so the second line can be
                    // placed directly beneath it.
                    Size size1 = IndependentText.MeasureText(graphics, this.text1, fontSubject, bounds.Width, tf);
                    IndependentText.DrawText(graphics, this.text1, fontSubject, new Rectangle(bounds.X, bounds.Y, bounds.Width, size1.Height), tf, Color.Black);

                    // Moves the drawing area down past the subject and the gap before the when
                    // line.
                    bounds.Y += size1.Height + TEXTPADDING;
                    bounds.Height -= size1.Height + TEXTPADDING;

                    size1 = IndependentText.MeasureText(graphics, this.text2, fontWhen, bounds.Width, tf);
                    IndependentText.DrawText(graphics, this.text2, fontWhen, new Rectangle(bounds.X, bounds.Y, bounds.Width, size1.Height), tf, Color.FromArgb(102, 102, 102));
                }
            }
        }
        #endregion

        /// <summary>
        /// The environment supplies every manager this control reads: data, charts, trip, in-flight
        /// services, licensing and interface.
        /// </summary>
        ApplicationEnvironment environment;
        /// <summary>
        /// The same options object exposed by the NOTAM manager, so Apply changes the dates it
        /// holds.
        /// </summary>
        NotamMappingOptions mappingOptions;
        /// <summary>
        /// Created in the constructor and filled by PopulateListView.
        /// </summary>
        SimpleList list;

        private System.ComponentModel.IContainer components;
        private TabControl tabControl1;
        private TabPage tabPageBriefing;
        private TabPage tabPage2;
        private TabPage tabPage3;
        private Label label4;
        private DateTimePicker dtTo;
        private DateTimePicker dtFrom;
        private Label label3;
        private Label lblTimeUnits;
        private Panel panel1;
        private Label lblNotamCount;
        private ListView lvwFir;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private Panel panel3;
        private SkdImageButton btnApplyFilters;
        private Panel panel2;
        private SkdImageButton btnDownload;

        public NotamBriefingDisplay(ApplicationEnvironment environment)
        {
            this.environment = environment;
            // Options are read before InitializeComponent; OnLoad later copies their dates into
            // the pickers.
            this.mappingOptions = environment.DataManager.NotamManager.MappingOptions;

            // Must run before tabPageBriefing is used below, since the page is created inside it.
            this.InitializeComponent();

            // Detached again in Dispose.
            environment.DataManager.NotamManager.NotamsChanged += this.OnNotamsChanged;
            
            this.list = new SimpleList();
            this.list.Dock = DockStyle.Fill;
            tabPageBriefing.Controls.Add(this.list);
            // Places the list at the top of the page's z-order.
            list.BringToFront();

            // For these two SKUs the Download tab is removed, but lvwFir still exists and Firs
            // still reads and writes its check boxes.
            if (environment.Licensing.Licenses.NavigationLicense.Sku == PelroZoSku.MobileSD || environment.Licensing.Licenses.NavigationLicense.Sku == PelroZoSku.MobileMD)
            {
                tabControl1.Controls.Remove(tabPage2);
            }

            // Opens on the Briefing tab.
            tabControl1.SelectedIndex = 0;
        }

        /// <summary>
        /// Uses the chart manager's FIR list when automatic chart loading is available, otherwise
        /// every airspace held by the airspace manager.
        /// </summary>
        IEnumerable<AirspaceEntity> GetFirs()
        {
            if (environment.ChartManager.AutoChartLoadingAvailable)
            {
                return environment.ChartManager.AvailableFirs;
            }
            else
            {
                return environment.DataManager.AirspaceManager;
            }
        }

        private void OnDownloadButtonActivate(object sender, EventArgs e)
        {
            this.Download();
        }

        /// <summary>
        /// PopulateFirList must run before PreselectFirsInList, because the Firs setter only checks
        /// items already in lvwFir.
        /// </summary>
        protected internal override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            this.PopulateFirList();
            this.PreselectFirsInList();

            // Dates are converted for display and marked Unspecified so the picker shows the
            // converted wall-clock value; btnUpdateFilters_Click converts them back.
            dtFrom.Value = DateTime.SpecifyKind(FormattingOptions.Default.ConvertDateTime(mappingOptions.MinDate), DateTimeKind.Unspecified);
            dtTo.Value = DateTime.SpecifyKind(FormattingOptions.Default.ConvertDateTime(mappingOptions.MaxDate), DateTimeKind.Unspecified);

            // The date pickers and the Apply button are enabled only when the selected journey
            // allows manual dates.
            dtFrom.Enabled = NotamMappingOptions.ShouldAllowManualDates(environment.Trip.SelectedJourney);
            dtTo.Enabled = NotamMappingOptions.ShouldAllowManualDates(environment.Trip.SelectedJourney);
            btnApplyFilters.Enabled = NotamMappingOptions.ShouldAllowManualDates(environment.Trip.SelectedJourney);
            lblTimeUnits.Text = FormattingOptions.Default.GetTimeUnits();

            this.PopulateListView();

            // Resets the cursor to the default once loading is finished.
            Cursor.Current = Cursors.Default;
        }

        void PreselectFirsInList()
        {
            // Starts from the FIRs that a 5.0-wide corridor around the selected journey
            // penetrates, the same width PopulateListView uses.
            List<AirspaceEntity> firs = NarrowRouteBrief.GetPenetratedFirs(GetFirs(), environment.InFlightServices.ApproachingFeaturesData, 5.0, environment.Trip.SelectedJourney);

            // Also add the FIR the aircraft is currently in
            EarthPosition planePos = (environment.InFlightServices.NavigationData.Position == EarthPosition.Unknown) ? environment.Interface.Map.Projection.CentrePoint : environment.InFlightServices.NavigationData.Position;
            // Stops at the first FIR whose polygon holds the position, so at most one extra FIR is
            // added, and never as a duplicate.
            foreach (AirspaceEntity fir in this.GetFirs())
            {
                // The clipping region is checked first to avoid a slow point-in-polygon test on every FIR
                if (fir.Type == AirspaceType.FlightInformationRegion)
                {
                    if (fir.Geometry.ClippingRegion.Contains(planePos))
                    {
                        if (GeometryUtilities.PointInPolygon(fir.Geometry.GetPoints(), planePos))
                        {
                            if (!firs.Contains(fir))
                            {
                                firs.Add(fir);
                            }
                            break;
                        }
                    }
                }
            }
            // With no FIRs found the existing check state is left as it is; otherwise Firs is
            // overwritten.
            if (firs.Count != 0)
            {
                List<IcaoEntity> icaos = new List<IcaoEntity>(firs.Count);
                foreach (AirspaceEntity fir in firs)
                {
                    // Entries without a valid ICAO identifier are skipped and stay unchecked.
                    if (IcaoEntity.IsValidIdentifier(fir.Identifier))
                    {
                        icaos.Add(IcaoEntity.GetIcaoEntity(fir.Identifier));
                    }
                }
                // The setter checks matching items and unchecks every other one.
                this.Firs = icaos.ToArray();
            }
        }

        /// <summary>
        /// Keeps only FIR-type airspaces with valid identifiers and lists them by name, showing the
        /// name and identifier as columns.
        /// </summary>
        void PopulateFirList()
        {
            List<AirspaceEntity> firList = new List<AirspaceEntity>(50);
            foreach (AirspaceEntity fir in this.GetFirs())
            {
                if (fir.Type == AirspaceType.FlightInformationRegion && IcaoEntity.IsValidIdentifier(fir.Identifier))
                {
                    firList.Add(fir);
                }
            }
            // string.CompareTo gives a culture-sensitive ordering by name.
            firList.Sort(delegate(AirspaceEntity s1, AirspaceEntity s2)
            {
                return s1.Name.CompareTo(s2.Name);
            });
            foreach (AirspaceEntity fir in firList)
            {
                ListViewItem item = new ListViewItem(new string[] { fir.Name, fir.Identifier });
                // The Tag holds the airspace entity, which the Firs getter and setter cast back.
                item.Tag = fir;
                lvwFir.Items.Add(item);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches the handler so the manager no longer holds this control or rebuilds its
                // list after disposal.
                environment.DataManager.NotamManager.NotamsChanged -= this.OnNotamsChanged;
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        void OnNotamsChanged(object sender, EventArgs e)
        {
            PopulateListView();
        }

        /// <summary>
        /// Rebuilds the whole list from a fresh narrow-route brief each time it is called.
        /// </summary>
        void PopulateListView()
        {
            List<SimpleListItem> items = new List<SimpleListItem>(50);

            NotamNarrowRouteBriefParameters args = new NotamNarrowRouteBriefParameters();
            args.DataManager = environment.DataManager;
            args.EnrouteAndWarningNotams = null;
            args.Journey = environment.Trip.SelectedJourney;
            args.PenetrationDataSupply = environment.InFlightServices.ApproachingFeaturesData;
            // Route width 5.0 and height 10, in hundreds of feet, set the corridor for the brief.
            args.RouteWidth = 5.0;
            args.RouteHeightHundredsOfFeet = 10;
            args.NotamDownloadManager = environment.NotamDownloadManager;

            NotamBriefing briefing = NarrowRouteBrief.PrepareNarrowRouteBrief(args);

            // Row order is all warnings first, then for each category a header row followed by two
            // rows per NOTAM.
            foreach (PlanningWarning warning in briefing.Warnings)
            {
                items.Add(new PlanningWarningItem(warning));
            }

            int notamCount = 0;
            foreach (NotamBriefingCategory category in briefing.Categories)
            {
                items.Add(new HeaderListItem(category.Heading));
                foreach (Notam notam in category.Notams)
                {
                    items.Add(new NotamHeaderItem(notam));
                    items.Add(new NotamTextItem(notam));
                    notamCount++;
                }
            }
            // When nothing is shown, the message depends on whether the selected journey has any
            // legs.
            if (notamCount == 0)
            {
                if (environment.Trip.SelectedJourney.Legs.Count == 0)
                {
                    items.Add(new TextListItem("There are no NOTAM to show in this list because this is a narrow route briefing and no route is currently defined."));
                }
                else
                {
                    items.Add(new TextListItem("There are no NOTAM to show in this list because NOTAM data has not been loaded. Load NOTAM data by connecting the device to a PC and performing a Sync from PelroZo Plan."));
                }
            }

            // Replaces every row in the list with the new set.
            list.SetItems(items);

            // Reports three counts: all loaded NOTAMs, those that passed the manager's filters,
            // and those shown in this brief.
            lblNotamCount.Text = environment.DataManager.NotamManager.GetTotalNotamCount() + " loaded, "
                + environment.DataManager.NotamManager.FilteredNotams.Count + " passed filters, " + notamCount + " shown";
        }

        /// <summary>
        /// Reads and writes the check boxes in lvwFir. The getter returns an array, empty when
        /// nothing is checked; the setter checks an item only when its ICAO entity is found in
        /// value.
        /// </summary>
        public IcaoEntity[] Firs
        {
            get
            {
                List<IcaoEntity> icaos = new List<IcaoEntity>();
                foreach (ListViewItem item in lvwFir.Items)
                {
                    if (item.Checked)
                    {
                        AirspaceEntity fir = (AirspaceEntity)item.Tag;
                        icaos.Add(IcaoEntity.GetIcaoEntity(fir.Identifier));
                    }
                }
                return icaos.ToArray();
            }
            set
            {
                foreach (ListViewItem item in lvwFir.Items)
                {
                    AirspaceEntity fir = (AirspaceEntity)item.Tag;
                    item.Checked = Array.IndexOf(value, IcaoEntity.GetIcaoEntity(fir.Identifier)) != -1;
                }
            }
        }

        /// <summary>
        /// Warns and stops when no FIR is checked. Otherwise it removes every stored package and
        /// then runs one synchronous download per checked FIR; a failed download shows a warning,
        /// and the loop moves on to the next FIR.
        /// </summary>
        public void Download()
        {
            if (this.Firs == null || this.Firs.Length == 0)
            {
                environment.Interface.ShowWarningMessage(Properties.Resources.NoticeBriefingEnterFirs);
                return;
            }

            Cursor.Current = Cursors.WaitCursor;
            foreach (FirBriefing pack in this.environment.DataManager.NotamManager.GetPackages())
            {
                this.environment.DataManager.NotamManager.Remove(pack);
            }
            try
            {
                foreach (IcaoEntity fir in this.Firs)
                {
                    bool result = environment.NotamDownloadManager.PerformSynchronousNotamBriefing(fir);
                    if (!result)
                    {
                        environment.Interface.ShowWarningMessage("The attempt to download a live NOTAM briefing was not successful.");
                    }
                }
            }
            finally
            {
                // The finally block restores the cursor even if a download throws.
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Converts the picker values back from display time and passes them to the mapping
        /// options.
        /// </summary>
        private void btnUpdateFilters_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            mappingOptions.SetSpecificDates(FormattingOptions.Default.ConvertDateTimeBack(dtFrom.Value), FormattingOptions.Default.ConvertDateTimeBack(dtTo.Value), true);
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Lays out the tabs in the order Briefing, Filters, Download, with the count label in a
        /// panel docked below the tab control.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl1 = new TabControl();
            this.tabPageBriefing = new TabPage();
            this.tabPage3 = new TabPage();
            this.panel3 = new Panel();
            this.btnApplyFilters = new SkdImageButton();
            this.label4 = new Label();
            this.dtTo = new DateTimePicker();
            this.dtFrom = new DateTimePicker();
            this.lblTimeUnits = new Label();
            this.label3 = new Label();
            this.tabPage2 = new TabPage();
            this.lvwFir = new ListView();
            this.columnHeader1 = new ColumnHeader();
            this.columnHeader2 = new ColumnHeader();
            this.panel1 = new Panel();
            this.lblNotamCount = new Label();
            this.panel2 = new Panel();
            this.btnDownload = new SkdImageButton();
            this.tabControl1.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.panel3.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPageBriefing);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Dock = DockStyle.Fill;
            this.tabControl1.Location = new Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new Size(399, 257);
            this.tabControl1.TabIndex = 5;
            // 
            // tabPageBriefing
            // 
            this.tabPageBriefing.Location = new Point(0, 0);
            this.tabPageBriefing.Name = "tabPageBriefing";
            this.tabPageBriefing.Size = new Size(399, 234);
            this.tabPageBriefing.Text = "Briefing";
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.panel3);
            this.tabPage3.Controls.Add(this.label4);
            this.tabPage3.Controls.Add(this.dtTo);
            this.tabPage3.Controls.Add(this.dtFrom);
            this.tabPage3.Controls.Add(this.lblTimeUnits);
            this.tabPage3.Controls.Add(this.label3);
            this.tabPage3.Location = new Point(0, 0);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Size = new Size(399, 234);
            this.tabPage3.Text = "Filters";
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.btnApplyFilters);
            this.panel3.Dock = DockStyle.Bottom;
            this.panel3.Location = new Point(0, 193);
            this.panel3.Name = "panel3";
            this.panel3.Size = new Size(399, 41);
            // 
            // btnApplyFilters
            // 
            this.btnApplyFilters.Location = new Point(7, 6);
            this.btnApplyFilters.Name = "btnApplyFilters";
            this.btnApplyFilters.Size = new Size(66, 29);
            this.btnApplyFilters.TabIndex = 6;
            this.btnApplyFilters.Text = "Apply";
            this.btnApplyFilters.Click += new EventHandler(this.btnUpdateFilters_Click);
            // 
            // label4
            // 
            this.label4.Location = new Point(175, 29);
            this.label4.Name = "label4";
            this.label4.Size = new Size(32, 20);
            this.label4.Text = "and";
            // 
            // dtTo
            // 
            this.dtTo.CustomFormat = "dd MMM yyyy HH:mm";
            this.dtTo.Format = DateTimePickerFormat.Custom;
            this.dtTo.Location = new Point(7, 55);
            this.dtTo.Name = "dtTo";
            this.dtTo.ShowUpDown = true;
            this.dtTo.Size = new Size(162, 22);
            this.dtTo.TabIndex = 1;
            // 
            // dtFrom
            // 
            this.dtFrom.CustomFormat = "dd MMM yyyy HH:mm";
            this.dtFrom.Format = DateTimePickerFormat.Custom;
            this.dtFrom.Location = new Point(7, 27);
            this.dtFrom.Name = "dtFrom";
            this.dtFrom.ShowUpDown = true;
            this.dtFrom.Size = new Size(162, 22);
            this.dtFrom.TabIndex = 1;
            // 
            // lblTimeUnits
            // 
            this.lblTimeUnits.Location = new Point(175, 57);
            this.lblTimeUnits.Name = "lblTimeUnits";
            this.lblTimeUnits.Size = new Size(18, 20);
            this.lblTimeUnits.Text = "L";
            // 
            // label3
            // 
            this.label3.Location = new Point(7, 4);
            this.label3.Name = "label3";
            this.label3.Size = new Size(236, 20);
            this.label3.Text = "Show NOTAM Effective Between:";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.lvwFir);
            this.tabPage2.Controls.Add(this.panel2);
            this.tabPage2.Location = new Point(0, 0);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Size = new Size(399, 234);
            this.tabPage2.Text = "Download";
            // 
            // lvwFir
            // 
            this.lvwFir.CheckBoxes = true;
            this.lvwFir.Columns.Add(this.columnHeader1);
            this.lvwFir.Columns.Add(this.columnHeader2);
            this.lvwFir.Dock = DockStyle.Fill;
            this.lvwFir.FullRowSelect = true;
            this.lvwFir.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.lvwFir.Location = new Point(0, 0);
            this.lvwFir.Name = "lvwFir";
            this.lvwFir.Size = new Size(399, 193);
            this.lvwFir.TabIndex = 0;
            this.lvwFir.View = View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Name";
            this.columnHeader1.Width = 60;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Ident";
            this.columnHeader2.Width = 60;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.lblNotamCount);
            this.panel1.Dock = DockStyle.Bottom;
            this.panel1.Location = new Point(0, 257);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(399, 21);
            // 
            // lblNotamCount
            // 
            this.lblNotamCount.Dock = DockStyle.Bottom;
            this.lblNotamCount.Font = new Font("Tahoma", 8F, FontStyle.Regular);
            this.lblNotamCount.Location = new Point(0, 4);
            this.lblNotamCount.Name = "lblNotamCount";
            this.lblNotamCount.Size = new Size(399, 17);
            this.lblNotamCount.Text = "1250 loaded, 950 filtered";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.btnDownload);
            this.panel2.Dock = DockStyle.Bottom;
            this.panel2.Location = new Point(0, 193);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(399, 41);
            // 
            // btnDownload
            // 
            this.btnDownload.Location = new Point(7, 6);
            this.btnDownload.Name = "btnDownload";
            this.btnDownload.Size = new Size(66, 29);
            this.btnDownload.TabIndex = 6;
            this.btnDownload.Text = "Download";
            this.btnDownload.Click += new EventHandler(this.OnDownloadButtonActivate);
            // 
            // NotamBriefingDisplay
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = SystemColors.Window;
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.panel1);
            this.Name = "NotamBriefing";
            this.Size = new Size(399, 278);
            this.Title = "NOTAM Briefing";
            this.tabControl1.ResumeLayout(false);
            this.tabPage3.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
