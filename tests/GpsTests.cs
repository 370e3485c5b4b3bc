/*
 * Checks the path from NMEA text to position data. OpenPortGps reads a temporary file as if it
 * were a port, while the shared sentence parser is tested on cut-off, corrupt and incomplete
 * sentences. SerialPortGps, fed by reflection, shows how parsed positions reach the program's
 * NavigationData and how silence ends the connection. ReadPort collects PositionChanged events
 * under a lock, because the reader thread raises them. It closes the reader before it returns a
 * copy of the list. OpenSerial and Feed bypass the port altogether by passing each simulated read
 * to the parser's private AppendBuffer, as the port readers do.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Garvelix.Mapping;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.Navigation;
using Xunit;

namespace Garvelix.PelroZo.Tests
{
    public class GpsTests
    {
        /// <summary>
        /// This sentence is internal so other test classes can feed the same fix. The position,
        /// speed, track and time asserted below come from its fields.
        /// </summary>
        internal const string Rmc = "$GPRMC,123519.50,A,4807.038,N,01131.000,W,022.4,084.4,230324,003.1,W*58\r\n";
        const string Gga = "$GPGGA,123520,4807.038,N,01131.000,W,1,08,0.9,545.4,M,46.9,M,,*5F\r\n";
        /// <summary>
        /// This has the same fix as Gga, but the geoid separation field is empty and the fix
        /// quality is 2.
        /// </summary>
        const string GgaWithoutGeoidSeparation = "$GPGGA,123520,4807.038,N,01131.000,W,2,08,0.9,545.4,M,,M,,*49\r\n";

        // Opens the program's OpenPortGps on a file holding the NMEA text and collects the
        // positions it raises until the expected number has arrived.
        static List<NativeGpsPosition> ReadPort(string nmea, int expected, Action<OpenPortGps> setUp = null)
        {
            // OpenPortGps opens the temporary file as if it were a port. The 4800 passed to Open
            // is not applied to it.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, nmea);
            List<NativeGpsPosition> positions = new List<NativeGpsPosition>();
            OpenPortGps gps = new OpenPortGps();
            // The reader thread raises PositionChanged, so the list is locked both here and when
            // it is copied at the end.
            gps.PositionChanged += (s, e) => { lock (positions) positions.Add(e.Position); };
            // setUp runs before Open, so handlers such as CorrectGpsAltitude are attached before
            // the first sentence is read.
            if (setUp != null) setUp(gps);
            try
            {
                gps.Open(path, 4800);
                Assert.True(gps.IsOpen);
                // The loop polls every 50 ms, for at most 100 rounds (5 seconds), until the
                // expected count arrives. The extra 100 ms lets any unexpected further position
                // arrive so that Single and Count can catch it.
                for (int i = 0; i < 100 && positions.Count < expected; i++)
                    Thread.Sleep(50);
                Thread.Sleep(100);
            }
            finally
            {
                // Close joins the reader thread, so no event arrives after it returns and the file
                // is free to delete.
                gps.Close();
                File.Delete(path);
            }
            Assert.False(gps.IsOpen);
            lock (positions) return new List<NativeGpsPosition>(positions);
        }

        [Fact]
        public void RmcAndGgaFromPortGivePositionSpeedTrackTimeAndAltitude()
        {
            // The receiver's first sentence arrives cut off; the parser waits for a whole one.
            List<NativeGpsPosition> positions = ReadPort("38.1,M,,*4A\r\n" + Rmc + Gga, 2);

            // The cut-off fragment yields nothing, then each whole sentence yields one position.
            // The second position carries the RMC data together with the GGA altitude and fix.
            Assert.Equal(2, positions.Count);
            NativeGpsPosition p = positions[1];
            Assert.True(p.LatitudeValid && p.LongitudeValid && p.SpeedValid && p.TrackValid && p.DateTimeValid);
            // 4807.038 N is 48° 7.038′, so 48 + 7.038 / 60 = 48.1173. 01131.000 W is −(11 + 31 /
            // 60) = −11.516667.
            Assert.Equal(48.1173, p.Latitude, 6);
            Assert.Equal(-11.516667, p.Longitude, 6);
            Assert.Equal(22.4f, p.Speed);
            Assert.Equal(84.4f, p.Track);
            // The fractional time field 123519.50 keeps its half second as 500 ms.
            Assert.Equal(new DateTime(2024, 3, 23, 12, 35, 19, 500), p.DateTime);
            Assert.True(p.AltitudeValid);
            // The GGA carries a geoid separation, so the altitude is stored as given and is not
            // flagged for correction.
            Assert.False(p.AltitudeNeedsCorrection);
            Assert.Equal(545.4f, p.AltitudeMetres);
            Assert.Equal(GpsFixQuality.Gps, p.FixQuality);
            Assert.Equal(8, p.SatelliteCount);
            Assert.Equal(0.9f, p.HorizontalDilutionOfPrecision);
        }

        [Fact]
        public void SentenceWithWrongChecksumIsIgnored()
        {
            // The checksum does not match this text, so the sentence and its southern position are
            // dropped. The valid RMC after it gives the only position.
            string corrupt = "$GPRMC,123519.50,A,5000.000,S,00100.000,E,100.0,200.0,230324,003.1,W*5F\r\n";
            List<NativeGpsPosition> positions = ReadPort(corrupt + Rmc, 1);

            Assert.Single(positions);
            Assert.Equal(48.1173, positions[0].Latitude, 6);
            Assert.Equal(22.4f, positions[0].Speed);
        }

        [Fact]
        public void AltitudeWithoutGeoidSeparationIsHandedOutForCorrection()
        {
            // The handler records the request and lowers the altitude by 46.9 m, the separation
            // the Gga sentence gives for the same place.
            CorrectAltitudeEventArgs asked = null;
            List<NativeGpsPosition> positions = ReadPort(Rmc + GgaWithoutGeoidSeparation, 2,
                gps => gps.CorrectGpsAltitude += (s, e) => { asked = e; e.AltitudeMetres -= 46.9f; });

            // The request carries the fix's latitude and longitude.
            Assert.NotNull(asked);
            Assert.Equal(48.1173, asked.Latitude, 6);
            Assert.Equal(-11.516667, asked.Longitude, 6);
            // The corrected value is what gets stored: 545.4 − 46.9 = 498.5 m, no longer flagged.
            NativeGpsPosition p = positions[1];
            Assert.Equal(545.4f - 46.9f, p.AltitudeMetres);
            Assert.False(p.AltitudeNeedsCorrection);
            // Fix quality 2 in the GGA reads as DGps.
            Assert.Equal(GpsFixQuality.DGps, p.FixQuality);

            // With no one to correct it, the altitude is flagged as still needing correction.
            p = ReadPort(Rmc + GgaWithoutGeoidSeparation, 2)[1];
            // A second run with no handler attached.
            Assert.Equal(545.4f, p.AltitudeMetres);
            Assert.True(p.AltitudeNeedsCorrection);
        }
        [Fact]
        public void SatellitesInViewSkipATruncatedGroup()
        {
            // The second satellite has lost its signal-to-noise field.
            List<NativeGpsPosition> positions = ReadPort("$GPGSV,1,1,02,07,40,083,46,12,17,308*53\r\n", 1);

            // The GSV announces two satellites. The first is complete, with identifier 7,
            // elevation 40, azimuth 83 and SNR 46. The second, missing its SNR field, still takes
            // a slot but keeps identifier 0.
            Assert.Single(positions);
            Assert.True(positions[0].SatellitesInViewValid);
            Assert.Equal(2, positions[0].SatellitesInView.Length);
            NativeGpsSatellite s = positions[0].SatellitesInView[0];
            Assert.Equal(new[] { 7, 40, 83, 46 }, new[] { s.Identifier, s.Elevation, s.Azimuth, s.SignalNoiseRatio });
            Assert.Equal(0, positions[0].SatellitesInView[1].Identifier);
        }

        // Text handed to the program's parser in the pieces the port's reads return, as
        // SerialPortGps hands it on, with the parser joined to the environment's GpsServices as
        // frmMain.OpenGpsDevice joins it.
        internal static SerialPortGps OpenSerial(ProgramStart program, params string[] reads)
        {
            // The port object is never opened on a device. GpsServices.Open attaches it so its
            // parsed positions reach the environment's NavigationData.
            SerialPortGps port = new SerialPortGps();
            program.Environment.InFlightServices.GpsServices.Open(port);
            Feed(port, reads);
            return port;
        }

        static void Feed(SerialPortGps port, params string[] reads)
        {
            // AppendBuffer is private to NmeaSentenceParser and is invoked by reflection. Any
            // exception it throws therefore arrives wrapped in TargetInvocationException.
            foreach (string read in reads)
                typeof(NmeaSentenceParser).GetMethod("AppendBuffer", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(port, new object[] { read });
        }

        [Fact]
        public void SerialSentencesMoveTheNavigationData()
        {
            using (ProgramStart program = new ProgramStart())
            {
                NavigationData data = program.Environment.NavigationData;
                // The RMC is split at character 30, and its tail is joined to the first 9
                // characters of the GGA, so sentences straddle reads as they would from a port.
                SerialPortGps port = OpenSerial(program, Rmc.Substring(0, 30), Rmc.Substring(30) + Gga.Substring(0, 9), Gga.Substring(9));
                // Waiting for the Excellent fix state as well as a position means both sentences
                // have been handled.
                Assert.True(program.Until(() => data.Position != EarthPosition.Unknown && data.GpsFixState == GpsFixState.Excellent, 5));
                Assert.Equal(48.1173, data.Position.LatitudeInDegrees, 6);
                Assert.Equal(-11.516667, data.Position.LongitudeInDegrees, 6);
                Assert.Equal(22.4f, data.Speed);
                Assert.Equal(84.4f, data.Heading);

                // The new fix is 4808.038 N, 01130.000 W: 48 + 8.038 / 60 = 48.133967 and −(11 +
                // 30 / 60) = −11.5.
                Feed(port, "$GPRMC,123521.00,A,4808.038,N,01130.000,W,040.0,030.0,230324,003.1,W*53\r\n");
                Assert.True(program.Until(() => data.Speed == 40f, 5));
                Assert.Equal(30f, data.Heading);
                Assert.Equal(48.133967, data.Position.LatitudeInDegrees, 6);
                Assert.Equal(-11.5, data.Position.LongitudeInDegrees, 6);

                // A sentence that passes its checksum but cannot be read is reported once and
                // dropped: the sentence that follows it in a later read still moves the data.
                Assert.Throws<TargetInvocationException>(() => Feed(port, "$GPRMC,123522.00,A,48x9.038,N,01129.000,W,050.0,030.0,230324,003.1,W*10\r\n"));
                // This valid sentence must still parse in a later read, which shows the unreadable
                // one was not left in the buffer.
                Feed(port, "$GPRMC,123523.00,A,4810.038,N,01128.000,W,060.0,030.0,230324,003.1,W*53\r\n");
                Assert.True(program.Until(() => data.Speed == 60f, 5));
            }
        }

        // Ten one-second ticks without data: the user is told the connection is lost, once, and
        // the device is closed.
        [Fact]
        public void TenSilentSecondsTellTheUserTheConnectionIsLost()
        {
            UserInterfaceServices.Instance = new UserInterfaceServices();
            using (ProgramStart program = new ProgramStart())
            {
                NavigationData data = program.Environment.NavigationData;
                GpsServices gps = program.Environment.InFlightServices.GpsServices;
                // One RMC gives a position before the silence starts.
                SerialPortGps port = OpenSerial(program, Rmc);
                Assert.True(program.Until(() => data.Position != EarthPosition.Unknown, 5));
                int lost = 0;
                // The handler counts only the ConnectionLost events raised after this point.
                port.ConnectionLost += (s, e) => lost++;
                // The first tick after data (here or from the service's own timer) resets the count.
                for (int i = 0; i < 9; i++)
                    port.OneSecondTimer();
                // Nine calls make one resetting tick and eight silent ones, which is not yet
                // enough.
                Assert.Equal(0, lost);
                port.OneSecondTimer();
                port.OneSecondTimer();
                // The eleventh call is the tenth silent tick, which raises the event exactly once.
                Assert.Equal(1, lost);

                List<string> shown = new List<string>();
                // The notice is modal, so this UI-thread timer finds each message box form, keeps
                // its private string fields as the text shown, and closes it.
                using (System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer())
                {
                    closer.Interval = 20;
                    closer.Tick += delegate
                    {
                        foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
                        {
                            shown.AddRange(box.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                                .Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(box)));
                            box.Close();
                        }
                    };
                    closer.Start();
                    // The wait ends when the device is closed and at least one notice has been
                    // read.
                    Assert.True(program.Until(() => !gps.IsDeviceOpen && shown.Count > 0, 5));
                }
                Assert.Contains(LanguageStrings.NoticeGpsConnectionLost, shown);
                // With the device closed, the position is back to unknown and GpsServices holds no
                // provider.
                Assert.Equal(EarthPosition.Unknown, data.Position);
                Assert.Null(gps.GpsProvider);
            }
        }
    }
}
