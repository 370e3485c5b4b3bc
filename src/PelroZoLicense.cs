using System;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// One licence as issued by the maker: the product it covers (its licence code), who owns it,
	/// its type and SKU, and the date until which the owner may receive new data.
	/// </summary>
	class PelroZoLicense
	{
		PelroZoLicenseType type;
		PelroZoSku sku;
		DateTime dataEligibilityExpiration;
		Guid licenseCode;
		string owner;

		/// <summary>
		/// Licences come only from the maker's signed licence files, which can't be read here, so
		/// nothing in the program makes one; tests supply their own.
		/// </summary>
		internal PelroZoLicense(PelroZoLicenseType type, PelroZoSku sku, DateTime dataEligibilityExpiration, Guid licenseCode, string owner)
		{
			this.type = type;
			this.sku = sku;
			this.dataEligibilityExpiration = dataEligibilityExpiration;
			this.licenseCode = licenseCode;
			this.owner = owner;
		}

		public PelroZoLicenseType Type
		{
			get { return type; }
		}

		/// <summary>
		/// Plan for the planning licence; Mobile, MobileSD or MobileMD for the navigation licence.
		/// </summary>
		public PelroZoSku Sku
		{
			get { return sku; }
		}

		/// <summary>
		/// UTC date after which the licence no longer entitles its owner to new data.
		/// </summary>
		public DateTime DataEligibilityExpiration
		{
			get { return dataEligibilityExpiration; }
		}

		/// <summary>
		/// Identifies the licensed product; PelroZoLicensing.UnregisteredProductLicenseGuid for a
		/// device that has not been registered.
		/// </summary>
		public Guid LicenseCode
		{
			get { return licenseCode; }
		}

		public string Owner
		{
			get { return owner; }
		}
	}
}
