/*
 * Tests of what the flight display's map draws and how it answers touches. They use
 * MapRenderTests.ShowChart to centre the map on the test field, and MapRenderTests.Count to count
 * near-colour pixels in a copy of the rendered chart layer. Data comes from helpers in the other
 * test classes: NOTAM and weather builders, a sync-data file dropped into the program's data
 * folder, and simulated flight. Touches are sent by invoking the control's non-public mouse
 * handler or the route overlay's touch methods directly. Each test runs its own ProgramStart. The
 * zoom test also sets the static Program.HideZoomButtons and resets it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Garvelix.Aviation;
using Garvelix.Aviation.Weather;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.UI;
using Xunit;

namespace Garvelix.PelroZo.Tests
{
    public class MapFeatureTests
    {
        // A NOTAM comes in with the sync data the main window picks up: the map on show redraws
        // with its circle in the NOTAM's colour, and a long press inside it offers the NOTAM's Info.
        [Fact]
        public void NotamFromSyncDataIsDrawnAndOfferedByALongPress()
        {
            using (ProgramStart program = new ProgramStart())
            {
                // The chart is shown at 1:250,000, centred on MapRenderTests.Field.
                MapControl map = MapRenderTests.ShowChart(program, 250000);
                DateTime now = DateTime.UtcNow;
                // The NOTAM runs from an hour before now to three hours after, so it is in force
                // when the map draws. Its 2 is the circle's radius around Field, in the same unit
                // the east-point calculation below uses.
                Notam notam = NotamTests.MakeNotam("A0042/26", "WP", "LW", NotamScope2.Warning, MapRenderTests.Field, 2, now.AddHours(-1), now.AddHours(3), "PJE.");
                // A separate manager builds the sync section, so the program's own manager only
                // learns of the NOTAM through the file.
                NotamManager sender = new NotamManager(null);
                sender.Add(new FirBriefing(NotamTests.London, now, new List<Notam> { notam }));
                MemoryStream section = new MemoryStream();
                sender.Serialize(section, 1);
                // The serialized section is wrapped by WeatherTests.SyncData and written as
                // syncdata.skds. The main window picks that file up from the data folder.
                File.WriteAllBytes(Path.Combine(program.DataFolder, "syncdata.skds"), WeatherTests.SyncData(2, section.ToArray()));
                // Waits until a NOTAM is among the entities the primary map has rendered.
                Assert.True(program.Until(() => map.PrimaryMap.EntityRenderResults.Any(r => r.Key is Notam), 10));
                MercatorProjection projection = map.PrimaryMap.Job.Projection;
                Color outline = ChartRenderer.Current.CreateAirspaceOutlinePen(notam, projection).Color;
                // This is the point 2 due east of the field, where the circle crosses. The 8-by-40
                // box around it covers the near-vertical arc there.
                Point east = Point.Round(projection.WorldToLocal(GreatCircle.CalculatePosition(MapRenderTests.Field, 90, 2)));
                // The layer is copied into a new Bitmap, and the pixels are read from that copy.
                using (Bitmap chart = new Bitmap(map.PrimaryMap.Layer))
                    Assert.True(MapRenderTests.Count(chart, new Rectangle(east.X - 4, east.Y - 20, 8, 40), outline) >= 20);

                // The finger goes down and stays (GestureAwareControl.LongPressDelay).
                Point at = Point.Round(map.Projection.WorldToLocal(MapRenderTests.Field));
                // Only a mouse-down is sent, with no mouse-up, so the press lasts long enough for
                // the long-press menu to open.
                typeof(Control).GetMethod("OnMouseDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(map, new object[] { new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0) });
                Assert.True(program.Until(() => program.Form.FlightDisplay.Controls.OfType<MenuPresenter>().Any(), 3));
                MenuPresenter menu = program.Form.FlightDisplay.Controls.OfType<MenuPresenter>().Single();
                // An Info item must name the NOTAM by its id.
                Assert.Contains(menu.Item.SubItems, i => i.Text.EndsWith(" Info") && i.Text.Contains("A0042/26"));
            }
        }

        // An aerodrome whose METAR is fresh has the METAR's wind drawn over it at 1:250,000, in
        // the colour of its speed, and its name beside the wind.
        [Fact]
        public void AerodromeWithAFreshMetarHasItsWindDrawn()
        {
            using (ProgramStart program = new ProgramStart())
            {
                // The METAR is dated by WeatherTests.Observed and reports a wind of 270 degrees at
                // 25 knots, the same wind as the Velocity below.
                string metar = WeatherTests.DateLine(WeatherTests.Observed) + "METAR EGXX " + WeatherTests.Group(WeatherTests.Observed, "ddHHmm") +
                    "Z 27025KT 9999 SCT030 12/08 Q1013";
                // The package holds this one METAR and no TAFs. Messages from the merge go to a
                // throwaway MessageLog.
                program.Environment.TafMetarContainer.Merge(TafMetarPackage.Deserialize(new MemoryStream(WeatherTests.Package(new[] { metar }, new string[0]))), new MessageLog());

                // The aerodrome's identifier EGXX matches the METAR's station, which ties the wind
                // to this aerodrome.
                Aerodrome aerodrome = MapRenderTests.Aerodrome();
                MapControl map = MapRenderTests.ShowChart(program, 250000, aerodrome);
                Point at = Point.Round(map.PrimaryMap.Job.Projection.WorldToLocal(MapRenderTests.Field));
                // Five millimetres, converted to pixels, is the half-size of the square the wind
                // is looked for in.
                int radius = (int)ScaledRendering.MM(5);
                Color outline;
                // GetWindColor returns the shaft colour for 25 knots and passes the outline colour
                // back through its out parameter.
                Color shaft = WeatherDrawing.GetWindColor(new Velocity(270, 25), out outline);
                Color name = ChartRenderer.Current.CreateEntityLabel(aerodrome, program.Environment.Options.MappingOptions.CurrentMappingOptions.EntityLabelling, 250000, false).ForeColor;
                using (Bitmap chart = new Bitmap(map.PrimaryMap.Layer))
                {
                    // At least 20 shaft-coloured pixels must fall in the 2r-by-2r square centred
                    // on the field.
                    Assert.True(MapRenderTests.Count(chart, new Rectangle(at.X - radius, at.Y - radius, 2 * radius, 2 * radius), shaft) >= 20);
                    // The aerodrome's name stands beside the wind's square, outside it.
                    Assert.True(MapRenderTests.Count(chart, new Rectangle(at.X + radius + 1, at.Y - 2 * radius, 100, 4 * radius), name)
                        + MapRenderTests.Count(chart, new Rectangle(at.X - radius - 101, at.Y - 2 * radius, 100, 4 * radius), name) >= 10);
                }
            }
        }

        // In flight, a tap on a leg writes its statistics along it; then the leg can be dragged,
        // which splits it at the point it is dropped.
        [Fact]
        public void TapOnALegDrawsItsStatisticsAndInFlightLetsItBeDragged()
        {
            using (ProgramStart program = new ProgramStart())
            {
                ApplicationEnvironment environment = program.Environment;
                Journey journey = environment.Trip.SelectedJourney;
                // Four turning points along latitude 52.0 make three legs. The middle leg runs
                // from -1.1 to -0.9, so its midpoint is Field at -1.0.
                foreach (double longitude in new[] { -1.3, -1.1, -0.9, -0.7 })
                    journey.AddTurningpoint(new EarthPosition(longitude, 52.0));
                MapControl map = MapRenderTests.ShowChart(program, 250000);
                AirfieldTests.Fly(environment, MapRenderTests.Field, 90);
                // Interaction is checked in flight, so the test waits for the GPS device to open.
                Assert.True(program.Until(() => environment.InFlightServices.GpsServices.IsDeviceOpen, 5));

                RouteInteractionOverlay overlay = map.Overlays.OfType<RouteInteractionOverlay>().Single();
                // Renders only the overlay into a fresh bitmap the size of the map's client area,
                // then counts the route-edge-coloured pixels in the whole of it.
                Func<int> draw = () =>
                {
                    using (Bitmap bitmap = new Bitmap(map.ClientSize.Width, map.ClientSize.Height))
                    {
                        using (Graphics graphics = Graphics.FromImage(bitmap))
                        using (MapFonts fonts = new MapFonts())
                            overlay.Draw(new DrawingContext(graphics, bitmap), map.Projection, fonts, false);
                        return MapRenderTests.Count(bitmap, new Rectangle(Point.Empty, bitmap.Size), PelroZoColorTable.RouteEdgeColor);
                    }
                };
                // The middle leg's midpoint, at the centre of the map.
                PointF middle = map.Projection.WorldToLocal(MapRenderTests.Field);
                // The count before the tap is the baseline. Text drawn in the route-edge colour
                // after the tap must add at least 20 pixels.
                int edges = draw();
                overlay.TouchTap(middle);
                Assert.True(draw() >= edges + 20);

                PointF aside = new PointF(middle.X, middle.Y + 30);
                // A drag from the leg's midpoint to 30 pixels below it, with a move delta of (0,
                // 30). Dropping it there splits the leg, so the three legs become four.
                overlay.TouchPanStarted(middle);
                overlay.TouchPanMoved(aside, new PointF(0, 30), 1);
                overlay.TouchPanStopped(aside, new PointF(0, 30), PointF.Empty, 1);
                Assert.Equal(4, journey.Legs.Count);
            }
        }

        // The map's zoom buttons step it through the fixed scales; device.xml's HideZoomButtons
        // leaves them out.
        [Fact]
        public void ZoomButtonsStepTheScaleAndHideZoomButtonsLeavesThemOut()
        {
            using (ProgramStart program = new ProgramStart())
            {
                MapControl map = MapRenderTests.ShowChart(program, 250000);
                // The two buttons are told apart by their text. Single fails if either is missing
                // or doubled.
                SkdImageButton zoomIn = map.Controls.OfType<SkdImageButton>().Single(b => b.Text == "+");
                SkdImageButton zoomOut = map.Controls.OfType<SkdImageButton>().Single(b => b.Text == "-");
                Assert.True(map.ClientRectangle.Contains(zoomIn.Bounds) && map.ClientRectangle.Contains(zoomOut.Bounds));

                RouteTests.Press(zoomIn, new Point(zoomIn.Width / 2, zoomIn.Height / 2));
                Assert.True(program.Until(() => !map.IsAnimating, 5));
                // The next fixed scale in from 1:250,000 is 1:100,000. The one-unit range allows
                // for floating-point error.
                Assert.InRange(map.Projection.Scale, 99999, 100001);
                RouteTests.Press(zoomOut, new Point(zoomOut.Width / 2, zoomOut.Height / 2));
                Assert.True(program.Until(() => !map.IsAnimating, 5));
                Assert.InRange(map.Projection.Scale, 249999, 250001);
            }

            // The static flag is set before the second ProgramStart builds the map. The finally
            // block resets it so that later tests get the zoom buttons again.
            Program.HideZoomButtons = true;
            try
            {
                using (ProgramStart program = new ProgramStart())
                    Assert.Empty(program.Form.FlightDisplay.Map.Controls.OfType<SkdImageButton>());
            }
            finally
            {
                Program.HideZoomButtons = false;
            }
        }
    }
}
