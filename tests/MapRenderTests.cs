/*
 * Render tests of the flight display's map, together with helpers that other test classes share.
 * The helpers are the fixed Field position, an aerodrome at it, Count for near-colour pixels, and
 * ShowChart, which adds loose entities and centres the map on Field at a given scale. The tests
 * find where a position lands through projection.WorldToLocal. They then count pixels in the
 * primary map's rendered layer or in a DrawToBitmap capture, or read private fields by reflection.
 * The chart-style theory changes ChartRenderer.Current and restores it afterwards.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.UI;
using Xunit;

namespace Garvelix.PelroZo.Tests
{
    public class MapRenderTests
    {
        /// <summary>
        /// Every test here centres its map on this position, and the tests' boxes are placed
        /// relative to it.
        /// </summary>
        internal static readonly EarthPosition Field = new EarthPosition(-1.0, 52.0);

        /// <summary>
        /// The test aerodrome EGXX, called "Testfield", stands at Field. Other test classes use it
        /// too, and its name is the first item of the long-press menu.
        /// </summary>
        internal static Aerodrome Aerodrome()
        {
            return new Aerodrome("EGXX", null, "Testfield", Field, 300, AirfieldPrimaryTrafficType.Mixed, AirfieldOwnership.Civilian,
                AirfieldAvailability.Public, null, null, null, null, null, null, null, null, null, null, null);
        }

        /// <summary>
        /// A danger area from the surface to FL50, covering the box -0.9 to -0.8 by 51.95 to 52.05.
        /// Its west side lies east of Field.
        /// </summary>
        static AirspaceEntity Danger()
        {
            return new AirspaceEntity("EGD999", "EGD999", AirspaceType.DangerArea, string.Empty, AirspaceClassification.None, AirspaceActive.Yes,
                new PolygonGeometry(new[] { new EarthPosition(-0.9, 51.95), new EarthPosition(-0.9, 52.05), new EarthPosition(-0.8, 52.05), new EarthPosition(-0.8, 51.95) }),
                new VerticalGeometry(VerticalPosition.Surface, VerticalPosition.FlightLevel(50)), null, string.Empty);
        }

        // Pixels within the box that are (nearly) the colour.
        internal static int Count(Bitmap bitmap, Rectangle box, Color color, int tolerance = 40)
        {
            // The box is clipped to the bitmap first, so a box that runs off an edge counts only
            // the part inside it. A box wholly outside counts 0.
            int n = 0;
            box.Intersect(new Rectangle(Point.Empty, bitmap.Size));
            for (int x = box.Left; x < box.Right; x++)
                for (int y = box.Top; y < box.Bottom; y++)
                {
                    Color c = bitmap.GetPixel(x, y);
                    // The colour distance is the sum of the R, G and B differences, and alpha is
                    // ignored. For example, (100,100,100) against (110,115,120) differs by 45, so
                    // it is not counted at the default 40 but is counted at 60.
                    if (Math.Abs(c.R - color.R) + Math.Abs(c.G - color.G) + Math.Abs(c.B - color.B) < tolerance)
                        n++;
                }
            return n;
        }

        /// <summary>
        /// The checks run once in each of the two chart styles, with the colours taken from the
        /// renderer of that style.
        /// </summary>
        [Theory]
        [InlineData(ChartStyle.PelroZo2)]
        [InlineData(ChartStyle.UKCaa)]
        public void ChartDrawsTheAerodromeLabelAndAirspaceOutlineInTheStylesColours(ChartStyle style)
        {
            Aerodrome field = Aerodrome();
            AirspaceEntity danger = Danger();
            // The mast comes in with a chart in the program's Data folder.
            EarthPosition mast = new EarthPosition(-1.05, 51.97);
            // The mast reaches the program only through a chart file written into a new charts
            // folder, which is passed to ProgramStart.
            string charts = ProgramStart.NewChartsFolder();
            AviationDataTests.WriteChart(Path.Combine(charts, "test.skydata"), "Test", DateTime.MinValue, DateTime.MaxValue, DateTime.MinValue,
                AviationDataTests.Packed("test.obstructions", true, w => { w.Write(1); w.Write("Mast"); w.Write(51.97); w.Write(-1.05);
                w.Write((int)ObstructionType.Mast); w.Write(800); w.Write(1200); w.Write((int)ObstructionLit.Lit); w.Write(1); w.Write(-1); }));
            // The renderer is saved here and restored in the finally block, so the style chosen
            // below does not carry into later tests.
            ChartRenderer saved = ChartRenderer.Current;
            try
            {
                using (ProgramStart program = new ProgramStart(charts))
                {
                    // Waits until the chart's obstruction has been loaded before the style is set
                    // and the map is drawn.
                    Assert.True(program.Until(() => program.Environment.DataManager.MapData.GetEntities().OfType<Obstruction>().Any(), 10));
                    program.Environment.Options.MappingOptions.ChartStyle4 = style;
                    MapControl map = ShowChart(program, 250000, field, danger);
                    MercatorProjection projection = map.PrimaryMap.Job.Projection;
                    using (Bitmap chart = new Bitmap(map.PrimaryMap.Layer))
                    {
                        Color label = ChartRenderer.Current.CreateEntityLabel(field).ForeColor;
                        // The pen is made at a width of an eighth of a mile in pixels at this
                        // projection, and only its colour is compared.
                        Color outline = ChartRenderer.Current.CreateAirspaceOutlinePen(danger, (float)projection.PixelsPerMile / 8).Color;
                        Point at = Point.Round(projection.WorldToLocal(Field));
                        // The label lies in a 90-by-35 box just right of the field. It must have
                        // between 20 and 400 pixels: enough to be text, too few to be a filled
                        // area.
                        Assert.InRange(Count(chart, new Rectangle(at.X + 4, at.Y - 15, 90, 35), label), 20, 400);
                        // The area's west side runs down the chart, in the style's outline colour.
                        Point west = Point.Round(projection.WorldToLocal(new EarthPosition(-0.9, 52.0)));
                        // The 8-by-80 box straddles the west side. 80 pixels means about one per
                        // row, as a line down the box gives.
                        Assert.True(Count(chart, new Rectangle(west.X - 4, west.Y - 40, 8, 80), outline) >= 80);
                        Point foot = Point.Round(projection.WorldToLocal(mast));
                        // The obstruction symbol is looked for in a 20-by-40 box standing above
                        // its foot.
                        Assert.True(Count(chart, new Rectangle(foot.X - 10, foot.Y - 40, 20, 40), ChartRenderer.Current.ObstructionColor) >= 20);
                        // Away from them the chart is plain sea.
                        Assert.Equal(900, Count(chart, new Rectangle(at.X - 15, at.Y + 80, 30, 30), ChartRenderer.Current.SeaColor));
                    }
                }
            }
            finally
            {
                ChartRenderer.Current = saved;
            }
        }

        // The map on the flight screen, as the program opens it, centred on the test chart.
        internal static MapControl ShowChart(ProgramStart program, double scale, params Entity[] entities)
        {
            DataManager data = program.Environment.DataManager;
            // Entities are split by type into the aerodrome and airspace managers. Entities of
            // other types are not added.
            data.WaypointManager.AerodromeManager.AddLooseItems(entities.OfType<Aerodrome>().ToArray());
            data.AirspaceManager.AddLooseItems(entities.OfType<AirspaceEntity>().ToArray());
            MapControl map = program.Form.FlightDisplay.Map;
            map.Refresh();
            map.Projection.Scale = scale;
            map.Projection.CentrePoint = Field;
            // Waits until the primary map exists and its job's projection has this scale and
            // centre. The layer read afterwards is then drawn for this view. The test fails if
            // this has not happened within the limit.
            Assert.True(program.Until(() => map.PrimaryMap != null && map.PrimaryMap.Job.Projection.Scale == map.Projection.Scale
                && map.PrimaryMap.Job.Projection.CentrePoint == map.Projection.CentrePoint, 10));
            return map;
        }

        static string FieldOf(object o, string name)
        {
            // Reads a private string field by name, such as the message control's heading and
            // message fields.
            return (string)o.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(o);
        }

        static void AssertCentred(MapControl map, EarthPosition position)
        {
            PointF at = map.Projection.WorldToLocal(position);
            // Centred means within 2 pixels of the middle of the client area on each axis.
            Assert.InRange(at.X, map.ClientSize.Width / 2 - 2, map.ClientSize.Width / 2 + 2);
            Assert.InRange(at.Y, map.ClientSize.Height / 2 - 2, map.ClientSize.Height / 2 + 2);
        }

        // The zoom keys (frmMain) step through MapScaleUtilities' fixed scales, the next one from
        // where an animation is heading; while following, the aircraft stays centred at the new scale.
        [Fact]
        public void ZoomKeysStepThroughTheFixedScalesAndFollowingCentresTheAircraft()
        {
            using (ProgramStart program = new ProgramStart())
            {
                MapControl map = ShowChart(program, 250000);
                MapFollower follower = program.Form.MapController.MapFollower;

                // One step in from 1:250,000 reaches 1:100,000.
                PlanningShellFunctions.ZoomInFixed(map, follower);
                Assert.True(program.Until(() => !map.IsAnimating, 5));
                Assert.InRange(map.Projection.Scale, 99999, 100001);
                // The second step out is issued while the first may still be animating. Because
                // the next scale is taken from where the animation is heading, the steps go from
                // 1:100,000 to 1:250,000 and then to 1:350,000.
                PlanningShellFunctions.ZoomOutFixed(map, follower);
                PlanningShellFunctions.ZoomOutFixed(map, follower);
                Assert.True(program.Until(() => !map.IsAnimating, 5));
                Assert.InRange(map.Projection.Scale, 349999, 350001);
                // The fixed-scale steps keep Field in the centre.
                AssertCentred(map, Field);

                AircraftDisplayOptions options = program.Environment.Options.AircraftDisplayOptions;
                options.MapFollowMode = MapFollowMode.FollowNorthUp;
                options.FollowEnabled = true;
                NavigationData navigation = program.Environment.InFlightServices.NavigationData;
                EarthPosition aircraft = new EarthPosition(-1.3, 52.2);
                navigation.Heading = 90;
                navigation.Speed = 0;
                // Standing still with heading 90 gives the follower a fixed target for the wait
                // below.
                navigation.Position = aircraft;
                Assert.True(program.Until(() => !map.IsAnimating, 5));
                // Standing still, north up: in the middle of the map above the direction
                // indicator along the bottom (the follow bounds).
                PointF followed = map.Projection.WorldToLocal(aircraft);
                Assert.InRange(followed.X, map.ClientSize.Width / 2 - 2, map.ClientSize.Width / 2 + 2);
                // The aircraft stays within 2 pixels of the centre across, but sits between a
                // quarter and halfway down, at least 5 pixels above the middle.
                Assert.InRange(followed.Y, map.ClientSize.Height / 4, map.ClientSize.Height / 2 - 5);

                // One step in from 1:350,000 reaches 1:250,000. The aircraft must stay at the same
                // screen point, within 2 pixels.
                PlanningShellFunctions.ZoomInFixed(map, follower);
                Assert.True(program.Until(() => !map.IsAnimating, 5));
                Assert.InRange(map.Projection.Scale, 249999, 250001);
                PointF zoomed = map.Projection.WorldToLocal(aircraft);
                Assert.InRange(zoomed.X - followed.X, -2, 2);
                Assert.InRange(zoomed.Y - followed.Y, -2, 2);
            }
        }

        // A long press on the aerodrome, inside a danger area: the context menu offers the
        // aerodrome's route actions first, then the area's Info, which shows the area's text.
        [Fact]
        public void LongPressOnTheMapOffersInfoThatShowsTheEntitysText()
        {
            using (ProgramStart program = new ProgramStart())
            {
                // This area, from -1.1 to -0.9 and 51.9 to 52.1, contains Field, so the press on
                // the aerodrome also lands inside it.
                AirspaceEntity around = new AirspaceEntity("EGD998", "EGD998", AirspaceType.DangerArea, string.Empty, AirspaceClassification.None, AirspaceActive.Yes,
                    new PolygonGeometry(new[] { new EarthPosition(-1.1, 51.9), new EarthPosition(-1.1, 52.1), new EarthPosition(-0.9, 52.1), new EarthPosition(-0.9, 51.9) }),
                    new VerticalGeometry(VerticalPosition.Surface, VerticalPosition.FlightLevel(50)), null, string.Empty);
                MapControl map = ShowChart(program, 250000, Aerodrome(), around);
                Point at = Point.Round(map.Projection.WorldToLocal(Field));

                // The finger goes down and stays (GestureAwareControl.LongPressDelay).
                typeof(Control).GetMethod("OnMouseDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(map, new object[] { new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0) });
                // Only a mouse-down is sent; the menu appears once the long-press delay passes
                // without a release.
                Assert.True(program.Until(() => program.Form.FlightDisplay.Controls.OfType<MenuPresenter>().Any(), 3));

                MenuPresenter menu = program.Form.FlightDisplay.Controls.OfType<MenuPresenter>().Single();
                Garvelix.PelroZo.UI.MenuItem[] items = menu.Item.SubItems.ToArray();
                // The aerodrome's own actions come first, headed by its name.
                Assert.Equal("Testfield", items[0].Text);
                // Single requires exactly one Info item in the menu.
                Garvelix.PelroZo.UI.MenuItem info = items.Single(i => i.Text.EndsWith(" Info"));
                Assert.Contains("EGD998", info.Text);

                info.PerformActivate();

                // FlightDisplay shows the text's first line as the heading, the rest below it.
                Control message = program.Form.FlightDisplay.Controls.Cast<Control>().Single(c => c.GetType().Name == "MessageControl");
                string text = around.ToString(EntityInformationFormattingType.Multiline);
                // The heading and the message, joined by CRLF, must rebuild the area's multiline
                // text exactly.
                Assert.Equal(text, FieldOf(message, "heading") + "\r\n" + FieldOf(message, "message"));
                Assert.Contains("EGD998", FieldOf(message, "heading"));
            }
        }

        // Go To Waypoint: the highlight request moves the map to the waypoint and the highlighting
        // overlay rings it in the highlight colours.
        [Fact]
        public void HighlightRequestCentresTheMapOnTheWaypointAndRingsIt()
        {
            using (ProgramStart program = new ProgramStart())
            {
                EarthPosition waypoint = new EarthPosition(-1.4, 52.25);
                Aerodrome other = new Aerodrome("EGYY", null, "Otherfield", waypoint, 200, AirfieldPrimaryTrafficType.Mixed, AirfieldOwnership.Civilian,
                    AirfieldAvailability.Public, null, null, null, null, null, null, null, null, null, null, null);
                // Otherfield is at the waypoint position, so the request has a waypoint to find
                // there.
                MapControl map = ShowChart(program, 250000, Aerodrome(), other);

                PlanningShellFunctions.HighlightWaypointAtPosition(program.Environment.HighlightingService,
                    program.Environment.DataManager.WaypointManager, waypoint);

                Assert.True(program.Until(() => !map.IsAnimating, 5));
                // The highlight request moved the map so that the waypoint is centred.
                AssertCentred(map, waypoint);
                using (Bitmap screen = new Bitmap(map.Width, map.Height))
                {
                    // DrawToBitmap captures the map together with its overlays, which the layer
                    // alone would not include.
                    map.DrawToBitmap(screen, new Rectangle(0, 0, map.Width, map.Height));
                    Point centre = new Point(map.Width / 2, map.Height / 2);
                    // The ring's radius is 8 mm in pixels.
                    int ring = (int)ScaledRendering.MM(8);
                    // The ring: a yellow stroke edged in red; a red cross in the middle.
                    Assert.True(Count(screen, new Rectangle(centre.X - ring - 4, centre.Y - 3, 8, 6), PelroZoColorTable.NotamCoordinateHighlightBackgroundColor) >= 6);
                    // A one-pixel-high strip across the middle third of the ring finds the cross
                    // in the foreground colour, with the tolerance widened to 60.
                    Assert.True(Count(screen, new Rectangle(centre.X - ring / 3, centre.Y, 2 * ring / 3, 1), PelroZoColorTable.NotamCoordinateHighlightForegroundColor, 60) >= 15);
                }
            }
        }
    }
}
