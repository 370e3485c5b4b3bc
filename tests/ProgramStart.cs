using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Garvelix.Aviation;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Tests
{
    // The program as Program.Main leaves it after its checks (which stop it off Windows CE): the
    // data folder (PELROZO_DATA) in a new temporary folder, then what the main window's first idle
    // does: ApplicationEnvironment built, frmMain given it with SetEnvironment, and the splash's
    // Continue pressed. The licences are the test's own, on the device (PelroZoLicenseContainer's
    // TestDevice) while the environment reads them; the notices shown off Windows CE are closed.
    internal sealed class ProgramStart : IDisposable
    {
        public readonly string DataFolder;
        public readonly ApplicationEnvironment Environment;
        public readonly frmMain Form;
        readonly string savedDataFolder, chartsFolder;

        // built sees the environment before the main window is given it (and starts its first load).
        public ProgramStart(string chartsFolder = null, Action<ApplicationEnvironment> built = null)
        {
            this.chartsFolder = chartsFolder;
            savedDataFolder = System.Environment.GetEnvironmentVariable("PELROZO_DATA");
            DataFolder = Path.Combine(Path.GetTempPath(), "pelrozo-" + Guid.NewGuid().ToString("N"));
            System.Environment.SetEnvironmentVariable("PELROZO_DATA", DataFolder);

            Environment = Build();
            if (chartsFolder != null)
                UseChartsFolder(Environment, chartsFolder);
            if (built != null)
                built(Environment);

            Form = new frmMain();
            Form.Show();
            Form.SetEnvironment(Environment);
            Application.DoEvents();

            // The splash adds its buttons when it paints with a licence set.
            Control splash = Form.Controls.OfType<SplashControl>().Single();
            splash.Refresh();
            Control agree = splash.Controls.OfType<SkdColorButton>().Single(b => b.Text == LanguageStrings.ButtonIAgree);
            MouseEventArgs press = new MouseEventArgs(MouseButtons.Left, 1, agree.Width / 2, agree.Height / 2, 0);
            ClosingNotices(() =>
            {
                foreach (string step in new[] { "OnMouseDown", "OnMouseUp" })
                    typeof(Control).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(agree, new object[] { press });
                return 0;
            });
        }

        // ApplicationEnvironment as the first idle builds it, on a device holding the test's
        // planning and navigation licences.
        public static ApplicationEnvironment Build()
        {
            PelroZoLicenseContainer.TestDevice = PelroZoLicenseContainer.InitializeEmptyDevice();
            try
            {
                foreach (PelroZoSku sku in new[] { PelroZoSku.Plan, PelroZoSku.Mobile })
                    PelroZoLicenseContainer.TestDevice.Add(new PelroZoLicense(PelroZoLicenseType.Personal, sku, DateTime.UtcNow.AddYears(1), Guid.NewGuid(), "A. Pilot"));
                return ClosingNotices(() => new ApplicationEnvironment());
            }
            finally
            {
                PelroZoLicenseContainer.TestDevice = null;
            }
        }

        // The charts folder, which only ApplicationEnvironment's Windows CE branch sets (the
        // program folder's Data), given to the data manager; the chart manager then reads the
        // charts there as the environment's construction has it do.
        static void UseChartsFolder(ApplicationEnvironment environment, string folder)
        {
            typeof(DataManager).GetField("chartsTerrainPath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(environment.DataManager, folder);
            typeof(ChartManager).GetMethod("ReadChartMetadata", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(environment.ChartManager, null);
            environment.DataManager.LoadAllChartsOnStartup = !environment.ChartManager.AutoChartLoadingAvailable;
        }

        // The program folder's Data, where the program on Windows CE reads its charts: made empty
        // for the test's charts, and deleted when the program started with it ends.
        public static string NewChartsFolder()
        {
            string folder = Path.Combine(Path.GetDirectoryName(typeof(ApplicationEnvironment).Assembly.Location), "Data");
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            return Directory.CreateDirectory(folder).FullName;
        }

        // Off Windows CE the program shows notices (message boxes) while it starts; each is closed
        // as soon as it shows.
        public static T ClosingNotices<T>(Func<T> run)
        {
            using (Timer timer = new Timer())
            {
                timer.Interval = 20;
                timer.Tick += delegate
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
                        form.Close();
                };
                timer.Start();
                return run();
            }
        }

        // Pumps the main window's messages until the condition holds or the time runs out.
        public bool Until(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition() && DateTime.UtcNow < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            return condition();
        }

        // The settings file the environment writes beside the program when it is disposed.
        public static string SettingsFile
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(ApplicationEnvironment).Assembly.Location), "settings.ini"); }
        }

        // As the program ends: the main window closes, the environment is disposed, then the window.
        // The map renders on its own thread and hands each result to the window: before the
        // window goes, the GPS is closed and the map left to finish its renders.
        void Land()
        {
            Environment.InFlightServices.GpsServices.CloseDevice();
            MapRenderer renderer = (MapRenderer)typeof(MapControl).GetField("renderer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form.Map);
            int renders = 0, seen;
            EventHandler counted = (s, e) => System.Threading.Interlocked.Increment(ref renders);
            renderer.RenderCompleted += counted;
            for (int i = 0; i < 10; i++)
            {
                seen = renders;
                Until(() => false, 1);
                if (seen == renders && !renderer.Busy)
                    break;
            }
            renderer.RenderCompleted -= counted;
        }

        public void Dispose()
        {
            Land();
            Form.Close();
            Environment.Dispose();
            Form.Dispose();
            File.Delete(SettingsFile);
            System.Environment.SetEnvironmentVariable("PELROZO_DATA", savedDataFolder);
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
            if (chartsFolder != null)
                Directory.Delete(chartsFolder, true);
        }
    }
}
