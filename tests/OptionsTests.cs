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
        // Settings: every value the settings file writes for a section comes back as the same
        // value, as IniOptionsSerializer writes and reads them one by one.
        [Fact]
        public void EverySettingOfEverySectionComesBackFromItsText()
        {
            PelroZoOptions options = new PelroZoOptions();
            options.LastDisplayOptions.LastMapCentrePosition = new EarthPosition(-2.1297, 50.9896);
            options.LastDisplayOptions.ExtraFontSize = 1.5f;
            options.NavigationOptions.WarnAboutTmz = true;
            options.InstrumentOptions.TrackDisplayType = TrackDisplayType.DegreesMagnetic;

            int checkedValues = 0;
            foreach (PropertyInfo section in options.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                object sectionOptions = section.GetValue(options, null);
                foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(sectionOptions))
                {
                    if (property.IsReadOnly)
                        continue;
                    object value = property.GetValue(sectionOptions);
                    string text = PelroZoOptions.ConvertToString(value);
                    Assert.True(text != null, section.Name + "." + property.Name + " is not written");
                    Assert.Equal(value, PelroZoOptions.ConvertFromString(property.PropertyType, text));
                    checkedValues++;
                }
            }
            Assert.True(checkedValues > 40);
        }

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
        }
    }
}
