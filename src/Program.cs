/*
 * Starts the application on Windows CE. It sets up crash logging and the resource culture, refuses
 * to run on any other platform, and treats a lone "/deviceid" argument as a request to write the
 * device identifier and exit. Otherwise it registers and selects the custom keyboard, applies
 * device.xml, configures fonts, requires a planning license and unpacks pending chart updates into
 * the Data folder before showing the main form. The application environment is built on the form's
 * first Idle event, and Run disposes it after the form closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Microsoft.WindowsCE.Forms;
using ScreenOrientation = Microsoft.WindowsCE.Forms.ScreenOrientation;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo {
	static class Program {
		[MTAThread]
		static void Main(string[] args) {
			// The crash file is set before anything else so that every later startup step can log
			// into the documents folder.
			CrashReporter.CrashFile = Path.Combine(
				StorageServices.Instance.DocumentsPath,
				"debug.log");
			SetResourcesCulture();
			if (Environment.OSVersion.Platform != PlatformID.WinCE) {
				MessageBox.Show("This software will run only on Windows CE.",
					ApplicationEnvironment.ProductName);
				return;
			}
			if ((args != null) && (args.Length == 1) && args[0] == "/deviceid") {
				PelroZoHardware.WriteDeviceIdentifier();
				return;
			}

			string exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase.Replace("file://", ""));
			FindKeyboard(exePath);
			LoadHardwareSettings(exePath);
			FontSizing.ConfigureFonts(Path.Combine(exePath, "Data"));

			LicensingService licences = new LicensingService();
			if (licences.Licenses.PlanningLicense == null) {
				MessageBox.Show("No PelroZo license file was found. Please try syncing from PelroZo Plan to install your license file then try again.");
				return;
			}
			// Chart updates are unpacked only after the license check passes, and before the main
			// form is created.
			ProcessChartUpdates(exePath, Path.Combine(exePath, "Data"));

			// The handler is attached only here, so unhandled exceptions thrown by the earlier
			// startup steps do not reach OnUnhandledException.
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);
			UserInterfaceServices.Instance = new UserInterfaceServices();
			using (frmMain mainForm = new frmMain()) {
				Run(mainForm);
			}
		}

		private static void SetResourcesCulture() {
			if (PelroZoHardware.HardwareType == PelroZoHardwareType.MobileMD) {
				// European PelroZo devices can optionally have multiple languages installed,
				// but we need to use resource strings matching the currently-active language.
				try {
					using (RegistryKey langKey = Registry.CurrentUser.OpenSubKey(@"Software\Shell\Lang")) {
						// Emulated devices skip the registry and use 2, which maps to fr-FR. A
						// value not in the switch leaves Culture unchanged, and so does a failed
						// registry read, because the empty catch swallows it.
						int lang = ApplicationEnvironment.IsEmulated ? 2 : (int) langKey.GetValue("Language");
						switch (lang) {
							case 1: LanguageStrings.Culture = new CultureInfo("it-IT"); break;
							case 2: LanguageStrings.Culture = new CultureInfo("fr-FR"); break;
							case 4: LanguageStrings.Culture = new CultureInfo("de-DE"); break;
							case 8: LanguageStrings.Culture = new CultureInfo("sv-SE"); break;
						}
					}
				} catch {
				}
			}
		}

		/// <summary>
		/// A missing or zero-length chartdata.skdc means there are no pending updates. Only when
		/// the first four bytes match the expected marker are the remaining Length - 4 bytes passed
		/// to SyncUtilities.ReadFiles for extraction into chartPath. If reading throws, the error
		/// is logged and the file is left as it was.
		/// </summary>
		private static void ProcessChartUpdates(string exePath, string chartPath) {
			string updatesFile = Path.Combine(exePath, "chartdata.skdc");
			if (!File.Exists(updatesFile) || new FileInfo(updatesFile).Length == 0) {
				return;
			}
			try {
				using (Stream stream = new FileStream(updatesFile, FileMode.Open, FileAccess.Read)) {
					using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8)) {
						if (reader.ReadInt32() == 990721497) {
							SyncUtilities.ReadFiles(reader, (int) stream.Length - 4, chartPath, false);
						}
					}
				}
				// FileMode.Create truncates the file to zero bytes, so the next start returns
				// early. This runs even when the marker did not match.
				using (new FileStream(updatesFile, FileMode.Create, FileAccess.Write)) {
					// Blank the file
				}
			}
			catch (Exception ex) {
				CrashReporter.LogException(ex, "Unpacking Chart Updates");
			}
		}

		/// <summary>
		/// Copies skysip.dll into \windows\, overwriting any existing copy and ignoring copy
		/// failures. Whatever copy exists there is then registered, so a copy left from an earlier
		/// start is still registered. An input method whose name contains "pelrozo" (ignoring case)
		/// is selected only when exactly one matches; zero or several matches leave the current
		/// one.
		/// </summary>
		private static void FindKeyboard(string exePath) {
			string sipDll = Path.Combine(exePath, "skysip.dll");
			string tempSipDll = Path.Combine("\\windows\\", Path.GetFileName(sipDll));
			if (File.Exists(sipDll)) {
				try {
					File.Copy(sipDll, tempSipDll, true);
				}
				catch {
				}
			}
			if (File.Exists(tempSipDll)) {
				Win32.RegisterComDll(tempSipDll);
			}
			try {
				using (InputPanel panel = new InputPanel()) {
					List<InputMethod> customInputMethods = new List<InputMethod>();
					foreach (InputMethod im in panel.InputMethods) {
						if (im.Name.IndexOf("pelrozo", StringComparison.InvariantCultureIgnoreCase) != -1) {
							customInputMethods.Add(im);
						}
					}
					if (customInputMethods.Count == 1) {
						panel.CurrentInputMethod = customInputMethods[0];
					}
				}
			}
			catch {
			}
		}

		private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e) {
			Exception x = e.ExceptionObject as Exception;
			if (x != null) {
				CrashReporter.LogException(x);
			}
		}

		/// <summary>
		/// Saves the screen orientation and system ClearType setting, forces ClearType on, and
		/// restores both once Application.Run returns on form close. The environment stays null if
		/// the form closed before its first Idle event.
		/// </summary>
		private static void Run(frmMain mainForm) {
			ScreenOrientation originalOrientation = SystemSettings.ScreenOrientation;
			bool originalClearType = Win32.SystemWideClearType;

			Win32.SystemWideClearType = true;

			mainForm.Idle += new EventHandler(OnMainFormIdle);
			Application.Run(mainForm);

			if (SystemSettings.ScreenOrientation != originalOrientation) {
				SystemSettings.ScreenOrientation = originalOrientation;
			}
			Win32.SystemWideClearType = originalClearType;
			if (environment != null) {
				environment.Dispose();
			}
		}

		/// <summary>
		/// device.xml is optional, but when it is present its DeviceSettings node must carry Dpi.
		/// AllowSimulation, HideZoomButtons, LongPressDelay and KeyMappings are optional. Parse
		/// errors in this block are not caught. Each KeyMappings child maps an integer Code, cast
		/// to Keys, to an integer Function.
		/// </summary>
		private static void LoadHardwareSettings(string exePath) {
			string configFile = Path.Combine(exePath, "device.xml");
			if (File.Exists(configFile)) {
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(configFile);
				XmlNode deviceSettings = doc.SelectSingleNode("DeviceSettings");
				if (deviceSettings != null) {
					int dpi = int.Parse(deviceSettings.Attributes["Dpi"].Value, CultureInfo.InvariantCulture);
					ScaledRendering.SetDpi(dpi);
					if (deviceSettings.Attributes["AllowSimulation"] != null) {
						AllowSimulation = bool.Parse(deviceSettings.Attributes["AllowSimulation"].Value);
					}
					if (deviceSettings.Attributes["HideZoomButtons"] != null) {
						HideZoomButtons = bool.Parse(deviceSettings.Attributes["HideZoomButtons"].Value);
					}
					if (deviceSettings.Attributes["LongPressDelay"] != null) {
						GestureAwareControl.LongPressDelay = int.Parse(deviceSettings.Attributes["LongPressDelay"].Value, CultureInfo.InvariantCulture);
					}
					if (deviceSettings["KeyMappings"] != null) {
						foreach (XmlNode keyNode in deviceSettings["KeyMappings"].ChildNodes) {
							Keys keys = (Keys) int.Parse(keyNode.Attributes["Code"].Value, CultureInfo.InvariantCulture);
							PelroZoKeyFunction function = (PelroZoKeyFunction) int.Parse(keyNode.Attributes["Function"].Value, CultureInfo.InvariantCulture);
							HardwareKeyFunctions.SetKeyFunction(keys, function);
						}
					}
				}
			}

			// Prevent the Input Panel being shown past the right-hand edge of the screen.
			try {
				Rectangle sipBounds = Win32.GetSipBounds();
				// Example: on a 240-wide screen, a SIP 200 wide whose Right is 240 is moved to X
				// 0, so it spans 0 to 200.
				if (sipBounds.Width < Screen.PrimaryScreen.Bounds.Width) {
					if (sipBounds.Right == Screen.PrimaryScreen.Bounds.Right) {
						sipBounds.X = 0;
						Win32.SetSipBounds(sipBounds);
					}
				}
			} catch {
			}
		}

		private static void OnMainFormIdle(object sender, EventArgs e) {
			// Creation is deferred until the main form is idle, so the window can appear before
			// the environment is built. The handler is detached first, so it is built only once.
			((frmMain) sender).Idle -= new EventHandler(OnMainFormIdle);
			environment = new ApplicationEnvironment();
			((frmMain) sender).SetEnvironment(environment);
		}

		/// <summary>
		/// Assigned once by OnMainFormIdle and disposed by Run.
		/// </summary>
		static ApplicationEnvironment environment;

		/// <summary>
		/// Taken from device.xml's AllowSimulation attribute; stays false when the attribute is
		/// absent.
		/// </summary>
		public static bool AllowSimulation;

		public static bool HideZoomButtons;

	}
}
