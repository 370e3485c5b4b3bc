/*
 * Fetches a gzip-compressed text resource over HTTP and returns the decompressed text. The
 * request's User-Agent carries the product name, assembly version and license code. When the
 * server sets a response header flagging the data invalid, the marker "DI" is returned instead.
 */
using System;
using System.Net;
using System.IO;
using System.IO.Compression;
using System.Reflection;

namespace Garvelix.PelroZo.Briefing
{
	static class DataDownloader
	{
		public static string GetUserAgent(PelroZoLicense license)
		{
			string appKey = license.LicenseCode.ToString();
			Version appVersion = Assembly.GetExecutingAssembly().GetName().Version;
			return ApplicationEnvironment.ProductName + " (Version " + appVersion.ToString() + "; Key " + appKey + ")";
		}
		public static string DownloadCompressedData(PelroZoLicense license, string url)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.UserAgent = GetUserAgent(license);
			using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
			{

			// This is checked before the body is read, so an invalid-data response returns "DI"
			// without decompressing anything.
			if (response.Headers["X-PelroZo-DataInvalid"] == "true")
				return "DI";

			string ret;
			using (MemoryStream ms = new MemoryStream())
			{
				using (GZipStream gzipStream = new GZipStream(response.GetResponseStream(), CompressionMode.Decompress))
				{
					byte[] buffer = new byte[8192];
					while (true)
					{
						int len = gzipStream.Read(buffer, 0, buffer.Length);
						if (len == 0)
							break;
						ms.Write(buffer, 0, len);
					}
				}
				// Rewinds after writing; without this the reader would start at the end and return
				// an empty string.
				ms.Seek(0, SeekOrigin.Begin);
				using (StreamReader sr = new StreamReader(ms))
				{
					ret = sr.ReadToEnd();
				}
			}
			return ret;
			}
		}	
	}
}
