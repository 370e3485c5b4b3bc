/*
 * Tests of the flight display's instrument tiles. Each test starts its own ProgramStart, calls
 * AnimateViewTransition to bring up the view the tiles are laid out in, and reaches private state
 * by reflection: the instrumentHosts list, the approachingFeatures side view, its Results property
 * and its Paint method. Taps go through Tap, which calls a host's non-public mouse handlers
 * directly. Windows that a tap opens are caught by a WinForms timer, which records the window and
 * closes it. Simulated flight comes from WarningTests.StartSimulator, and program.Until polls a
 * condition until it holds or its limit runs out.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Navigation.Instruments;
using Garvelix.PelroZo.UI;
using Xunit;

namespace Garvelix.PelroZo.Tests
{
    public class InstrumentTests
    {
        // A tap on the tile's host, as the finger gives it: down and up at the same point.
        private static void Tap(InstrumentHostControl host)
        {
            // Down and up share one event at (5, 5) with one left click, so the host sees a press
            // and a release at the same point: a tap, not a drag.
            MouseEventArgs press = new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0);
            // Down must come before up. The handlers are non-public instance methods, so they are
            // found and invoked by reflection.
            foreach (string step in new[] { "OnMouseDown", "OnMouseUp" })
                typeof(InstrumentHostControl).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(host, new object[] { press });
        }

        // In the instruments view the status tile (and the direction indicator beside it) gets
        // room, and a tap on the status tile opens the Messages window.
        [Fact]
        public void StatusTileHasRoomAndItsTapOpensMessages()
        {
            using (ProgramStart program = new ProgramStart())
            {
                program.Form.FlightDisplay.AnimateViewTransition();
                // instrumentHosts is private and is read by reflection. If the field is renamed,
                // GetField returns null and this line throws.
                List<InstrumentHostControl> hosts = (List<InstrumentHostControl>)typeof(FlightDisplay)
                    .GetField("instrumentHosts", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(program.Form.FlightDisplay);
                // Single fails the test unless there is exactly one status tile.
                InstrumentHostControl status = hosts.Single(h => h.Instrument is StatusInstrument);
                InstrumentHostControl hsi = hosts.Single(h => h.Instrument is HsiInstrument);
                // Both tiles must be visible, larger than 20 pixels each way, and lie wholly
                // inside their parent's client area.
                foreach (InstrumentHostControl host in new[] { status, hsi })
                    Assert.True(host.Visible && host.Width > 20 && host.Height > 20 && host.Parent.ClientRectangle.Contains(host.Bounds));

                ScaledUIControl shown = null;
                // A WinForms timer ticks only while messages are pumped, and this one is disposed
                // as soon as Tap returns. The dialog must therefore be found and closed during the
                // tap itself.
                using (Timer closer = new Timer())
                {
                    closer.Interval = 20;
                    closer.Tick += delegate
                    {
                        ScaledUIDialog dialog = Application.OpenForms.OfType<ScaledUIDialog>().FirstOrDefault(f => f.Visible);
                        // The shown == null check records only the first visible dialog. Closing
                        // that dialog ends the tap.
                        if (dialog != null && shown == null)
                        {
                            // The dialog must hold exactly one ScaledUIControl, which is the
                            // window the tap opened.
                            shown = dialog.Controls.OfType<ScaledUIControl>().Single();
                            shown.Close();
                        }
                    };
                    closer.Start();
                    Tap(status);
                }
                Assert.IsType<MessagesWindow>(shown);
            }
        }

        // The side view of the features ahead draws its "no data" cross once the GPS has closed.
        [Fact]
        public void ProfileViewShowsNoDataAfterTheGpsCloses()
        {
            using (ProgramStart program = new ProgramStart())
            {
                program.Form.FlightDisplay.AnimateViewTransition();
                Control profile = (Control)typeof(FlightDisplay).GetField("approachingFeatures", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(program.Form.FlightDisplay);
                PropertyInfo results = typeof(OrthographicRouteBase).GetProperty("Results", BindingFlags.NonPublic | BindingFlags.Instance);
                // Starts the simulated GPS. The side view gets no results until positions arrive.
                WarningTests.StartSimulator(program.Environment, 120, 90);
                // Waiting for results first means the null checked later comes from closing the
                // device, not from results that never arrived.
                Assert.True(program.Until(() => results.GetValue(profile, null) != null, 10));

                program.Environment.InFlightServices.GpsServices.CloseDevice();

                Assert.True(program.Until(() => results.GetValue(profile, null) == null, 10));
                using (Bitmap bitmap = new Bitmap(profile.ClientSize.Width, profile.ClientSize.Height))
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    // Paint is called straight into an off-screen bitmap the size of the side
                    // view. The pixels come from its own drawing, not from the screen.
                    profile.GetType().GetMethod("Paint", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(profile, new object[] { new DrawingContext(graphics, bitmap) });
                    // The cross's two strokes meet, white on red, in the middle.
                    Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(bitmap.Width / 2, bitmap.Height / 2).ToArgb());
                }
            }
        }

        // In flight, a change to the largest text (x1.5) rebuilds the tiles: every one of them,
        // and the side view below them, lies within the instruments panel, the direction
        // indicator square, and the new side view holds the results the old one had.
        [Fact]
        public void AtTheLargestTextEveryTileFitsThePanelAndTheSideViewKeepsItsResults()
        {
            using (ProgramStart program = new ProgramStart())
            {
                InstrumentOptions options = program.Environment.Options.InstrumentOptions;
                // Track and wind are switched on so that the full set of tiles is laid out. With
                // them shown, the host count below is 8.
                options.ShowTrack = true;
                options.ShowWind = true;
                program.Form.FlightDisplay.AnimateViewTransition();
                FieldInfo profileField = typeof(FlightDisplay).GetField("approachingFeatures", BindingFlags.NonPublic | BindingFlags.Instance);
                PropertyInfo results = typeof(OrthographicRouteBase).GetProperty("Results", BindingFlags.NonPublic | BindingFlags.Instance);
                WarningTests.StartSimulator(program.Environment, 100, 90);
                // The field is re-read on every poll because the rebuild replaces the side view
                // with a new control.
                Assert.True(program.Until(() => results.GetValue(profileField.GetValue(program.Form.FlightDisplay), null) != null, 10));

                // Nothing waits after this setter. The rebuild must be finished by the time it
                // returns, or the reads below see the old tiles.
                options.FontSizeMultiplier = 1.5f;

                // Re-read after the change to get the new side view. Its results must be carried
                // over from the old one.
                Control profile = (Control)profileField.GetValue(program.Form.FlightDisplay);
                Assert.NotNull(results.GetValue(profile, null));
                List<InstrumentHostControl> hosts = (List<InstrumentHostControl>)typeof(FlightDisplay)
                    .GetField("instrumentHosts", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(program.Form.FlightDisplay);
                Assert.Equal(8, hosts.Count);
                // Each tile's bounds are tested against this one rectangle. A tile must be wider
                // and taller than 10 pixels and lie inside it. The bounds go into the failure
                // message.
                Rectangle panel = profile.Parent.ClientRectangle;
                foreach (Control tile in hosts.Cast<Control>().Concat(new[] { profile }))
                    Assert.True(tile.Width > 10 && tile.Height > 10 && panel.Contains(tile.Bounds), tile.Bounds.ToString());
                InstrumentHostControl hsi = hosts.Single(h => h.Instrument is HsiInstrument);
                // The direction indicator must stay square at the larger text.
                Assert.Equal(hsi.Width, hsi.Height);
            }
        }

        // The flight display's instrument tiles show the navigation data they are given, and a
        // tap on a tile cycles its mode.
        [Fact]
        public void TilesShowTheNavigationDataAndTapsCycleTheirModes()
        {
            using (ProgramStart program = new ProgramStart())
            {
                // The track and wind tiles, hidden at first, shown; the track in true degrees.
                program.Environment.Options.InstrumentOptions.ShowTrack = true;
                program.Environment.Options.InstrumentOptions.ShowWind = true;
                // Track is shown in true degrees, which gives the heading text "TRK T".
                program.Environment.Options.InstrumentOptions.TrackDisplayType = TrackDisplayType.DegreesTrue;
                List<InstrumentHostControl> hosts = (List<InstrumentHostControl>)typeof(FlightDisplay)
                    .GetField("instrumentHosts", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(program.Form.FlightDisplay);
                NavigationData data = program.Environment.NavigationData;
                // These values are traced into the readings below.
                data.Position = new EarthPosition(-2.1, 51.0);
                data.Speed = 123.4f;
                data.Heading = 95f;
                data.Altitude = 2346f;

                SimpleInstrumentBase speed = (SimpleInstrumentBase)hosts.Single(h => h.Instrument is GroundSpeedInstrument).Instrument;
                Assert.Equal("GS", speed.HeadingText);
                // 123.4 is shown as the whole number "123".
                Assert.Equal("123", speed.ReadingText);
                SimpleInstrumentBase track = (SimpleInstrumentBase)hosts.Single(h => h.Instrument is TrackInstrument).Instrument;
                Assert.Equal("TRK T", track.HeadingText);
                // 95 is shown with three digits, as "095".
                Assert.Equal("095", track.ReadingText);

                InstrumentHostControl altitudeHost = hosts.Single(h => h.Instrument is AltitudeInstrument);
                AltitudeInstrument altitude = (AltitudeInstrument)altitudeHost.Instrument;
                Assert.Equal("ALT", altitude.HeadingText);
                // 2346 is shown as 2,350, rounded to tens and grouped as the current culture's
                // "n0" format groups it.
                Assert.Equal(2350.ToString("n0"), altitude.ReadingText);
                // Altitude has two modes: a tap turns ALT into HGT, and a second tap turns it
                // back.
                Tap(altitudeHost);
                Assert.Equal("HGT", altitude.HeadingText);
                Tap(altitudeHost);
                Assert.Equal("ALT", altitude.HeadingText);

                InstrumentHostControl distanceHost = hosts.Single(h => h.Instrument is DistanceInstrument);
                Tap(distanceHost);
                // One tap on the distance tile requests DistanceEnd.
                Assert.Equal(DistanceInstrumentDisplayMode.DistanceEnd, ((DistanceInstrument)distanceHost.Instrument).RequestedDisplayMode);

                InstrumentHostControl timeHost = hosts.Single(h => h.Instrument is TimeInstrument);
                TimeInstrument time = (TimeInstrument)timeHost.Instrument;
                List<EtaEteDisplayMode> modes = new List<EtaEteDisplayMode>();
                // The mode is recorded after each of four taps. The fourth tap lands on EtaNext.
                for (int i = 0; i < 4; i++)
                {
                    Tap(timeHost);
                    modes.Add(time.DisplayMode);
                }
                Assert.Equal(new[] { EtaEteDisplayMode.EteNext, EtaEteDisplayMode.EtaEnd, EtaEteDisplayMode.EteEnd, EtaEteDisplayMode.EtaNext }, modes.ToArray());

                InstrumentHostControl windHost = hosts.Single(h => h.Instrument is WindInstrument);
                Tap(windHost);
                // One tap on the wind tile switches it to ComponentValue.
                Assert.Equal(WindInstrumentDisplayMode.ComponentValue, ((WindInstrument)windHost.Instrument).DisplayMode);
            }
        }
    }
}
