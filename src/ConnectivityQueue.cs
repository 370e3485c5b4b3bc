namespace Garvelix.PelroZo
{
	using System;
	using System.Collections.Generic;
	using System.Net;
	using System.Runtime.CompilerServices;
	using Garvelix.Aviation;
	using Properties;

    /// <summary>
	/// Queue of download jobs that require an internet connection.
	/// </summary>
	internal class ConnectivityQueue
	{
		private IDataManagerHost dataManagerHost;
		private MessageLog messageLog;
		private bool offline;

		private Queue<DownloadDataJob> jobQueue;
		private InternetConnectivity connectivity;
		private LicensingService licensingService;
		private DownloadDataJob currentJob;

		private int tries;

		private EventHandler<BusyChangedEventArgs> busyChanged;
		private EventHandler offlineChanged;

		/// <summary>
		/// Event raised when the queue is busy updating and no longer busy.
		/// </summary>
		public event EventHandler<BusyChangedEventArgs> BusyChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { busyChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { busyChanged -= value; }
		}
		
		/// <summary>
		/// Event raised when online or offline mode changes.
		/// </summary>
		public event EventHandler OfflineChanged
		{
			// Taken and removed under a lock on the instance, matching the BusyChanged accessors.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { offlineChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { offlineChanged -= value; }
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="dataManagerHost">The data manager host for the queue.</param>
		/// <param name="messageLog">The message log to which informational messages should be sent.</param>
		/// <param name="connectivity">The connectivity for making internet connections.</param>
		public ConnectivityQueue(IDataManagerHost dataManagerHost, MessageLog messageLog, InternetConnectivity connectivity)
		{
			this.dataManagerHost = dataManagerHost;
			this.messageLog = messageLog;
			this.connectivity = connectivity;
			this.jobQueue = new Queue<DownloadDataJob>();
		}

		/// <summary>
		/// Gets the data manager host for the queue.
		/// </summary>
		public IDataManagerHost Host { get { return dataManagerHost; } }

		/// <summary>
		/// Gets or sets the licensing service.
		/// </summary>
		internal LicensingService LicensingService { get { return licensingService; } set { licensingService = value; } }

		/// <summary>
		/// Raises the <see cref="OfflineChanged"/> event.
		/// </summary>
		/// <param name="e">Empty event parameters.</param>
		protected virtual void OnOfflineChanged(EventArgs e)
		{
			if (offlineChanged != null)
				offlineChanged(this, e);
		}

		/// <summary>
		/// Raises the <see cref="BusyChanged"/> event.
		/// </summary>
		/// <param name="e">Event parameters indicating whether the queue is now busy and a status message indicating the type of messages being downloaded.</param>
		protected virtual void OnBusyChanged(BusyChangedEventArgs e)
		{
			// Busy/Not busy events can be raised on any thread, but we'll ensure that they are raised on the main
			// thread so they can instigate and control file system operations.
			if (busyChanged != null)
			{
				// Handlers are run through the host's operation queue, so they may run after this
				// call returns rather than inside it.
				dataManagerHost.EnqueueOperation(delegate
				{
					busyChanged(this, e);
				}, false);
			}
		}

		/// <summary>
		/// Gets the internet connectivity.
		/// </summary>
		public InternetConnectivity Connectivity { get { return this.connectivity; } }

		/// <summary>
		/// Gets the message log list for the application.
		/// </summary>
		public MessageLog MessageLog { get { return this.messageLog; } }

		/// <summary>
		/// Adds a job to the queue. Queued jobs of the same type that are not in progress are removed from the queue.
		/// </summary>
		/// <param name="job">The job to add to the queue.</param>
		public void EnqueueJob(DownloadDataJob job)
		{
			if (this.jobQueue.Count != 0)
			{
				// Waiting jobs of the same type are replaced by the new one. The current job stays
				// at the front because NotifyJobFinishedSync later dequeues it.
				List<DownloadDataJob> oldJobs = new List<DownloadDataJob>(jobQueue.ToArray());
				jobQueue.Clear();
				foreach (DownloadDataJob oldJob in oldJobs)
				{
					if (oldJob.JobType != job.JobType || oldJob == currentJob)
					jobQueue.Enqueue(oldJob);
				}
			}

			jobQueue.Enqueue(job);
			// Nothing runs while offline; queued jobs start again when Offline is set back to
			// false.
			if (currentJob == null && !Offline) ProcessNextJob();
		}

		private void ProcessNextJob()
		{
			if (currentJob != null)
				throw new InvalidOperationException();

			if (Offline || jobQueue.Count == 0)
				return;

			// The job is peeked, not dequeued: it stays at the head until it finishes.
			currentJob = jobQueue.Peek();
			currentJob.Queue = this;

			tries = 0;
			currentJob.Execute();

			OnBusyChanged(new BusyChangedEventArgs(true, currentJob.FriendlyStatus));
		}

		/// <summary>
		/// Gets or sets a bool indicating whether or not to work offline.
		/// </summary>
		public bool Offline
		{
			get
			{
				return this.offline;
			}

			set
			{
				if (value != this.offline)
				{
					this.offline = value;
					if (!this.offline && currentJob == null) ProcessNextJob();
					OnOfflineChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Notifies that the job has finished.
		/// </summary>
		/// <param name="job">The finished job.</param>
		/// <param name="responseException">Exception received, or null.</param>
		/// <param name="responseHeaders">Headers received from HTTP response, or null for none.</param>
		/// <param name="responseBytes">Bytes received from HTTP response, or null for none.</param>
		/// <param name="dataInvalid">Flag indicating the subscription token is not valid or that we are not authorized to download the specified data.</param>
		/// <param name="dataInvalidMessage">An optional error message to display instead of the default "Data token invalid" message in the message log.</param>
		/// <param name="subscriptionToken">A valid subscription token.</param>
		public void NotifyJobFinished(DownloadDataJob job, System.Exception responseException, WebHeaderCollection responseHeaders, byte[] responseBytes, bool dataInvalid, string dataInvalidMessage, long subscriptionToken)
		{
			tries++;

            // tries counts calls to this method for the current job, so a failure is executed up
            // to three more times before being reported, four attempts in total.
            if (responseException != null && tries <= 3)
            {
                job.Execute();
                return;
            }

			// Delegate to full message loop because the job may have a set of jobs the need to chain on for completion
			dataManagerHost.EnqueueOperation(delegate
			{
				NotifyJobFinishedSync(job, responseException, responseHeaders, responseBytes, dataInvalid, dataInvalidMessage, subscriptionToken);
			}, false);
		}

		private void NotifyJobFinishedSync(DownloadDataJob job, System.Exception responseException, WebHeaderCollection responseHeaders, byte[] responseBytes, bool dataInvalid, string dataInvalidMessage, long subscriptionToken)
		{
			bool success = true;

			if (responseException != null)
			{
				success = false;

				WebException webResponseException = responseException as WebException;
				if (webResponseException != null)
				{
					switch (webResponseException.Status)
					{
						case WebExceptionStatus.NameResolutionFailure:
						case WebExceptionStatus.ConnectFailure:
						case WebExceptionStatus.ReceiveFailure:
							// Lookup, connect and receive failures switch the queue to offline
							// mode, which shows the notice once and halts further jobs.
							if (!this.Offline)
							{
								this.Offline = true;
								messageLog.ShowMessage(new Message(LanguageStrings.NoticeCommunicationFailureOfflineMode, MessageSeverity.Error));
							}
							break;

						default:
							messageLog.ShowMessage(new Message(string.Format(LanguageStrings.NoticeWebCommunicationFailure, responseException.Message, job.FriendlyStatus + " (" + webResponseException.Status + ")"), MessageSeverity.Error));
							break;
					}
				}
				else
				{
					messageLog.ShowMessage(new Message(string.Format(LanguageStrings.NoticeWebCommunicationFailure, responseException.Message, job.FriendlyStatus), MessageSeverity.Error));
				}
			}

			// A data-invalid response counts as a failure even when the request itself succeeded.
			string message = dataInvalidMessage ?? LanguageStrings.NoticeDataTokenInvalid;
			if (dataInvalid)
			{
				messageLog.ShowMessage(new Message(message, MessageSeverity.Error));
				success = false;
			}

			dataManagerHost.EnqueueOperation(delegate
			{
				job.OnDownloadFinished(new DownloadDataFinishedEventArgs(job.Data, success, responseException, responseBytes, responseHeaders, dataInvalid));
			}, false);

			// Update the current subscription token
			if (this.LicensingService != null && subscriptionToken != -1)
			{
				this.LicensingService.NotifyCurrentSubscriptionToken(subscriptionToken);
			}

			jobQueue.Dequeue();
			currentJob = null;
			// If the queue is offline or empty, BusyChanged(false) is raised and any remaining
			// jobs stay queued.
			if (jobQueue.Count != 0 && !Offline)
			{
				ProcessNextJob();
			}
			else
			{
				OnBusyChanged(new BusyChangedEventArgs(false, string.Empty));
			}
		}
	}
}
