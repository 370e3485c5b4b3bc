/*
 * Performs one blocking HTTP request and returns its outcome as DownloadDataFinishedEventArgs
 * instead of raising an event. The response is either flagged invalid by a header, read fully into
 * memory, or replaced by a failure result that carries the thrown exception.
 */
using System;
using System.Net;
using System.IO;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// Performs synchronous downloads for the mobile builds.
	/// </summary>
	internal static class MobileInternetConnectivity
	{
        /// <summary>
        /// Downloads data synchronously and does not return until
        /// downloading is complete.
        /// </summary>
		public static DownloadDataFinishedEventArgs DownloadData(InternetConnectivity connectivity,
			string url, byte[] uploadData, object state)
        {
			// Only the user agent is taken from connectivity; the request is created directly from
			// the URL string.
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.UserAgent = connectivity.GetUserAgent();

			try
			{
				HttpWebResponse webResponse = (HttpWebResponse)request.GetResponse();

				// When the server sets this header to true, the body is not read and the result
				// reports failure with DataInvalid set, an empty byte array and the response
				// headers, but no exception.
				if(webResponse.Headers["X-PelroZo-DataInvalid"] == "true")
				{
					WebHeaderCollection invalidHeaders = webResponse.Headers;
					webResponse.Close();
					return new DownloadDataFinishedEventArgs(state,
						false, null, new byte[0], invalidHeaders, true);
				}

				byte[] downloadedBytes;

				using (MemoryStream stream = new MemoryStream())
				{
					using (Stream receiveStream = webResponse.GetResponseStream())
					{
						byte[] buffer = new byte[8192];
						while (true)
						{
							int bytes = receiveStream.Read(buffer, 0, buffer.Length);
							if (bytes == 0)
							{
								break;
							}

							stream.Write(buffer, 0, bytes);
						}
					}

					downloadedBytes = stream.ToArray();
				}

				return new DownloadDataFinishedEventArgs(state,
					true, null, downloadedBytes, webResponse.Headers, false);
			}
			catch(Exception e)
			{
				// Any exception, including the WebException that GetResponse raises for error
				// status codes, becomes a failed result with null bytes and null headers.
				return new DownloadDataFinishedEventArgs(state,
					false, e, null, null, false);
			}
        }
	}
}
