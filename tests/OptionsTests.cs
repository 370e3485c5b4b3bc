using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using Garvelix.Mapping;
using Garvelix.PelroZo.Analysis;
using Garvelix.PelroZo.Navigation.Instruments;
using Xunit;

namespace Garvelix.PelroZo.Tests
{
    public class OptionsTests
    {
        // A flight log kept as comma-separated text is read back with its start time and fixes.
        [Fact]
        public void TextFlightLogIsReadBackWithItsStartAndFixes()
        {
            string file = Path.Combine(Path.GetTempPath(), "EGHH - EGHI 202601101200.flightlog");
            File.WriteAllText(file,
                "#START=20260110120000\r\n" +
                "0,N504649.00 W0015032.00,90,0,38\r\n" +
                "60000,N504700.00 W0014900.00,NaN,95,1200\r\n");
            try
            {
                FlightLog log = FlightLog.Deserialize(file);

                Assert.Equal(new DateTime(2026, 1, 10, 12, 0, 0, DateTimeKind.Utc), log.LogStartTime);
                Assert.Equal(2, log.Snapshots.Count);
                Assert.Equal(EarthPosition.Parse("N504700.00 W0014900.00"), log.Snapshots[1].Position);
                Assert.True(float.IsNaN(log.Snapshots[1].Heading));
                Assert.Equal(1200f, log.Snapshots[1].Altitude);
                Assert.Equal(TimeSpan.FromMinutes(1), log.TotalLoggedTime);
            }
            finally
            {
                File.Delete(file);
            }

            // With no date in its name and no #START line, the log starts at the file's own time,
            // read from its folder rather than the working one.
            string undated = Path.Combine(Path.GetTempPath(), "EGHH - EGHI.flightlog");
            File.WriteAllText(undated,
                "0,N504649.00 W0015032.00,90,0,38\r\n" +
                "60000,N504700.00 W0014900.00,NaN,95,1200\r\n");
            try
            {
                Assert.True(FlightLog.Deserialize(undated).LogStartTime > DateTime.Now.AddDays(-1));
            }
            finally
            {
                File.Delete(undated);
            }
        }
    }
}
