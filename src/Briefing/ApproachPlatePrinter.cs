/*
 * Prints an aerodrome briefing over one or more pages. BeginPrint prepares the state: a map aspect
 * ratio, whether the map gets a page of its own, caution and remarks text split into paragraphs,
 * and the VRPs tied to the aerodrome's ICAO identifier. Each PrintPage call rotates the page when
 * needed, draws a title and border, then works through the sections: map, location, contact,
 * runways and frequencies, paragraphs and VRPs. The printed* flags skip sections that are already
 * finished, and paragraphs and VRPs are removed from their lists as they are drawn, so anything
 * left over moves to the next call. The drawing helpers share one rectangle passed by ref, and
 * each one shrinks it by the space it used.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using System.Drawing.Printing;

namespace Garvelix.PelroZo.Briefing
{
    /// <summary>
    /// Holds per-job state between BeginPrint and the run of PrintPage calls, so one instance
    /// serves one print job.
    /// </summary>
    class ApproachPlatePrinter : PelroZoPrinter
    {
        DataManager dataManager;
        Aerodrome airfield;

        /// <summary>
        /// Set in BeginPrint. When true, the first PrintPage call spends a whole page on the map
        /// and returns before any text is drawn.
        /// </summary>
        bool mapOnSeparatePage;
        /// <summary>
        /// Width over height of the aerodrome's ground clipping region, clamped to at least 0.1. It
        /// picks the page orientation and the map size.
        /// </summary>
        double mapAspectRatio;
        /// <summary>
        /// Queue of paragraphs still to be printed. DrawParagraphs removes entries from the front
        /// as it draws them.
        /// </summary>
        List<Paragraph> textParagraphs;
        /// <summary>
        /// VRPs still to be printed. DrawVrps removes each one that fits, so the list shrinks
        /// across pages.
        /// </summary>
        List<VisualReportingPoint> vrps;

        /// <summary>
        /// Section-done flags. They keep their values between PrintPage calls, so a finished
        /// section is never drawn twice.
        /// </summary>
        Boolean printedMap;
        Boolean printedLocation;
        Boolean printedInfo;
        Boolean printedParagraphs;
        Boolean printedVrps;

        /// <summary>
        /// Initializes a new instance of ApproachPlatePrinter.
        /// </summary>
        /// <param name="options">The printing options.</param>
        /// <param name="dataManager">The data manager.</param>
        public ApproachPlatePrinter(PrintingOptions options, DataManager dataManager, Aerodrome airfield, PrintAction printAction, int dpi)
            : base(options, printAction, dpi)
        {
            this.dataManager = dataManager;
            this.airfield = airfield;
        }

        /// <summary>
        /// Marks the map as printed. The first page then starts with a portrait title, and location
        /// information is drawn in the normal text flow because printedLocation is still false.
        /// </summary>
        public void SkipMap()
        {
            this.printedMap = true;
        }

        public override void BeginPrint()
        {
            // Compute a default map aspect ratio
            EarthClippingRegion region = this.airfield.GroundClippingRegion;
            // Example: a region 4 wide and 2 high gives 2.0. A zero-by-zero region gives NaN
            // (0/0), which is replaced by 1.0 below.
            this.mapAspectRatio = region.GetApproximateWidth() / region.GetApproximateHeight();
            if (Double.IsNaN(this.mapAspectRatio))
                this.mapAspectRatio = 1.0;
            // Clamping at 0.1 stops a very tall, narrow region from producing a near-zero ratio,
            // which the portrait size formula in PrintPage divides by.
            if (this.mapAspectRatio < 0.1)
                this.mapAspectRatio = 0.1;

            // Map is normally on a separate page if there are >1 runways and a runway of >= 1500 metres
            this.mapOnSeparatePage = this.airfield.Runways.Count > 1 && this.airfield.LongestRunway != null && this.airfield.LongestRunway.Length >= 1500F;

            // Compose paragraphs of text
            this.textParagraphs = new List<Paragraph>();
            // Caution text is dark red. No image is passed, but a padding size is, so
            // DrawParagraphs still indents the text. When printing that indent is 10 plus a
            // spacing of 5, which is 15 pixels.
            if (this.airfield.Caution.Length != 0)
            {
                Bitmap bitmap = null;
                Size paddingSize = new Size(10, 10);
                if (this.PrintAction == PrintAction.PrintToScreen)
                    paddingSize = new Size(16, 16);
                AddTextParagraphs(this.airfield.Caution, Color.FromArgb(64, 0, 0), bitmap, paddingSize);
            }
            // This runs before the remarks are added, so only caution paragraphs get the 5-pixel
            // spacing. Remarks use Size.Empty, so the spacing never applies to them.
            foreach (Paragraph paragraph in this.textParagraphs)
                paragraph.ImageTextSpacing = 5;

            if (this.airfield.Remarks.Length != 0)
                AddTextParagraphs(this.airfield.Remarks, Color.Black, null, Size.Empty);

            this.vrps = new List<VisualReportingPoint>();
            // Without an ICAO entity the VRP list stays empty. Matching compares the VRP's
            // associated entity with the ICAO identifier using an invariant-culture,
            // case-insensitive comparison.
            if (this.airfield.IcaoEntity != null)
            {
                foreach (VisualReportingPoint reportingPoint in this.dataManager.WaypointManager.VisualReportingPointManager)
                {
                    if (StringComparer.InvariantCultureIgnoreCase.Compare(reportingPoint.AssociatedEntity, this.airfield.IcaoEntity.Identifier) == 0)
                        this.vrps.Add(reportingPoint);
                }
            }
        }

        /// <summary>
        /// Splits on blank lines only (CRLF CRLF). Text separated by single line breaks stays one
        /// paragraph, and RemoveEmptyEntries drops the empty pieces left by runs of extra blank
        /// lines. Every paragraph from one call shares the same colour, image and image size.
        /// </summary>
        void AddTextParagraphs(String text, Color color, Image image, Size imageSize)
        {
            string[] paragraphs = text.Split(new string[] { "\r\n\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string paragraph in paragraphs)
            {
                textParagraphs.Add(new Paragraph(paragraph)
                {
                    ForeColor = color,
                    Image = image,
                    ImageSize = imageSize
                });
            }
        }

        /// <summary>
        /// Has no effect on screen output. When printing, a rectangle taller than it is wide is
        /// rotated through the transform and replaced by the transform's NewBounds, so the caller
        /// goes on drawing in the rotated frame.
        /// </summary>
        void EnforceLandscape(RotatePageTransform t, ref Rectangle rectangle)
        {
            if (this.PrintAction != PrintAction.PrintToScreen)
            {
                if (rectangle.Height > rectangle.Width)
                {
                    t.Transform();
                    rectangle = t.NewBounds;
                }
            }
        }

        /// <summary>
        /// Mirror of EnforceLandscape: when printing, it rotates only if the rectangle is wider
        /// than it is tall.
        /// </summary>
        void EnforcePortrait(RotatePageTransform t, ref Rectangle rectangle)
        {
            if (this.PrintAction != PrintAction.PrintToScreen)
            {
                if (rectangle.Width > rectangle.Height)
                {
                    t.Transform();
                    rectangle = t.NewBounds;
                }
            }
        }

        /// <summary>
        /// Prints the page in the specified rectangle
        /// </summary>
        public override bool PrintPage(DrawingContext context, Rectangle rectangle, int extraSpace)
        {
            // Returns true while any section is unfinished, which means another page is needed.
            // Each section draws into whatever is left of the rectangle, so the order of the
            // blocks below decides the page layout.
            Graphics graphics = context.Graphics;

            // Calculate a base font size for the body text
            float normalFontSize;
            // Screen output uses a fixed medium size. Printing asks the options for a size based
            // on the page rectangle.
            if (this.PrintAction == PrintAction.PrintToScreen)
                normalFontSize = FontSizing.GetNormalFontSize(FontSizing.NormalFontType.Medium);
            else
                normalFontSize = this.Options.GetFontSizeForPrinting(rectangle);

            // DrawParagraphs compares the current top with this value. That tells it whether
            // nothing has been drawn above it on this page.
            int originalY = rectangle.Y;

            // Disposing the transform at the end of the block keeps page rotation from carrying
            // over into the next PrintPage call.
            using (RotatePageTransform transform = new RotatePageTransform(graphics, rectangle))
            {
                Boolean titleDrawn = false;

                if (this.printedMap == false)
                {
                    // The separate map page uses up this call. Location is not marked as printed,
                    // so the next call draws it under a fresh title along with the text.
                    if (this.mapOnSeparatePage == true)
                    {
                        PrintSeparateMapPage(context, rectangle, normalFontSize, extraSpace);
                        this.printedMap = true;
                        return true;
                    }

                    // Decide whether landscape or portrait is better for the map
                    Boolean mapLandscape = (this.mapAspectRatio < 1.0);

                    // Print in landscape if landscape format means the map is smaller.
                    if(mapLandscape)
                        EnforceLandscape(transform, ref rectangle);
                    else
                        EnforcePortrait(transform, ref rectangle);

                    // Draw the title
                    PelroZo.Drawing.Printing.DrawTitle(context, this.dataManager, ref rectangle, this.airfield.Name, GetIdentifier(airfield), true, this.airfield.Position);

                    // Draw a rectangle!
                    using (Pen pen = new Pen(Color.Black))
                    {
                        // The border takes the rectangle left under the title, so it encloses
                        // everything drawn afterwards on this page.
                        graphics.DrawRectangle(pen, rectangle);
                    }
                    titleDrawn = true;

                    if (mapLandscape)
                    {
                        // Draw the map and save calculated left width
                        int mapSize = (int)Math.Round(rectangle.Height * mapAspectRatio * 1.1);
                        // Example: height 1000, ratio 0.5 gives 550. The cap of a third of the
                        // width (2000 wide gives 660) keeps 550, and the floor of half the height
                        // (500) also keeps 550.
                        mapSize = Math.Min(mapSize, (int)(rectangle.Width * 0.33));
                        mapSize = Math.Max(mapSize, rectangle.Height / 2);
                        // The map comes before location information in this branch and after it in
                        // the portrait branch. Both calls shrink the same rectangle, so the order
                        // sets which one takes the space first.
                        DrawMap(graphics, this.airfield, normalFontSize, ref rectangle, mapSize, mapLandscape);

                        // Draw location information on this page too.
                        DrawLocationInformation(context, this.airfield, normalFontSize, ref rectangle);
                    }
                    else
                    {
                        // Calculate the map size from the full page
                        int mapSize = (int)Math.Round(rectangle.Width / mapAspectRatio * 1.1);
                        // Example: width 800, ratio 2.0 gives 440. That is under the cap of half
                        // the height (1100 high gives 550) and over the floor of 264, so it stays
                        // 440.
                        mapSize = Math.Min(mapSize, rectangle.Height / 2);
                        mapSize = Math.Max(mapSize, (int)(rectangle.Width * 0.33));

                        // Draw location information on this page too.
                        DrawLocationInformation(context, this.airfield, normalFontSize, ref rectangle);

                        // Draw the map
                        DrawMap(graphics, this.airfield, normalFontSize, ref rectangle, mapSize, mapLandscape);
                    }

                    // The map page has already drawn location information, so the text flow below
                    // must not repeat it.
                    this.printedMap = true;
                    this.printedLocation = true;
                }
                else
                {
                    // Continuation pages are always portrait.
                    EnforcePortrait(transform, ref rectangle);
                }

                // This is reached on continuation pages, after a separate map page, or after
                // SkipMap. In each case no title has been drawn on this page yet.
                if (titleDrawn == false)
                {
                    // Draw the title
                    PelroZo.Drawing.Printing.DrawTitle(context, this.dataManager, ref rectangle, this.airfield.Name, GetIdentifier(airfield), true, this.airfield.Position);

                    // Draw a rectangle!
                    using (Pen pen = new Pen(Color.Black))
                    {
                        graphics.DrawRectangle(pen, rectangle);
                    }
                    titleDrawn = true;
                    // originalY is reset below the title, after the rotation, so that
                    // DrawParagraphs can tell whether it is starting at the top of this page.
                    originalY = rectangle.Y;
                }

                // This runs only when the map was on its own page or skipped, because the combined
                // map page already sets printedLocation.
                if (this.printedLocation == false)
                {
                    // Draw location information on this page too.
                    DrawLocationInformation(context, this.airfield, normalFontSize, ref rectangle);
                    this.printedLocation = true;
                }

                // Contact details and the runway and frequency tables are drawn once, even if they
                // overflow. A negative remaining height sends the other sections to the next page.
                if (this.printedInfo == false)
                {
                    // Draw contact information
                    DrawContactInformation(graphics, this.airfield, normalFontSize, ref rectangle);

                    // Draw runways and frequencies, and keep track of how tall it is
                    DrawRunwaysAndFrequencies(context, this.airfield, normalFontSize, ref rectangle);

                    this.printedInfo = true;
                    if (rectangle.Height < 0)
                        return true;
                }

                if (this.printedParagraphs == false)
                {
                    // startedAtTop lets DrawParagraphs force a paragraph that is too tall onto an
                    // empty page, so printing still moves forward instead of asking for pages
                    // forever.
                    DrawParagraphs(graphics, this.airfield, normalFontSize, ref rectangle, rectangle.Y == originalY);
                    // Paragraphs that were drawn have been removed, so the flag is set only once
                    // the queue is empty.
                    this.printedParagraphs = (this.textParagraphs.Count == 0);
                }

                if (this.printedVrps == false)
                {
                    DrawVrps(context, normalFontSize, ref rectangle);
                    // Same as for paragraphs: done only when every VRP has been drawn and removed.
                    this.printedVrps = (this.vrps.Count == 0);
                }

                bool printMoreText = (this.printedInfo && this.printedParagraphs && this.printedVrps) == false;
                return printMoreText;
            }
        }

        /// <summary>
        /// Adds VRP rows one at a time to a table that starts with a header row and measures it
        /// after each addition. It stops at the first row that would go past the height left after
        /// the heading and a 2-pixel gap. Rows that fit are removed from this.vrps, and the rest
        /// wait for the next page.
        /// </summary>
        void DrawVrps(DrawingContext context, float normalFontSize, ref Rectangle rectangle)
        {
            Graphics graphics = context.Graphics;

            if (this.vrps.Count == 0)
                return;

            using (Font font = new Font(Options.FontName, normalFontSize, FontStyle.Bold))
            using (Font contentFont = new Font(Options.FontName, normalFontSize * 0.9F, FontStyle.Regular))
            {
                String heading = "Visual Reporting Points (VRPs)";
                Size headingSize = IndependentText.MeasureText(graphics, heading, font, TextFormattingInformation.LeftCentreTextFormat);
                // If even the heading does not fit, nothing is drawn and every VRP stays queued.
                if (headingSize.Height > rectangle.Height)
                    return;
                int remainingHeight = rectangle.Height - headingSize.Height - 2;

                List<TableCell[]> cellRows = new List<TableCell[]>();
                // The empty first column, at least 16 wide, is filled by DrawVrp with the VRP
                // symbol.
                cellRows.Add(new TableCell[] 
                { 
                    new TableCell(String.Empty) { MinWidth = 16 },
                    new TableCell("Name", true),
                    new TableCell("Position", true),
                    new TableCell("Nearest VOR", true)
                });

                for (int i = 0; i < this.vrps.Count; i++)
                {
                    VisualReportingPoint vrp = this.vrps[i];
                    cellRows.Add(CreateVrpCells(vrp));

                    GraphicsTable table = new GraphicsTable(cellRows.ToArray(), 5, 2,
                            TableDividerType.RowDividers, Color.Black);
                    Size size = table.Measure(graphics, contentFont);

                    if (size.Height > remainingHeight)
                    {
                        // Only the row that did not fit is taken off the table. That VRP stays in
                        // this.vrps for the next page.
                        cellRows.RemoveAt(cellRows.Count - 1);
                        break;
                    }

                    // Stepping i back after the removal means the loop always reads the list's
                    // current first entry.
                    this.vrps.RemoveAt(i);
                    i--;
                }

                // More than one row means at least one VRP fitted beside the header. Otherwise
                // neither the heading nor the table is drawn.
                if (cellRows.Count > 1)
                {
                    IndependentText.DrawText(graphics, heading, font, new Rectangle(rectangle.X, rectangle.Y, rectangle.Width, headingSize.Height), TextFormattingInformation.LeftCentreTextFormat, Color.Black);
                    rectangle.Y += headingSize.Height + 2;
                    rectangle.Height -= headingSize.Height + 2;

                    GraphicsTable table = new GraphicsTable(cellRows.ToArray(), 5, 2,
                            TableDividerType.None, Color.Black);
                    Size size = table.Measure(graphics, contentFont);
                    table.Draw(context, contentFont, new Rectangle(rectangle.X, rectangle.Y, rectangle.Width, size.Height));
                    rectangle.Y += size.Height;
                    rectangle.Height -= size.Height;
                }
            }
        }

        /// <summary>
        /// Describes the VRP from its nearest VOR/DME within 50. The bearing runs from the aid to
        /// the VRP minus the aid's magnetic declination. Example: true bearing 100 with declination
        /// 3 gives 97. When no aid is found the column shows "-".
        /// </summary>
        TableCell[] CreateVrpCells(VisualReportingPoint vrp)
        {
            List<RadioAid> radioAids = GetVorDmesNearestTo(vrp.Position);
            String nearestVorText = "-";
            if (radioAids.Count > 0)
            {
                RadioAid radioAid = radioAids[0];
                double heading = GreatCircle.CalculateHeading(radioAid.Position, vrp.Position) - radioAid.MagneticDeclination;
                nearestVorText = radioAid.Identifier + " " + FormattingOptions.Default.FormatAngle(heading) + " / " +
                    FormattingOptions.Default.FormatDistance(GreatCircle.CalculateDistance(radioAid.Position, vrp.Position));
            }

            return new TableCell[] 
            { 
                new TableCell(String.Empty) { CustomDraw = DrawVrp, Tag = vrp }, 
                new TableCell(vrp.ChartName), 
                new TableCell(FormattingOptions.Default.FormatPosition(vrp.Position)),
                new TableCell(nearestVorText) 
            };
        }

        /// <summary>
        /// Custom cell painter. It insets the bounds by 5 horizontally and 2 vertically, then
        /// centres a square symbol whose side is the smaller dimension, capped at 16. Example: a
        /// 30x20 cell becomes 20x16, so the symbol is 16 square.
        /// </summary>
        void DrawVrp(TableCell sender, DrawingContext context, Rectangle bounds, Font font, int horizontalPadding, int verticalPadding)
        {
            bounds.Inflate(-5, -2);
            float size = Math.Min(bounds.Width, bounds.Height);
            size = Math.Min(size, 16);
            RectangleF symbolBounds = new RectangleF(bounds.X + bounds.Width / 2f - size / 2, bounds.Y + bounds.Height / 2f - size / 2, size, size);
            VisualReportingPoint vrp = (VisualReportingPoint)sender.Tag;
            SpotEntityRendering.DrawVisualReportingPointSymbol(context, symbolBounds, vrp.Type, vrp.Flags);
        }

        /// <summary>
        /// Draws a title and the map on one page. marginBounds is passed by value, so the ref
        /// changes made here stay local, and the caller's rectangle is not consumed.
        /// </summary>
        void PrintSeparateMapPage(DrawingContext context, Rectangle marginBounds, float normalFontSize, int extraSpace)
            {
            using (RotatePageTransform transform = new RotatePageTransform(context.Graphics, marginBounds))
            {
                // Decide whether landscape or portrait is better for the map
                Boolean mapLandscape = (this.mapAspectRatio > 1.0);


                // Print in landscape if landscape format means the map is smaller.
                if(mapLandscape)
                    EnforceLandscape(transform, ref marginBounds);
                else
                    EnforcePortrait(transform, ref marginBounds);

                // Draw the title
                PelroZo.Drawing.Printing.DrawTitle(context, this.dataManager, ref marginBounds, this.airfield.Name, GetIdentifier(airfield), true, this.airfield.Position);

                // Draw the map and save calculated left width
                DrawMap(context.Graphics, this.airfield, normalFontSize, ref marginBounds, mapLandscape ? marginBounds.Width : marginBounds.Height, mapLandscape);
            }
        }

        /// <summary>
        /// The inset shrinks the shared rectangle by 10 horizontally and 4 vertically, and that
        /// change stays for the later DrawVrps call. i counts the paragraphs drawn in this call,
        /// while each pass always takes the front of the queue.
        /// </summary>
        void DrawParagraphs(Graphics graphics, Aerodrome airfield, float normalFontSize, ref Rectangle rectangle, bool startedAtTop)
        {
            rectangle.Inflate(-5, -2);
            
            using (TextFormattingInformation formatting = TextFormattingInformation.CreateFormattingInformation(false, true, 
                StringAlignment.Near, StringAlignment.Near, true))
            {
                for (int i = 0; this.textParagraphs.Count > 0; i++)
                {
                    Paragraph paragraph = this.textParagraphs[0];
                    using (Font font = new Font(this.Options.FontName, normalFontSize * 0.9F, paragraph.FontStyle))
                    {
                        int width = rectangle.Width;
                        // A paragraph with an image size narrows its text column by the image
                        // width plus the spacing, so the measured height matches the width it will
                        // be drawn at.
                        if (paragraph.ImageSize.Width > 0)
                            width -= paragraph.ImageSize.Width + (int)paragraph.ImageTextSpacing;
                        Size size = IndependentText.MeasureText(graphics, paragraph.Text, font, width, formatting);

                        // A paragraph that does not fit stops the loop, unless it is the first one
                        // and drawing started at the top of the page. That case is drawn even if
                        // it overflows, which keeps an oversize paragraph from blocking every
                        // page.
                        if (size.Height > rectangle.Height && (i > 0 || startedAtTop == false))
                            return;

                        Rectangle bounds = new Rectangle(rectangle.X, rectangle.Y, rectangle.Width, size.Height);
                        if (paragraph.ImageSize.Width > 0)
                        {
                            if (paragraph.Image != null)
                            {
                                // The image is drawn 3 pixels below the text top. A null image
                                // still keeps its reserved indent, as the caution paragraphs do.
                                graphics.DrawImage(paragraph.Image,
                                    new Rectangle(bounds.X, bounds.Y + 3, paragraph.ImageSize.Width, paragraph.ImageSize.Height), 
                                    new Rectangle(0, 0, paragraph.Image.Width, paragraph.Image.Height), GraphicsUnit.Pixel);
                            }
                            bounds.X += paragraph.ImageSize.Width + (int)paragraph.ImageTextSpacing;
                            bounds.Width -= paragraph.ImageSize.Width + (int)paragraph.ImageTextSpacing;
                        }
                        IndependentText.DrawText(graphics, paragraph.Text, font, bounds, formatting, paragraph.ForeColor);

                        // The 5-pixel gap after each paragraph comes out of the remaining height
                        // as well.
                        rectangle.Y += size.Height + 5;
                        rectangle.Height -= size.Height + 5;

                        this.textParagraphs.RemoveAt(0);
                    }
                }
            }

        }

		/// <summary>
		/// Opening hours are drawn first, on their own, at 0.9 of the font size. If that uses up
		/// the height, the other contact rows are skipped. Telephone, fee, website and email rows
		/// are added only when the value is non-empty.
		/// </summary>
		private void DrawContactInformation(Graphics graphics, Aerodrome airfield, float normalFontSize, ref Rectangle rectangle)
		{
			if (airfield.OpeningHours.Length != 0)
			{
				RichTextOutput.DrawKeyValuePairs(graphics, new KeyValuePair<TableCell,TableCell>[] 
					{
						new KeyValuePair<TableCell, TableCell>(new TableCell("Opr Hr:", true), new TableCell(airfield.OpeningHours))
					}, 
					this.Options.FontName, normalFontSize * 0.9f, ref rectangle);
				if (rectangle.Height <= 0)
					return;
			} 
			
			List<KeyValuePair<TableCell, TableCell>> keyValuePairs = new List<KeyValuePair<TableCell,TableCell>>();

			if (airfield.Telephone.Length != 0)
                keyValuePairs.Add(new KeyValuePair<TableCell, TableCell>(new TableCell("Telephone:", true) { ForeColor = Color.DarkBlue }, new TableCell(airfield.Telephone)));
			if (airfield.LandingFee.Length != 0)
				keyValuePairs.Add(new KeyValuePair<TableCell, TableCell>(new TableCell("Landing Fee:", true), new TableCell(airfield.LandingFee)));
			if (airfield.Url.Length != 0)
				keyValuePairs.Add(new KeyValuePair<TableCell, TableCell>(new TableCell("Website:", true), new TableCell(airfield.Url) { ForeColor = Color.Blue }));
			if (airfield.Email.Length != 0)
				keyValuePairs.Add(new KeyValuePair<TableCell, TableCell>(new TableCell("Email:", true), new TableCell(airfield.Email) { ForeColor = Color.Blue }));

            DateTime now = DateTime.UtcNow;
            // Both calls use the current UTC time at the aerodrome position. The second call
            // passes true, and its results are the ones labelled as twilight.
            SunCalculations sunResults = SunCalculations.ForDate((double)airfield.Position.LatitudeInDegrees, (double)airfield.Position.LongitudeInDegrees, now, false);
            SunCalculations twilightResults = SunCalculations.ForDate((double)airfield.Position.LatitudeInDegrees, (double)airfield.Position.LongitudeInDegrees, now, true);

            // A DateTime.MinValue result leaves out that row. A time that falls on a different UTC
            // date from now is shown with its date, otherwise as a time only.
            if(twilightResults.Sunrise != DateTime.MinValue)
                keyValuePairs.Add(new KeyValuePair<TableCell, TableCell>(new TableCell("Twilight Start:", true), new TableCell(twilightResults.Sunrise.Date != now.Date ? FormattingOptions.Default.FormatDateTime(twilightResults.Sunrise, false) : FormattingOptions.Default.FormatTime(twilightResults.Sunrise))));
            if (sunResults.Sunrise != DateTime.MinValue)
                keyValuePairs.Add(new KeyValuePair<TableCell, TableCell>(new TableCell("Sunrise:", true), new TableCell(sunResults.Sunrise.Date != now.Date ? FormattingOptions.Default.FormatDateTime(sunResults.Sunrise, false) : FormattingOptions.Default.FormatTime(sunResults.Sunrise))));
            if (sunResults.Sunset != DateTime.MinValue)
                keyValuePairs.Add(new KeyValuePair<TableCell, TableCell>(new TableCell("Sunset:", true), new TableCell(sunResults.Sunset.Date != now.Date ? FormattingOptions.Default.FormatDateTime(sunResults.Sunset, false) : FormattingOptions.Default.FormatTime(sunResults.Sunset))));
            if (twilightResults.Sunset != DateTime.MinValue)
                keyValuePairs.Add(new KeyValuePair<TableCell, TableCell>(new TableCell("Twilight End:", true), new TableCell(twilightResults.Sunset.Date != now.Date ? FormattingOptions.Default.FormatDateTime(twilightResults.Sunset, false) : FormattingOptions.Default.FormatTime(twilightResults.Sunset))));

			RichTextOutput.DrawKeyValuePairs(graphics, keyValuePairs, 
				this.Options.FontName, normalFontSize, ref rectangle);
		}

		/// <summary>
		/// Lays out a runway table on the left and a frequency table on the right, side by side,
		/// and moves the rectangle down by the taller of the two.
		/// </summary>
		private void DrawRunwaysAndFrequencies(DrawingContext context, Aerodrome airfield, float normalFontSize, ref Rectangle rectangle)
		{
            Graphics graphics = context.Graphics;

			float runwaysFontSize = normalFontSize * 1.1F;
			List<TableCell[]> runwaysCellRows = new List<TableCell[]>();

            List<TableCell> topCells = new List<TableCell>(new TableCell[]
			    {
				    new TableCell("Rwy") { Bold = true },
				    new TableCell("Surface") { Bold = true },
				    new TableCell("Dim") { Bold = true }
			    });

		    runwaysCellRows.Add(topCells.ToArray());

			// An active runway with a far end gets one row per end, otherwise one row under the
			// runway identifier. A notes row is added whenever notes exist, whether or not the
			// runway is active, and it spans every column.
			foreach (Runway runway in airfield.Runways)
			{
                if (runway.Active)
                {

                    if (runway.FarEnd == null)
                        runwaysCellRows.Add(CreateRunwayTableCells(airfield, runway, runway.Identifier));
                    else
                    {
                        runwaysCellRows.Add(CreateRunwayTableCells(airfield, runway, runway.BaseEnd.Identifier));
                        runwaysCellRows.Add(CreateRunwayTableCells(airfield, runway, runway.FarEnd.Identifier));
                    }
                }
				if (runway.Notes.Length != 0)
					runwaysCellRows.Add(new TableCell[] { new TableCell(runway.Notes) { ColumnSpan = runwaysCellRows[0].Length } });			
			}
			GraphicsTable runwaysTable = new GraphicsTable(runwaysCellRows.ToArray(), 5, 2,
					TableDividerType.RowDividers, Color.Black);
			runwaysTable.RowDividerColor = Color.Gray;

			List<TableCell[]> frequenciesCellRows = new List<TableCell[]>();
			foreach (RadioStation frequency in airfield.Frequencies)
			{
				frequenciesCellRows.Add(CreateFrequencyTableCells(airfield, frequency));
				if (frequency.Qualifier.Length != 0)
					frequenciesCellRows.Add(new TableCell[] { new TableCell(String.Empty), new TableCell(frequency.Qualifier) { ColumnSpan = 3 } });	
			}

			// List radio aids within 2nm that are not VOR/DMEs
			foreach (RadioAid radioAid in this.dataManager.WaypointManager.RadioAidManager.FindWithin(this.airfield.Position, 2.0))
			{
				// Keeps aids within 2.0 that are not both VOR and DME. Combined VOR/DMEs are
				// listed by DrawLocationInformation instead.
				if (radioAid.IsVor == false || radioAid.IsDme == false)
					frequenciesCellRows.Add(CreateRadioAidTableCells(airfield, radioAid));
			}

			GraphicsTable frequenciesTable = new GraphicsTable(frequenciesCellRows.ToArray(), 5, 2,
				TableDividerType.RowDividers, Color.Black);
			frequenciesTable.RowDividerColor = Color.Gray;

			Size runwaysTableSize;
			Size frequenciesTableSize;

			// The font starts at 1.1 times normal and shrinks by 10% until both tables fit side by
			// side and in height. Example from 10: 11, 9.9, 8.91, 8.02, 7.22, 6.50, then 5.85,
			// after which the check below 6 ends the loop even if the tables still do not fit.
			while (true)
			{
				using (Font font = new Font(this.Options.FontName, runwaysFontSize))
				{
					runwaysTableSize = runwaysTable.Measure(graphics, font);
					frequenciesTableSize = frequenciesTable.Measure(graphics, font);
				}

				if (runwaysTableSize.Width + frequenciesTableSize.Width <= rectangle.Width && 
					Math.Max(runwaysTableSize.Height, frequenciesTableSize.Height) <= rectangle.Height)
					break;

				// We don't fit - reduce the size
				if (runwaysFontSize < 6)
					break;
				runwaysFontSize *= 0.9F;
			}

			// Both measured widths are passed to ExpandProportionally with the full width. The
			// runway table is drawn at the left edge and the frequency table is right-aligned to
			// rectangle.Right.
			int[] dimensions = GraphicsTable.ExpandProportionally(
				new int[] { runwaysTableSize.Width, frequenciesTableSize.Width }, rectangle.Width);
			int height = Math.Max(runwaysTableSize.Height, frequenciesTableSize.Height);

			using (Font font = new Font(this.Options.FontName, runwaysFontSize))
			{
                runwaysTable.Draw(context, font, new Rectangle(rectangle.X, rectangle.Y, dimensions[0], height));
                frequenciesTable.Draw(context, font, new Rectangle(rectangle.Right - dimensions[1], rectangle.Y, dimensions[1], height));
			}

			rectangle.Y += height;
			rectangle.Height -= height;
		}

		private TableCell[] CreateRadioAidTableCells(Aerodrome airfield, RadioAid radioAid)
		{
            String range;
            // Coverage shows only when it is a positive number. NaN or zero leaves the cell empty.
            if (Double.IsNaN(radioAid.DocumentedOperationalCoverage) == false && radioAid.DocumentedOperationalCoverage > 0)
                range = FormattingOptions.Default.FormatDistance(radioAid.DocumentedOperationalCoverage);
            else
                range = string.Empty;

            string morse;
            // An identifier containing '/' is split into two trimmed parts, each shown with its
            // own Morse on a separate line. Example: "ABC/DEF" gives two lines, "ABC ..." and "DEF
            // ...".
            if (radioAid.Identifier.IndexOf('/') == -1)
            {
                morse = radioAid.Identifier + " " + MorseCode.GetMorseForRadioAidIdentifier(radioAid.Identifier).Replace("&nbsp;", " ");
            }
            else
            {
                string identifier0 = radioAid.Identifier.Substring(0, radioAid.Identifier.IndexOf('/')).Trim();
                string identifier1 = radioAid.Identifier.Substring(radioAid.Identifier.IndexOf('/') + 1).Trim();
                morse = identifier0 + " " + MorseCode.GetMorseForRadioAidIdentifier(identifier0) + "\r\n" +
                    identifier1 + " " + MorseCode.GetMorseForRadioAidIdentifier(identifier1);
            }

			// The "000.000" format pads and fixes the frequency. Example: 9.5 gives "009.500".
			return new TableCell[]
			{
                new TableCell(string.Empty) { MinWidth = 16, CustomDraw = DrawRadioAid, Tag = radioAid },
                new TableCell(morse),
				new TableCell(radioAid.Frequency.ToString("000.000")),
				new TableCell(range)
			};

		}

        /// <summary>
        /// Same centred, inset, 16-capped square as DrawVrp, but drawing the radio aid's symbol.
        /// </summary>
        void DrawRadioAid(TableCell sender, DrawingContext context, Rectangle bounds, Font font, int horizontalPadding, int verticalPadding)
        {
            bounds.Inflate(-5, -2);
            float size = Math.Min(bounds.Width, bounds.Height);
            size = Math.Min(size, 16);
            RectangleF symbolBounds = new RectangleF(bounds.X + bounds.Width / 2f - size / 2, bounds.Y + bounds.Height / 2f - size / 2, size, size);
            RadioAid radioAid = (RadioAid)sender.Tag;
            RadioAidRendering.RenderRadioAidSymbol(context, radioAid, symbolBounds);
        }

		/// <summary>
		/// Four cells in the same column order as the radio aid rows, so both kinds of row share
		/// one table.
		/// </summary>
		private TableCell[] CreateFrequencyTableCells(Aerodrome airfield, RadioStation frequency)
		{
            string callsign = frequency.Callsign;
            string range;
            if (Double.IsNaN(frequency.Radius) == false && frequency.Radius > 0)
                range = FormattingOptions.Default.FormatDistance(frequency.Radius);
            else
                range = string.Empty;

			return new TableCell[] 
			{ 
				new TableCell(frequency.Designation),
				new TableCell(callsign),
				new TableCell(frequency.Frequency.ToString("000.000")),
				new TableCell(range)
			};
		}

		/// <summary>
		/// On screen the cells take the surface type's colours, and the identifier colour returned
		/// by GetRunwayColors is not used. When printing they are white with black text.
		/// </summary>
		private TableCell[] CreateRunwayTableCells(Aerodrome airfield, Runway runway, string identifier)
		{
			Color rectangleBackColour = Color.White;
			Color rectangleForeColour = Color.Black;
            if (this.PrintAction == PrintAction.PrintToScreen)
            {
                Color rectangleIdentifierColour;
                AirfieldDetailRendering.GetRunwayColors(runway.SurfaceType, out rectangleBackColour, out rectangleIdentifierColour, out rectangleForeColour);
            }

            List<TableCell> cells = new List<TableCell>(new TableCell[]
			    {
				    new TableCell(identifier) { BackColor = rectangleBackColour, ForeColor = rectangleForeColour },
				    new TableCell(runway.SurfaceType.ToString()) { BackColor = rectangleBackColour, ForeColor = rectangleForeColour },
				    new TableCell(((float.IsNaN(runway.Width) || runway.Width == 0)
                        ? (runway.Length.ToString() + "m") : 
                        (runway.Length + " x " + runway.Width))) { BackColor = rectangleBackColour, ForeColor = rectangleForeColour }
			    });
            return cells.ToArray();
		}

		private void DrawMap(Graphics graphics, Aerodrome airfield, float normalFontSize, ref Rectangle rectangle, int mapSize, bool landscape)
		{
		}

        /// <summary>
        /// Uses the towns within 20.0 whose Importance is not above Village. They are sorted by
        /// distance to find the nearest one. The bearing runs from that town to the aerodrome, so
        /// the text gives the aerodrome's compass point as seen from the town.
        /// </summary>
        public static string GetFriendlyAirfieldPosition(Aerodrome airfield, DataManager dataManager)
        {
            // Sort towns by distance in a temporary list
            List<Town> closestTowns = new List<Town>(dataManager.WaypointManager.TownManager.FindWithin(airfield.Position, 20.0));
            // Iterating backwards keeps RemoveAt from shifting entries that have not been visited
            // yet.
            for (int i = closestTowns.Count - 1; i >= 0; i--)
            {
                if (closestTowns[i].Importance > TownImportance.Village)
                    closestTowns.RemoveAt(i);
            }

            if (closestTowns.Count == 0)
                return "No Nearby Towns";
            closestTowns.Sort(delegate(Town s1, Town s2) {
                return GreatCircle.CalculateDistance(s1.Position, airfield.Position).CompareTo(GreatCircle.CalculateDistance(s2.Position, airfield.Position)); });

            double bearing = GreatCircle.CalculateHeading(closestTowns[0].Position, airfield.Position);
            double distance = GreatCircle.CalculateDistance(closestTowns[0].Position, airfield.Position);

            return FormattingOptions.Default.FormatDistance(distance) + " " + BearingUtilities.GetCompassPoint(bearing) + " " + closestTowns[0].Name;
        }

        /// <summary>
        /// Draws a position and elevation table on the left and up to 3 nearby VOR/DME rows on the
        /// right, then reserves a fuel box at the bottom of the remaining space.
        /// </summary>
        private void DrawLocationInformation(DrawingContext context, Aerodrome airfield, float normalFontSize, ref Rectangle rectangle)
		{
            Graphics graphics = context.Graphics;

            using (Font font = new Font(this.Options.FontName, normalFontSize))
            {
                // First, friendly position
                string position = GetFriendlyAirfieldPosition(airfield, dataManager);
                position += "\r\n";
                position += FormattingOptions.Default.FormatPosition(airfield.Position);

                MagneticDeclinationWarning warning;
                // The declination uses the local current time and the aerodrome's elevation from
                // terrain data. The warning output is not used.
                float declination = this.dataManager.MagneticDeclination.CalculateDeclination(DateTime.Now, (float)airfield.Position.LatitudeInDegrees, (float)airfield.Position.LongitudeInDegrees, (float)airfield.GetElevation(this.dataManager.TerrainElevation), out warning);
                // West is shown for negative values. Example: -2.34 gives " (W2.3°)".
                position += " (" + (declination < 0 ? "W" : "E") + Math.Abs(declination).ToString("f1") + "°)";

                List<TableCell[]> locationInformationCellRows = new List<TableCell[]>();
                locationInformationCellRows.Add(new TableCell[] 
                { 
                    new TableCell("Position"),
                    new TableCell(position)
                });

                string elevation = airfield.GetFriendlyElevation();
                locationInformationCellRows.Add(new TableCell[] { new TableCell("Elevation"), new TableCell(elevation) });

                GraphicsTable locationInformationTable = new GraphicsTable(locationInformationCellRows.ToArray(), 5, 2,
                    TableDividerType.RowDividers, Color.Black);
                Size locationInformationTableSize = locationInformationTable.Measure(graphics, font);
                locationInformationTable.RowDividerColor = Color.Gray;

                // Grab the VORs and add them in to the right hand side
                List<RadioAid> radioAids = GetVorDmesNearestTo(airfield.Position);

                List<TableCell[]> vorFreqCellRows = new List<TableCell[]>();
                for (int i = 0; i < Math.Min(radioAids.Count, 3); i++)
                    vorFreqCellRows.Add(CreateVorTableCells(airfield, radioAids[i]));
                GraphicsTable vorFreqTable = new GraphicsTable(vorFreqCellRows.ToArray(), 5, 2,
                    TableDividerType.RowDividers, Color.Black);
                Size vorFreqTableSize = vorFreqTable.Measure(graphics, font);
                vorFreqTable.RowDividerColor = Color.Gray;

                // Both tables are drawn at the taller height, so their rows line up at the top and
                // the rectangle moves down by the same amount.
                int height = Math.Max(locationInformationTableSize.Height, vorFreqTableSize.Height);
                int[] dimensions = GraphicsTable.ExpandProportionally(new int[] { locationInformationTableSize.Width, vorFreqTableSize.Width }, rectangle.Width);
                locationInformationTable.Draw(context, font, new Rectangle(rectangle.X, rectangle.Y, dimensions[0], height));
                vorFreqTable.Draw(context, font, new Rectangle(rectangle.Right - dimensions[1], rectangle.Y, dimensions[1], height));

                rectangle.Y += height;
                rectangle.Height -= height;

                if (airfield.Fuel.Count > 0)
                {
                    // Compose a string of fuels, and a notes
                    string fuelTypes = string.Empty;
                    foreach (AirfieldFuel afuel in airfield.Fuel)
                    {
                        if (fuelTypes.Length != 0)
                            fuelTypes += System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator + " ";
                        fuelTypes += WeightBalanceFuel.GetFriendlyFuelType(afuel.Type);
                        if (afuel.Comments.Length > 0)
                            fuelTypes += " (" + afuel.Comments + ")";
                    }
                    KeyValuePair<TableCell, TableCell> pair = new KeyValuePair<TableCell, TableCell>(new TableCell("Fuel:", true), new TableCell(fuelTypes));

                    Size size = RichTextOutput.MeasureKeyValuePairs(graphics, new KeyValuePair<TableCell, TableCell>[] { pair }, this.Options.FontName, normalFontSize, rectangle.Width);
                    // The fuel box sits against the bottom of the remaining rectangle. Only the
                    // height is reduced afterwards, so later sections flow above it while the top
                    // stays where it is.
                    Rectangle bounds = new Rectangle(rectangle.X, rectangle.Bottom - size.Height, rectangle.Width, size.Height);

                    using (Pen pen = new Pen(Color.Black))
                    {
                        graphics.DrawRectangle(pen, bounds);
                    }

                    RichTextOutput.DrawKeyValuePairs(graphics, new KeyValuePair<TableCell, TableCell>[] { pair }, this.Options.FontName, normalFontSize, ref bounds);

                    rectangle.Height -= size.Height;
                }
            }
		}

        /// <summary>
        /// Callers take the first entry as the nearest aid, so the sort order below matters.
        /// </summary>
        List<RadioAid> GetVorDmesNearestTo(EarthPosition position)
        {
            // Only stations that are both VOR and DME within 50 are kept, nearest the position
            // first.
            List<RadioAid> results = new List<RadioAid>(this.dataManager.WaypointManager.RadioAidManager.FindWithin(position, 50.0));
            // Iterating backwards lets RemoveAt drop entries without skipping the next one.
            for(int i = results.Count - 1; i >= 0; i--)
            {
                if (results[i].IsVor == false || results[i].IsDme == false)
                    results.RemoveAt(i);
            }
            results.Sort(delegate(RadioAid s1, RadioAid s2)
            {
                return GreatCircle.CalculateDistance(s1.Position, position).CompareTo(GreatCircle.CalculateDistance(s2.Position, position));
            });
            return results;
        }

        TableCell[] CreateVorTableCells(Aerodrome airfield, RadioAid vor)
		{
            // The bearing runs from the VOR to the aerodrome minus the VOR's declination. Example:
            // 270 true with declination -2 gives 272.
            double bearing = GreatCircle.CalculateHeading(vor.Position, airfield.Position) - vor.MagneticDeclination;
			return new TableCell[] 
			{ 
				new TableCell(vor.Identifier),
                new TableCell(vor.Frequency.ToString("000.000")), 
                new TableCell(FormattingOptions.Default.FormatAngle(bearing, false) + "/" + FormattingOptions.Default.FormatDistance(GreatCircle.CalculateDistance(vor.Position, airfield.Position), false)),
				new TableCell(MorseCode.GetMorseForRadioAidIdentifier(vor.Identifier).Replace("&nbsp;", " "))
			};
		}

        /// <summary>
        /// Joins the ICAO identifier and the local identifier with ", ", giving "ABCD, X1" when
        /// both exist. If one is missing the other stands alone, and if neither exists the result
        /// is an empty string.
        /// </summary>
        String GetIdentifier(Aerodrome airfield)
        {
            string identifier = string.Empty;
            if (airfield.IcaoEntity != null)
                identifier = airfield.IcaoEntity.Identifier;
            if (airfield.LocalIdentifier.Length > 0)
            {
                if (identifier.Length > 0)
                    identifier += ", ";
                identifier += airfield.LocalIdentifier;
            }
            return identifier;
        }
    }
}
