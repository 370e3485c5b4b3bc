using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.UI;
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
            // Culture is static; the old value goes back even if an assertion fails.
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
            // The resource name is the namespace "Resources." followed by the file name. A wrong
            // name gives no stream, and the image cannot be built.
            using (Bitmap image = new Bitmap(typeof(PelroZoLicenseContainer).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources." + name)))
                Assert.True(image.Width > 0 && image.Height > 0);
        }

        [Fact]
        public void AssemblyCarriesItsBuildDate()
        {
            // As SplashControl.SetLicense reads it.
            var attrs = (AssemblyDateAttribute[])typeof(PelroZoLicenseContainer).Assembly.GetCustomAttributes(typeof(AssemblyDateAttribute), false);
            Assert.Single(attrs);
            // This passes only for an assembly built within the last two days, by UTC date.
            Assert.InRange(attrs[0].Date, DateTime.UtcNow.Date.AddDays(-2), DateTime.UtcNow.Date);
        }

        // Start refused: without a licence (no file, or a file that can't be verified) the
        // licensing service reports no planning licence, which is what makes Program.Main stop.
        [Fact]
        public void WithoutALicenceTheLicensingServiceRefusesTheStart()
        {
            InDataFolder(folder =>
            {
                // This service is built before any licence file exists. The second, in the loop,
                // is built after the file below is written.
                LicensingService noFile = new LicensingService();
                File.WriteAllText(StorageServices.Instance.LicenseFile, "Owner=Test;Sku=Plan;Expires=2099-01-01");
                foreach (LicensingService licences in new[] { noFile, new LicensingService() })
                {
                    Assert.Null(licences.Licenses.PlanningLicense);
                    Assert.False(licences.CanStartSoftware);
                }
            });
        }

        static void InDataFolder(Action<string> run)
        {
            string saved = Environment.GetEnvironmentVariable("PELROZO_DATA");
            string folder = Path.Combine(Path.GetTempPath(), "pelrozo-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("PELROZO_DATA", folder);
            try
            {
                run(folder);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PELROZO_DATA", saved);
                // The run may never create the folder.
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }

        static object CallProgram(string method, params object[] args)
        {
            // Program's non-public static methods are reached by reflection. Their exceptions
            // arrive wrapped in TargetInvocationException.
            return typeof(ApplicationEnvironment).Assembly.GetType("Garvelix.PelroZo.Program")
                .GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        // Chart updates: chartdata.skdc beside the program is unpacked into Data when it starts
        // with the header value, and blanked either way.
        [Theory]
        [InlineData(990721497, true)]
        [InlineData(990721498, false)]
        public void ChartUpdatesWithTheHeaderAreUnpackedIntoDataAndTheFileBlanked(int header, bool unpacked)
        {
            InDataFolder(folder =>
            {
                // The temporary folder stands as the program folder, with its Data beside the
                // update file.
                string data = Directory.CreateDirectory(Path.Combine(folder, "Data")).FullName;
                string chart = Path.Combine(folder, "south.chart");
                File.WriteAllText(chart, "chart bytes");
                string updates = Path.Combine(folder, "chartdata.skdc");
                using (BinaryWriter writer = new BinaryWriter(File.Create(updates), Encoding.UTF8))
                {
                    // The header int comes first, then the files as SyncUtilities writes them. The
                    // two cases differ by one, so only the exact value unpacks.
                    writer.Write(header);
                    SyncUtilities.WriteFiles(writer, new[] { chart });
                }

                CallProgram("ProcessChartUpdates", folder, data);

                // Blanked means truncated to zero length, whether or not it was unpacked.
                Assert.Equal(0, new FileInfo(updates).Length);
                Assert.Equal(unpacked, File.Exists(Path.Combine(data, "south.chart")));
                if (unpacked)
                    Assert.Equal("chart bytes", File.ReadAllText(Path.Combine(data, "south.chart")));
            });
        }

        // device.xml: the Dpi, the long-press delay and the key mappings are applied; a hardware
        // key mapped to ZoomIn then zooms the map in.
        [Fact]
        public void DeviceSettingsAreAppliedAndAMappedKeyZoomsTheMap()
        {
            // These are static; they are saved to be put back below.
            int dpi = ScaledRendering.DotsPerInch, delay = GestureAwareControl.LongPressDelay;
            string folder = Path.Combine(Path.GetTempPath(), "pelrozo-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllText(Path.Combine(folder, "device.xml"), string.Format(
                    "<DeviceSettings Dpi=\"{0}\" LongPressDelay=\"{1}\"><KeyMappings><Key Code=\"{2}\" Function=\"{3}\" /></KeyMappings></DeviceSettings>",
                    dpi * 2, delay + 150, (int)Keys.F8, (int)PelroZoKeyFunction.ZoomIn));
                CallProgram("LoadHardwareSettings", folder);
                Assert.Equal(dpi * 2, ScaledRendering.DotsPerInch);
                Assert.Equal(delay + 150, GestureAwareControl.LongPressDelay);
            }
            finally
            {
                ScaledRendering.SetDpi(dpi);
                GestureAwareControl.LongPressDelay = delay;
                Directory.Delete(folder, true);
            }
            try
            {
                // The Dpi and delay have been restored, but the F8 mapping from device.xml is
                // still in place here.
                using (ProgramStart program = new ProgramStart())
                {
                    // Keys count once a GPS provider is open; the simulator flies as on the emulator,
                    // and the map, following it, zooms once it has a position.
                    GpsSimulator simulator = new GpsSimulator(program.Environment.InFlightServices.OtherAircraftService,
                        program.Environment.DataManager.TerrainElevation, null, EarthPosition.Parse("N505922.75 W0020750.80"), 1700, 100, 10);
                    simulator.Aircraft.Start();
                    program.Environment.InFlightServices.GpsServices.Open(simulator);
                    // Waits up to 5 seconds for the simulator's first position.
                    Assert.True(program.Until(() => program.Environment.NavigationData.Position != EarthPosition.Unknown, 5));
                    double scale = program.Form.Map.EffectiveProjection.Scale;
                    // OnKeyDown is protected, so it is called by reflection.
                    typeof(frmMain).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(program.Form, new object[] { new KeyEventArgs(Keys.F8) });
                    // The map animates to the next fixed scale in.
                    Assert.True(program.Until(() => program.Form.Map.Projection.Scale < scale, 3));
                }
            }
            finally
            {
                // The mapping is cleared even on failure, so no other test sees F8 zoom.
                HardwareKeyFunctions.SetKeyFunction(Keys.F8, PelroZoKeyFunction.None);
            }
        }

        // Settings: what SaveSettings writes beside the program is read back when the next
        // environment is built.
        [Fact]
        public void SavedSettingsComeBackInTheNextStart()
        {
            using (ProgramStart program = new ProgramStart())
            {
                program.Environment.Options.LastDisplayOptions.GpsPort = "COM7";
                program.Environment.Options.NavigationOptions.AirspaceWarningMinutes = 7;
                program.Environment.SaveSettings();
                Assert.True(File.Exists(ProgramStart.SettingsFile));
                // A second environment is built from the file just saved, with no window.
                ApplicationEnvironment next = ProgramStart.Build();
                Assert.Equal("COM7", next.Options.LastDisplayOptions.GpsPort);
                Assert.Equal(7, next.Options.NavigationOptions.AirspaceWarningMinutes);

                // A blank line under a section header, as a hand edit leaves, is passed over.
                File.WriteAllLines(ProgramStart.SettingsFile, File.ReadAllLines(ProgramStart.SettingsFile)
                    .SelectMany(line => line == "[LastDisplayOptions]" || line == "[NavigationOptions]" ? new[] { line, "" } : new[] { line }));
                next = ProgramStart.Build();
                Assert.Equal("COM7", next.Options.LastDisplayOptions.GpsPort);
                Assert.Equal(7, next.Options.NavigationOptions.AirspaceWarningMinutes);
            }
        }

        // Sync data: a syncdata.skds with a new write time is picked up by the main window's
        // 5-second check, and its sections (a route file, user waypoints) load.
        [Fact]
        public void NewSyncDataIsPickedUpByTheFiveSecondCheckAndLoads()
        {
            using (ProgramStart program = new ProgramStart())
            {
                string route = Path.Combine(program.DataFolder, "EGHH-EGHI.flightplan");
                File.WriteAllText(route, "<Route />");
                byte[] routes, waypoints;
                using (MemoryStream ms = new MemoryStream())
                {
                    SyncUtilities.WriteFiles(new BinaryWriter(ms, Encoding.UTF8), new[] { route });
                    routes = ms.ToArray();
                }
                using (MemoryStream ms = new MemoryStream())
                {
                    UserWaypointManager.ExportToGpx(new[] { new UserWaypoint("FARM", "Farm strip", EarthPosition.Parse("N505922.75 W0020750.80")) }, ms, "Test");
                    waypoints = ms.ToArray();
                }
                // The route is deleted, so it can exist afterwards only if the sync put it under
                // RoutesPath.
                File.Delete(route);
                using (BinaryWriter writer = new BinaryWriter(File.Create(Path.Combine(program.DataFolder, "syncdata.skds")), Encoding.UTF8))
                {
                    // After the header come sections, each an int id, its length in bytes, then
                    // the bytes. Id 1 holds the packed route and id 4 the GPX.
                    writer.Write(0x7E19247A);
                    writer.Write(1); writer.Write(routes.Length); writer.Write(routes);
                    writer.Write(4); writer.Write(waypoints.Length); writer.Write(waypoints);
                }

                UserWaypointManager users = program.Environment.DataManager.WaypointManager.UserWaypointManager;
                // Eight seconds leaves room for one 5-second check.
                Assert.True(program.Until(() => users.Any(w => w.Identifier == "FARM"), 8));
                Assert.True(File.Exists(Path.Combine(StorageServices.Instance.RoutesPath, "EGHH-EGHI.flightplan")));
            }
        }

        [Fact]
        public void OnlyUnexpiredProductLicencesAreValid()
        {
            Guid plates = Guid.NewGuid(), oldPlates = Guid.NewGuid();
            PelroZoLicenseContainer licenses = PelroZoLicenseContainer.InitializeEmptyDevice();
            long emptyChecksum = licenses.CalculateChecksum();
            licenses.Add(new PelroZoLicense(PelroZoLicenseType.Personal, PelroZoSku.Plan, DateTime.UtcNow.AddYears(1), Guid.NewGuid(), "A. Pilot"));
            // A licence with no SKU is found by its id. This one expires tomorrow, the next
            // expired yesterday.
            licenses.Add(new PelroZoLicense(PelroZoLicenseType.Personal, PelroZoSku.None, DateTime.UtcNow.AddDays(1), plates, "A. Pilot"));
            licenses.Add(new PelroZoLicense(PelroZoLicenseType.Personal, PelroZoSku.None, DateTime.UtcNow.AddDays(-1), oldPlates, "B. Pilot"));

            Assert.Equal("A. Pilot", licenses.PlanningLicense.Owner);
            // Only a Plan licence is added, so there is no navigation licence.
            Assert.Null(licenses.NavigationLicense);
            Assert.Same(licenses.FindLicense(plates), licenses.FindValidLicense(plates));
            Assert.Equal("B. Pilot", licenses.FindLicense(oldPlates).Owner);
            // FindLicense still finds the expired licence, but FindValidLicense does not.
            Assert.Null(licenses.FindValidLicense(oldPlates));
            // The checksum changes once licences are added.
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
                // The identifier is 32 uppercase hex digits.
                Assert.Matches("^[0-9A-F]{32}$", written);
                Assert.Equal(written, StorageServices.Instance.UniqueDeviceIdentifier);
                // The logs also go under the data folder the variable names.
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
