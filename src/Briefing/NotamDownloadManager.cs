/*
 * Fetches per-FIR NOTAM briefings from a gateway over HTTP, passes decoded packages to the NOTAM
 * manager, and tracks which FIRs the gateway reports as unsupported. A synchronous briefing builds
 * the request URL and downloads with the FIR as state. It then sends the result through the same
 * processing path that the asynchronous completion handler uses. Processing reads the data version
 * header and decodes versions 2 and 3 into a FirBriefing. A FIR is marked supported only after a
 * package decodes; a not-supported header instead marks it unsupported and raises
 * UnsupportedFirsChanged.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.Properties;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Briefing
{
	internal class NotamDownloadManager
	{
		private MessageLog messageLog;
		private NotamManager notamManager;
		private string notamGatewayAddress;

		/// <summary>
		/// Permanent and temporary FIR sets; the two public FIR methods forward to it.
		/// </summary>
		private RegisteredEntityCollection<IcaoEntity> registeredFirs;
		/// <summary>
		/// FIRs never reported either way are absent here and read as supported.
		/// </summary>
		private Dictionary<IcaoEntity, bool> unsupportedFirs;

		private InternetConnectivity connectivity;

		public event EventHandler UnsupportedFirsChanged;

		private NotamDownloadManager(MessageLog messageLog, NotamManager notamManager, string notamGatewayAddress)
		{
			this.messageLog = messageLog;
			this.notamManager = notamManager;
			this.notamGatewayAddress = notamGatewayAddress;

			this.registeredFirs = new RegisteredEntityCollection<IcaoEntity>();
			this.unsupportedFirs = new Dictionary<IcaoEntity, bool>();
			this.registeredFirs.EntitiesAdded += new EventHandler<EntitiesAddedEventArgs<IcaoEntity>>(OnRegisteredFirAdded);
		}

		private void OnRegisteredFirAdded(object sender, EntitiesAddedEventArgs<IcaoEntity> e)
		{
		}

		/// <summary>
		/// The private constructor creates the collections and the event hook; this one then stores
		/// the connectivity used for downloads.
		/// </summary>
		public NotamDownloadManager(MessageLog messageLog, NotamManager notamManager, string notamGatewayAddress, InternetConnectivity connectivity)
			: this(messageLog, notamManager, notamGatewayAddress)
		{
			this.connectivity = connectivity;
		}

		private static Guid notamUpdateCheckJobGuid = new Guid("{FC3BBE7B-CB97-49ed-ACAC-DA649FC80464}");
		private static int CHECKFORUPDATESAFTERMINUTES = 5;

		public bool IsNotamBriefingUnsupported(IcaoEntity fir)
		{
			bool unsupported;
			if (this.unsupportedFirs.TryGetValue(fir, out unsupported))
				return unsupported;
			return false;
		}

		protected virtual void OnUnsupportedFirsChanged (EventArgs e)
		{
			if (this.UnsupportedFirsChanged != null)
				this.UnsupportedFirsChanged (this, e);
		}

		public static bool ShouldWarnAboutStaleBriefing (TimeSpan age)
		{
			// Inclusive threshold: exactly 30 minutes warns, 29.9 does not.
			return age.TotalMinutes >= 30;
		}

		public void AddFlightInformationRegionsTemporarily(IEnumerable<IcaoEntity> firs)
		{
			this.registeredFirs.SetTemporaryEntities (firs);
		}

		public void SetPermanentFirs(IEnumerable<IcaoEntity> firs)
		{
			this.registeredFirs.SetPermanentEntities (firs);
		}

		public bool PerformSynchronousNotamBriefing (IcaoEntity fir)
		{
			// The time parameter carries Environment.TickCount, so repeated requests for the same
			// FIR give different URLs.
			string url = this.notamGatewayAddress + "?action=briefing&fir=" + fir.Identifier + "&version=2&time=" + Environment.TickCount.ToString(CultureInfo.InvariantCulture);

			DownloadDataFinishedEventArgs downloadArgs = MobileInternetConnectivity.DownloadData (this.connectivity, url, null, fir);

			ProcessFinishedBriefingDownload(downloadArgs);

			// Reports only whether the download succeeded; a response that downloads but fails to
			// decode still returns true.
			return downloadArgs.Success;
		}

		private void OnFinishedBriefingDownload(object sender, DownloadDataFinishedEventArgs e)
		{
			ProcessFinishedBriefingDownload(e);
		}

		private void ProcessFinishedBriefingDownload(DownloadDataFinishedEventArgs e)
		{
			if (e.Success)
			{
				// The FIR travels as the download state, so State must be the IcaoEntity supplied
				// when the download started.
				IcaoEntity fir = (IcaoEntity) e.State;

				int formatVersion;
				// A response with no parseable version header is ignored; version 1 is accepted
				// without effect, 2 and 3 share one decoder, and any other number throws
				// NotSupportedException to the caller.
				if ((e.Headers != null) && (e.Headers["X-PelroZo-DataVersion"] != null) && (TryParseInt(e.Headers["X-PelroZo-DataVersion"], NumberStyles.Integer, CultureInfo.InvariantCulture, out formatVersion)))
				{
					switch (formatVersion)
					{
						case 1:
							break;
						case 2: case 3:
							OnFinishedDownloadVersion2(e, fir);
							break;
						default:
							throw new NotSupportedException();
					}
				}
			}
		}

		/// <summary>
		/// Wraps int.Parse so that any failure, including null text or overflow, returns false with
		/// result 0.
		/// </summary>
		protected static bool TryParseInt(string text, NumberStyles numberStyles, IFormatProvider cultureInfo, out int result)
		{
			try
			{
				result = int.Parse(text, numberStyles, cultureInfo);
				return true;
			}
			catch { result = 0; return false; }
		}

		private void OnFinishedDownloadVersion2(DownloadDataFinishedEventArgs e, IcaoEntity fir)
		{
			// A not-supported flag skips decoding; the FIR stays marked unsupported until a later
			// download decodes a package.
			if (e.Headers ["X-PelroZo-NOTAM-DataNotSupported"] == "true")
			{
				this.unsupportedFirs [fir] = true;
				OnUnsupportedFirsChanged (EventArgs.Empty);
				return;
			}

			FirBriefing briefing = null;

			// Decompression or deserialization failures go to the message log and are not
			// rethrown, leaving briefing null.
			try
			{
                byte[] uncompressedData = InternetConnectivity.UncompressData(e.DownloadedBytes);
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream(uncompressedData))
				{
                    using (System.IO.BinaryReader reader = new System.IO.BinaryReader(stream, Encoding.UTF8))
                    {
                        briefing = FirBriefing.Deserialize(fir, reader);
                    }
                }
			}
			catch
			{
				this.messageLog.ShowMessage(new Message(String.Format (LanguageStrings.NoticeWebDataCorruption, "NOTAM"), MessageSeverity.Error));
			}

			if (briefing == null) return;

			// Set before the package is handed over, so a FIR that decodes again drops out of the
			// unsupported warning.
			this.unsupportedFirs [fir] = false;
			this.notamManager.Add (briefing);
		}
	}
}
