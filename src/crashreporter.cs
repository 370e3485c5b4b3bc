/*
 * Appends exception reports to a text log. Both LogException(ex) and LogException(e, status) go to
 * the static CrashFile path, and LogUserException goes to errors.log under the documents folder;
 * all three reach the three-argument writer. A shared lock keeps each report whole.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;
using Garvelix.PelroZo.IO;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// A class to log exceptions to a file, easing the remote debugging
	/// experience somewhat.
	/// </summary>
	internal class CrashReporter : IDisposable {
		private const int CHECKINTERVAL = 15;

		/// <summary>
		/// While this is null, the two-argument LogException drops the exception without writing
		/// anything.
		/// </summary>
		public static string CrashFile = null;

		/// <summary>
		/// One lock for every path, so reports written from different threads never interleave.
		/// </summary>
		private static object sync = new object();

		public void Dispose() {
		}

		/// <summary>
		/// Save an exception to the crashfile.
		/// </summary>
		public static void LogException(Exception ex) {
			LogException(ex, null);
		}

		/// <summary>
		/// Write out the key, a colon, the value (or "(null)") and a newline.
		/// </summary>
		private static void WriteExceptionPair(StreamWriter writer, string key, string value) {
			writer.Write(key + ": ");
			writer.Write(value == null ? "(null)" : value);
			writer.Write("\r\n");
		}

		public static void LogException(Exception e, string status)
		{
			if (CrashFile == null) {
				return;
			}

			LogException(CrashFile, e, status);
		}

		public static void LogUserException(Exception e, string status) {
			string path = StorageServices.Instance.DocumentsPath;
			string errorFile = System.IO.Path.Combine(path, "errors.log");
			LogException(errorFile, e, status);
		}

		public static void LogException(string crashFile, Exception e, string status) {
			lock(sync)
			{
				// Opens in append mode, so reports build up in the same file.
				using(StreamWriter writer = new StreamWriter(crashFile, true, System.Text.Encoding.UTF8)) {
					writer.Write("Begin Exception " + e.GetType().Name + " at " + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "\r\n");
					writer.Write("Product: " + ApplicationEnvironment.ProductName + "\r\n");
					writer.Write("Version: " + Assembly.GetExecutingAssembly().GetName().Version.ToString() + "\r\n");
					if (status != null) {
						WriteExceptionPair(writer, "Status", status);
					}
					string output = e.ToString().Trim();
					// Normalises line endings and then collapses blank lines: "a\r\n\r\n\r\nb"
					// becomes "a\n\n\nb", then "a\nb", then "a\r\nb".
					output = output.Replace("\r\n", "\n");
					while(output.IndexOf("\n\n") != -1)
						output = output.Replace("\n\n", "\n");
					output = output.Replace("\n", "\r\n");
					writer.Write(output + "\r\n");
					writer.Write("End Exception\r\n");
					writer.Write("\r\n");
				}
			}
		}
	}
}
