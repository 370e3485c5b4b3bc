using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Properties;
using Xunit;

namespace Garvelix.PelroZo.Tests
{
    public class StartTests
    {
        [Fact]
        public void UiStringsComeFromTheNeutralResourcesForAnyLanguage()
        {
            CultureInfo saved = LanguageStrings.Culture;
            try
            {
                // Program.SetResourcesCulture picks the device language; no translation ships,
                // so the neutral texts serve it.
                LanguageStrings.Culture = new CultureInfo("fr-FR");
                Assert.Equal("I Agree", LanguageStrings.ButtonIAgree);
                Assert.Equal("Loading settings...", LanguageStrings.StatusLoadingSettings);
                Assert.Equal("The waypoint XYZ was not found.", string.Format(LanguageStrings.NoticeWaypointNotFound, "XYZ"));
            }
            finally
            {
                LanguageStrings.Culture = saved;
            }
            Assert.StartsWith("Unable to contact the PelroZo servers.", Resources.NoticeCommunicationsError);
        }

        [Theory]
        [InlineData("data24.bmp")]
        [InlineData("start.bmp")]
        [InlineData("pelrozo.bmp")]
        [InlineData("tick.bmp")]
        [InlineData("instrument.bmp")]
        [InlineData("flightplan.png")]
        public void EmbeddedImagesLoadByTheNamesTheProgramAsksFor(string name)
        {
            using (Bitmap image = new Bitmap(typeof(PelroZoLicenseContainer).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources." + name)))
                Assert.True(image.Width > 0 && image.Height > 0);
        }

        [Fact]
        public void AssemblyCarriesItsBuildDate()
        {
            // As SplashControl.SetLicense reads it.
            var attrs = (AssemblyDateAttribute[])typeof(PelroZoLicenseContainer).Assembly.GetCustomAttributes(typeof(AssemblyDateAttribute), false);
            Assert.Single(attrs);
            Assert.InRange(attrs[0].Date, DateTime.UtcNow.Date.AddDays(-2), DateTime.UtcNow.Date);
        }

        [Fact]
        public void NoLicenceFileOrEmptyDeviceGivesAPlanningLicence()
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, "Owner=Test;Sku=Plan;Expires=2099-01-01");
                foreach (PelroZoLicenseContainer licenses in new[] { PelroZoLicenseContainer.FromFile(file), PelroZoLicenseContainer.InitializeEmptyDevice() })
                {
                    Assert.Null(licenses.PlanningLicense);
                    Assert.Null(licenses.NavigationLicense);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void OnlyUnexpiredProductLicencesAreValid()
        {
            Guid plates = Guid.NewGuid(), oldPlates = Guid.NewGuid();
            PelroZoLicenseContainer licenses = PelroZoLicenseContainer.InitializeEmptyDevice();
            long emptyChecksum = licenses.CalculateChecksum();
            licenses.Add(new PelroZoLicense(PelroZoLicenseType.Personal, PelroZoSku.Plan, DateTime.UtcNow.AddYears(1), Guid.NewGuid(), "A. Pilot"));
            licenses.Add(new PelroZoLicense(PelroZoLicenseType.Personal, PelroZoSku.None, DateTime.UtcNow.AddDays(1), plates, "A. Pilot"));
            licenses.Add(new PelroZoLicense(PelroZoLicenseType.Personal, PelroZoSku.None, DateTime.UtcNow.AddDays(-1), oldPlates, "B. Pilot"));

            Assert.Equal("A. Pilot", licenses.PlanningLicense.Owner);
            Assert.Null(licenses.NavigationLicense);
            Assert.Same(licenses.FindLicense(plates), licenses.FindValidLicense(plates));
            Assert.Equal("B. Pilot", licenses.FindLicense(oldPlates).Owner);
            Assert.Null(licenses.FindValidLicense(oldPlates));
            Assert.NotEqual(emptyChecksum, licenses.CalculateChecksum());
        }

        [Fact]
        public void DeviceIdWritesTheStableIdentifierIntoTheDataFolder()
        {
            string saved = Environment.GetEnvironmentVariable("PELROZO_DATA");
            string folder = Path.Combine(Path.GetTempPath(), "pelrozo-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("PELROZO_DATA", folder);
            try
            {
                // Program.Main's /deviceid path.
                PelroZoHardware.WriteDeviceIdentifier();
                string written = File.ReadAllText(Path.Combine(folder, "deviceid.txt")).Trim();
                Assert.Matches("^[0-9A-F]{32}$", written);
                Assert.Equal(written, StorageServices.Instance.UniqueDeviceIdentifier);
                Assert.StartsWith(folder, StorageServices.Instance.LogsPath);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PELROZO_DATA", saved);
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }
    }
}
