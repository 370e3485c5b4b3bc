using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Garvelix.PelroZo.Navigation;
using Xunit;

namespace Garvelix.PelroZo.Tests
{
    public class GpsTests
    {
        const string Rmc = "$GPRMC,123519.50,A,4807.038,N,01131.000,W,022.4,084.4,230324,003.1,W*58\r\n";
        const string Gga = "$GPGGA,123520,4807.038,N,01131.000,W,1,08,0.9,545.4,M,46.9,M,,*5F\r\n";
        const string GgaWithoutGeoidSeparation = "$GPGGA,123520,4807.038,N,01131.000,W,2,08,0.9,545.4,M,,M,,*49\r\n";

        // Opens the program's OpenPortGps on a file holding the NMEA text and collects the
        // positions it raises until the expected number has arrived.
        static List<NativeGpsPosition> ReadPort(string nmea, int expected, Action<OpenPortGps> setUp = null)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, nmea);
            List<NativeGpsPosition> positions = new List<NativeGpsPosition>();
            OpenPortGps gps = new OpenPortGps();
            gps.PositionChanged += (s, e) => { lock (positions) positions.Add(e.Position); };
            if (setUp != null) setUp(gps);
            try
            {
                gps.Open(path, 4800);
                Assert.True(gps.IsOpen);
                for (int i = 0; i < 100 && positions.Count < expected; i++)
                    Thread.Sleep(50);
                Thread.Sleep(100);
            }
            finally
            {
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

            Assert.Equal(2, positions.Count);
            NativeGpsPosition p = positions[1];
            Assert.True(p.LatitudeValid && p.LongitudeValid && p.SpeedValid && p.TrackValid && p.DateTimeValid);
            Assert.Equal(48.1173, p.Latitude, 6);
            Assert.Equal(-11.516667, p.Longitude, 6);
            Assert.Equal(22.4f, p.Speed);
            Assert.Equal(84.4f, p.Track);
            Assert.Equal(new DateTime(2024, 3, 23, 12, 35, 19, 500), p.DateTime);
            Assert.True(p.AltitudeValid);
            Assert.False(p.AltitudeNeedsCorrection);
            Assert.Equal(545.4f, p.AltitudeMetres);
            Assert.Equal(GpsFixQuality.Gps, p.FixQuality);
            Assert.Equal(8, p.SatelliteCount);
            Assert.Equal(0.9f, p.HorizontalDilutionOfPrecision);
        }

        [Fact]
        public void SentenceWithWrongChecksumIsIgnored()
        {
            string corrupt = "$GPRMC,123519.50,A,5000.000,S,00100.000,E,100.0,200.0,230324,003.1,W*5F\r\n";
            List<NativeGpsPosition> positions = ReadPort(corrupt + Rmc, 1);

            Assert.Single(positions);
            Assert.Equal(48.1173, positions[0].Latitude, 6);
            Assert.Equal(22.4f, positions[0].Speed);
        }

        [Fact]
        public void AltitudeWithoutGeoidSeparationIsHandedOutForCorrection()
        {
            CorrectAltitudeEventArgs asked = null;
            List<NativeGpsPosition> positions = ReadPort(Rmc + GgaWithoutGeoidSeparation, 2,
                gps => gps.CorrectGpsAltitude += (s, e) => { asked = e; e.AltitudeMetres -= 46.9f; });

            Assert.NotNull(asked);
            Assert.Equal(48.1173, asked.Latitude, 6);
            Assert.Equal(-11.516667, asked.Longitude, 6);
            NativeGpsPosition p = positions[1];
            Assert.Equal(545.4f - 46.9f, p.AltitudeMetres);
            Assert.False(p.AltitudeNeedsCorrection);
            Assert.Equal(GpsFixQuality.DGps, p.FixQuality);

            // With no one to correct it, the altitude is flagged as still needing correction.
            p = ReadPort(Rmc + GgaWithoutGeoidSeparation, 2)[1];
            Assert.Equal(545.4f, p.AltitudeMetres);
            Assert.True(p.AltitudeNeedsCorrection);
        }
        [Fact]
        public void SatellitesInViewSkipATruncatedGroup()
        {
            // The second satellite has lost its signal-to-noise field.
            List<NativeGpsPosition> positions = ReadPort("$GPGSV,1,1,02,07,40,083,46,12,17,308*53\r\n", 1);

            Assert.Single(positions);
            Assert.True(positions[0].SatellitesInViewValid);
            Assert.Equal(2, positions[0].SatellitesInView.Length);
            NativeGpsSatellite s = positions[0].SatellitesInView[0];
            Assert.Equal(new[] { 7, 40, 83, 46 }, new[] { s.Identifier, s.Elevation, s.Azimuth, s.SignalNoiseRatio });
            Assert.Equal(0, positions[0].SatellitesInView[1].Identifier);
        }

        [Fact]
        public void TenSilentSecondsReportTheConnectionLostOnce()
        {
            int lost = 0;
            OpenPortGps port = null;
            ReadPort(Rmc, 1, gps =>
            {
                port = gps;
                gps.ConnectionLost += (s, e) => lost++;
            });
            // Closed now, so nothing more arrives: the second after the data resets the count.
            port.OneSecondTimer();
            for (int i = 0; i < 9; i++)
                port.OneSecondTimer();
            Assert.Equal(0, lost);
            port.OneSecondTimer();
            Assert.Equal(1, lost);
            port.OneSecondTimer();
            Assert.Equal(1, lost);
        }
    }
}
