using System.IO;
using System.Text;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// File helpers shared by the logs, charts and user files.
	/// </summary>
	internal static class FileSystem
	{
		// The characters Windows (and so Windows CE) refuses in a file name; checked by this fixed
		// list, not the host's, so that a name made here is valid on the device.
		private static readonly char[] invalidFilenameChars = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };

		/// <summary>
		/// The name with every character a file name may not hold (path separators, wildcards,
		/// quotes, control characters) replaced by '_', e.g. "EGBJ/Gloucester" becomes
		/// "EGBJ_Gloucester". A path must not be passed, only a name.
		/// </summary>
		public static string GetValidFilename(string filename)
		{
			StringBuilder builder = new StringBuilder(filename.Length);
			foreach (char c in filename)
			{
				if (c < ' ' || System.Array.IndexOf(invalidFilenameChars, c) >= 0)
					builder.Append('_');
				else
					builder.Append(c);
			}
			return builder.ToString();
		}

		/// <summary>
		/// Opens an existing file for reading while letting others read and write it (a log still
		/// being written, a chart being replaced by a sync).
		/// </summary>
		public static Stream OpenReadStream(string path)
		{
			return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		}
	}
}
