using System;
using System.Text;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// Describes a download of data from a URL, optionally with data to upload
	/// and a user state that can be reclaimed from the callback event.
	/// </summary>
	internal class DownloadDataJob
	{
		private Guid jobType;

        private string url;

        private object data;

		private byte[] uploadBytes;

		private ConnectivityQueue queue;

		public event EventHandler<DownloadDataFinishedEventArgs> DownloadFinished;

		/// <summary>
		/// Defaults to empty so a job built without a status still reports a non-null string.
		/// </summary>
		private string friendlyStatus = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadDataJob"/> class.
        /// </summary>
        /// <param name="jobType">
        /// The unique identifier of the job type.
        /// </param>
        /// <param name="url">
        /// The HTTP or HTTPS URL to download the data from.
        /// </param>
        /// <param name="friendlyStatus">
        /// The friendly status of this job.
        /// </param>
		public DownloadDataJob(Guid jobType, string url, string friendlyStatus)
        {
			this.jobType = jobType;
            this.url = url;
            this.friendlyStatus = friendlyStatus;
        }

        /// <summary>
        /// Returns the job type unique identifier.
        /// </summary>
		public Guid JobType
		{
			get
			{
				return this.jobType;
			}
		}

        /// <summary>
        /// Returns the URL to download from.
        /// </summary>
        public string Url
        {
            get
            {
                return this.url;
            }
        }

        /// <summary>
        /// Returns the friendly status of this job for the high level job.
        /// </summary>
        public string FriendlyStatus
        {
            get
            {
                return this.friendlyStatus;
            }
        }

        /// <summary>
        /// Gets or sets the user state of this job.
        /// </summary>
        public object Data
        {
            get
            {
                return this.data;
            }
            set
            {
                this.data = value;
            }
        }

        /// <summary>
        /// Raises DownloadFinished on the calling thread; with no subscribers the result is dropped
        /// silently.
        /// </summary>
        protected internal virtual void OnDownloadFinished(DownloadDataFinishedEventArgs e)
        {
            if (this.DownloadFinished != null)
            {
                this.DownloadFinished(this, e);
            }
        }

		public ConnectivityQueue Queue
		{
			get
			{
				return this.queue;
			}
			
			// Only code in this assembly may attach a job to a queue; external callers can read it
			// but not move it.
			internal set
			{
				this.queue = value;
			}
		}

		public byte[] UploadBytes
		{
			get
			{
				return this.uploadBytes;
			}

			set
			{
				this.uploadBytes = value;
			}
		}

		public void SetUploadString(string content)
		{
			// UTF-8 without a byte order mark; a null content throws here rather than clearing the
			// upload.
			this.UploadBytes = Encoding.UTF8.GetBytes(content);
		}

		public void Execute()
		{
		}
	}
}
