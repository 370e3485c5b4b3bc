using System;
using System.Net;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// Contains the data returned by a download operation complete callback.
	/// </summary>
	/// <remarks>
	/// <para>If Success == true, the DownloadedBytes property will contain the downloaded
	/// content as a byte array.</para>
	/// <para>Access to the ResponseException property provides information
	/// as to why the download failed.</para>
	/// <para>The state object lets you pass through arbitrary data you may want
	/// back when the callback is called later.</para>
	/// </remarks>
	internal class DownloadDataFinishedEventArgs : EventArgs
	{
		private object state;
		private bool success;
		/// <summary>
		/// Set only when the server flagged the data; distinguishes a rejected payload from a
		/// transport failure.
		/// </summary>
		private bool dataInvalid;
		private Exception responseException;
		private byte[] downloadedBytes;
		private WebHeaderCollection headers;

		/// <summary>
		/// Constructs a new instance of the DownloadDataFinishedEventArgs class.
		/// </summary>
		/// <param name="state">
		/// Contains the operation's state, which was the value passed to the method.
		/// </param>
		/// <param name="success">
		/// Contains false if an asynchronous operation of this type failed.
		/// </param>
		/// <param name="downloadedBytes">
		/// Contains an array of Byte values that are returned by operations that
		/// download data as a byte array.
		/// </param>
		/// <param name="responseException">
		/// Contains information about the reason why the operation failed.
		/// </param>
		public DownloadDataFinishedEventArgs(object state, bool success,
			Exception responseException, byte[] downloadedBytes,
			WebHeaderCollection headers, bool dataInvalid)
		{
			this.state = state;
			this.success = success;
			this.responseException = responseException;
			this.downloadedBytes = downloadedBytes;
			this.headers = headers;
			this.dataInvalid = dataInvalid;
		}

        /// <summary>
        /// The state object passed to the download function.
        /// </summary>
		public object State
		{
			get
			{
				return this.state;
			}
		}

        /// <summary>
        /// Returns true if the download was successful, otherwise false.
        /// </summary>
		public bool Success
		{
			get
			{
				return this.success;
			}
		}

		/// <summary>
		/// True means the response arrived but its data must not be used; Success is then false and
		/// ResponseException null.
		/// </summary>
		public bool DataInvalid
		{
			get
			{
				return this.dataInvalid;
			}
		}

		/// <summary>
		/// Returns information about why the operation failed or null if
		/// it succeeded.
		/// </summary>
        public Exception ResponseException
        {
            get
            {
                return this.responseException;
            }
        }

		/// <summary>
		/// Returns the data that was downloaded.
		/// </summary>
		public byte[] DownloadedBytes
		{
			get
			{
				return this.downloadedBytes;
			}
		}

		/// <summary>
		/// Null when the request threw, since no response was received.
		/// </summary>
		public WebHeaderCollection Headers
		{
			get
			{
				return this.headers;
			}
		}
	}
}
