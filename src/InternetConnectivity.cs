/*
 * Holds the application-wide settings for outgoing HTTP requests and helpers for reading
 * compressed payloads. An instance combines the product name, version, licensing service and
 * optional proxy options. CreateWebRequest builds each request with the user agent from
 * GetUserAgent and the proxy from ProxyServerOptions. The two static decompression methods copy a
 * DeflateStream or GZipStream into memory in 8 KB chunks and return the collected bytes.
 */
using System;
using System.Net;
using Garvelix.PelroZo.IO;
using System.IO;
using System.IO.Compression;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// Carries a busy flag together with a status text that describes the current work.
	/// </summary>
	internal class BusyChangedEventArgs : EventArgs
	{
		private bool busy;
		private string status;

		internal BusyChangedEventArgs(bool busy, string status)
		{
			this.busy = busy;
			this.status = status;
		}

		public bool Busy
		{
			get
			{
				return this.busy;
			}
		}

		public string Status
		{
			get
			{
				return this.status;
			}
		}
	}

	internal class InternetConnectivity
	{
		public static InternetConnectivity Instance;

		private string productName;

		private string version;

		private ProxyServerOptions proxyServerOptions;

		private LicensingService licensing;

		public InternetConnectivity(string productName, string version, LicensingService licensing)
		{
			this.productName = productName;

			this.version = version;

			this.licensing = licensing;
		}

		/// <summary>
		/// Gets/sets the proxy server options used for all downloads.
		/// </summary>
		public ProxyServerOptions ProxyServerOptions
		{
			get
			{
				return this.proxyServerOptions;
			}

			set
			{
				this.proxyServerOptions = value;
			}
		}

		public static string UrlEncode(string s)
		{
			return s;
		}

		public LicensingService Licensing
		{
			get
			{
				return this.licensing;
			}
		}

		/// <summary>
		/// Reads through to the licensing service on every access, so it reflects the current
		/// planning license; GetUserAgent treats a null result as having no license.
		/// </summary>
		public PelroZoLicense License
		{
			get
			{
				return this.licensing.Licenses.PlanningLicense;
			}
		}

		public static string ServerAddress
		{
			get
			{
				return "data.planner.example";
			}
		}

		public HttpWebRequest CreateWebRequest(Uri uri)
		{
			HttpWebRequest request = (HttpWebRequest)System.Net.WebRequest.Create(uri);

			request.UserAgent = this.GetUserAgent();

			// Apply the proxy settings
			WebProxy proxy = this.ProxyServerOptions == null ? null : this.ProxyServerOptions.GetProxy();
			// GetProxy returns null when the proxy address is empty, so the request keeps its
			// default proxy unless options exist and an address is set.
			if (proxy != null)
			{
				request.Proxy = proxy;
			}

			return request;
		}

		public string GetUserAgent()
		{
			// Builds text of the form Name (Version v; Device d), or Name (Version v; Device d;
			// Key k) with a license; the closing parenthesis is added only after the optional key
			// part.
			string desc = this.productName + " (Version " + this.version +
				"; Device " + StorageServices.Instance.UniqueDeviceIdentifier;

			if (this.License != null)
			{
				desc += "; Key " + this.License.LicenseCode.ToString();
			}

			desc += ")";
			
			return desc;
		}

		/// <summary>
		/// Uncompresses a zip deflated byte array.
		/// </summary>
		public static byte[] UncompressDataZipFormat(byte[] compressedData)
		{
			// DeflateStream reads raw deflate data with no gzip header; unlike UncompressData
			// there is no early return for an empty array.
			using (MemoryStream decompressed = new MemoryStream())
			{
				using (MemoryStream ms = new MemoryStream(compressedData))
				{
					using (DeflateStream decompress = new DeflateStream(ms, CompressionMode.Decompress))
					{
						byte[] buffer = new byte[8192];
						while (true)
						{
							// A Read result of zero marks the end of the decompressed data;
							// smaller positive counts are written as they arrive.
							int bytes = decompress.Read(buffer, 0, buffer.Length);
							if (bytes == 0)
							{
								break;
							}

							decompressed.Write(buffer, 0, bytes);
						}
					}
				}

				return decompressed.ToArray();
			}
		}

		public static byte[] UncompressData(byte[] compressedData)
		{
			// An empty input is handed back as the same array instead of being passed to
			// GZipStream.
			if (compressedData.Length == 0)
			{
				return compressedData;
			}

			using (MemoryStream decompressed = new MemoryStream())
			{
				using (MemoryStream ms = new MemoryStream(compressedData))
				{
					// GZipStream expects the gzip header and trailer around the deflate data.
					using (GZipStream decompress = new GZipStream(ms, CompressionMode.Decompress))
					{
						byte[] buffer = new byte[8192];
						while (true)
						{
							int bytes = decompress.Read(buffer, 0, buffer.Length);
							if (bytes == 0)
							{
								break;
							}

							decompressed.Write(buffer, 0, bytes);
						}
					}
				}

				return decompressed.ToArray();
			}
		}
	}
}
