using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Garvelix.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Navigation.Instruments;
using Xunit;

namespace Garvelix.PelroZo.Tests
{
    public class InstrumentTests
    {
        // A tap on the tile's host, as the finger gives it: down and up at the same point.
        private static void Tap(InstrumentHostControl host)
        {
            MouseEventArgs press = new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0);
            foreach (string step in new[] { "OnMouseDown", "OnMouseUp" })
                typeof(InstrumentHostControl).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(host, new object[] { press });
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
                program.Environment.Options.InstrumentOptions.TrackDisplayType = TrackDisplayType.DegreesTrue;
                List<InstrumentHostControl> hosts = (List<InstrumentHostControl>)typeof(FlightDisplay)
                    .GetField("instrumentHosts", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(program.Form.FlightDisplay);
                NavigationData data = program.Environment.NavigationData;
                data.Position = new EarthPosition(-2.1, 51.0);
                data.Speed = 123.4f;
                data.Heading = 95f;
                data.Altitude = 2346f;

                SimpleInstrumentBase speed = (SimpleInstrumentBase)hosts.Single(h => h.Instrument is GroundSpeedInstrument).Instrument;
                Assert.Equal("GS", speed.HeadingText);
                Assert.Equal("123", speed.ReadingText);
                SimpleInstrumentBase track = (SimpleInstrumentBase)hosts.Single(h => h.Instrument is TrackInstrument).Instrument;
                Assert.Equal("TRK T", track.HeadingText);
                Assert.Equal("095", track.ReadingText);

                InstrumentHostControl altitudeHost = hosts.Single(h => h.Instrument is AltitudeInstrument);
                AltitudeInstrument altitude = (AltitudeInstrument)altitudeHost.Instrument;
                Assert.Equal("ALT", altitude.HeadingText);
                Assert.Equal(2350.ToString("n0"), altitude.ReadingText);
                Tap(altitudeHost);
                Assert.Equal("HGT", altitude.HeadingText);
                Tap(altitudeHost);
                Assert.Equal("ALT", altitude.HeadingText);

                InstrumentHostControl distanceHost = hosts.Single(h => h.Instrument is DistanceInstrument);
                Tap(distanceHost);
                Assert.Equal(DistanceInstrumentDisplayMode.DistanceEnd, ((DistanceInstrument)distanceHost.Instrument).RequestedDisplayMode);

                InstrumentHostControl timeHost = hosts.Single(h => h.Instrument is TimeInstrument);
                TimeInstrument time = (TimeInstrument)timeHost.Instrument;
                List<EtaEteDisplayMode> modes = new List<EtaEteDisplayMode>();
                for (int i = 0; i < 4; i++)
                {
                    Tap(timeHost);
                    modes.Add(time.DisplayMode);
                }
                Assert.Equal(new[] { EtaEteDisplayMode.EteNext, EtaEteDisplayMode.EtaEnd, EtaEteDisplayMode.EteEnd, EtaEteDisplayMode.EtaNext }, modes.ToArray());

                InstrumentHostControl windHost = hosts.Single(h => h.Instrument is WindInstrument);
                Tap(windHost);
                Assert.Equal(WindInstrumentDisplayMode.ComponentValue, ((WindInstrument)windHost.Instrument).DisplayMode);
            }
        }
    }
}
