/*
 * Loads the license container from the license file, or an empty device container when no file
 * exists, records its checksum and raises LicensesChanged after each load. Start permission comes
 * from the planning license's data-eligibility expiration plus a five-day grace period. Automatic
 * updates link a connectivity queue and this service to each other.
 */
using System;
using System.IO;
using Garvelix.PelroZo.IO;

namespace Garvelix.PelroZo
{
	class LicensingService
	{
        PelroZoLicenseContainer licenses;
        public PelroZoLicenseContainer Licenses
		{
			get { return licenses; }
		}
		long currentChecksum;

		ConnectivityQueue connectivity;
		static Guid updateLicensesJobGuid = new Guid("{00171624-40FD-47d6-9C28-C76B21D07F07}");
		public LicensingService()
		{
			UpdateFromDisk();
		}
		public DateTime SubscriptionExpiration
		{
			get
			{
				// Without a planning license the expiration is a month ago, so CanStartSoftware
				// returns false.
				return licenses.PlanningLicense == null ? DateTime.UtcNow.AddMonths(-1) : licenses.PlanningLicense.DataEligibilityExpiration;
			}
		}
		public bool CanStartSoftware
		{
			get
			{
				// E.g. an expiration on the 10th allows starting until the 15th, UTC.
				if (DateTime.UtcNow < SubscriptionExpiration.AddDays(5))
					return true;
				return false;
			}
		}

		public void UpdateFromDisk()
		{
			if (File.Exists(StorageServices.Instance.LicenseFile))
                licenses = PelroZoLicenseContainer.FromFile(StorageServices.Instance.LicenseFile);
			else
                licenses = PelroZoLicenseContainer.InitializeEmptyDevice();
			this.currentChecksum = licenses.CalculateChecksum();
			this.OnLicensesChanged(EventArgs.Empty);
		}
		public event EventHandler LicensesChanged;
		protected virtual void OnLicensesChanged(EventArgs e)
		{
			if (LicensesChanged != null)
				LicensesChanged(this, e);
        }

        public void NotifyCurrentSubscriptionToken(long liveSubscriptionToken)
        {
        }
		public void ActivateAutomaticLicenseUpdate(ConnectivityQueue connectivity)
		{
			this.connectivity = connectivity;
			connectivity.LicensingService = this;
		}

		#region last used dates
		DateTime lastUpdateCheck;
		#endregion
	}
}
