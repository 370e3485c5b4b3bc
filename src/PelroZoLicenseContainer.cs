using System;
using System.Collections.Generic;
using System.IO;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// The licences held on this device: the planning licence, the navigation licence and the
	/// licences of purchased products (such as plates), each found by its licence code.
	/// </summary>
	class PelroZoLicenseContainer
	{
		List<PelroZoLicense> licenses = new List<PelroZoLicense>();
		static string licenseOwner;

		PelroZoLicenseContainer()
		{
		}

		/// <summary>
		/// Reads a licence file. Licence files are issued and signed by the maker; their format
		/// and signing key can't be had here, so no licence in a file can be verified and none is
		/// accepted: the container read is empty, as for a device without a licence file.
		/// </summary>
		public static PelroZoLicenseContainer FromFile(string path)
		{
			// An unreadable file fails here, as any file read would.
			File.ReadAllBytes(path);
			return new PelroZoLicenseContainer();
		}

		/// <summary>
		/// The licences of a device without a licence file: none, unless a test has put its own on
		/// the device (TestDevice).
		/// </summary>
		public static PelroZoLicenseContainer InitializeEmptyDevice()
		{
			return TestDevice ?? new PelroZoLicenseContainer();
		}

		/// <summary>
		/// Licences a test puts on the device while it builds the program's services, which read
		/// the device's licences as they are made. Only tests set this (like Add); in the program
		/// it stays null.
		/// </summary>
		internal static PelroZoLicenseContainer TestDevice;

		/// <summary>
		/// Adds a licence to the container. Only tests call this: in the program licences come
		/// only from a verified licence file.
		/// </summary>
		internal void Add(PelroZoLicense license)
		{
			licenses.Add(license);
			if (license.Sku == PelroZoSku.Plan)
				licenseOwner = license.Owner;
		}

		/// <summary>
		/// The owner of the last planning licence taken in, or null while there is none.
		/// </summary>
		public static string LicenseOwner
		{
			get { return licenseOwner; }
		}

		/// <summary>
		/// The licence for the Plan SKU, or null when there is none.
		/// </summary>
		public PelroZoLicense PlanningLicense
		{
			get { return licenses.Find(delegate(PelroZoLicense l) { return l.Sku == PelroZoSku.Plan; }); }
		}

		/// <summary>
		/// The licence for one of the Mobile SKUs, or null when there is none.
		/// </summary>
		public PelroZoLicense NavigationLicense
		{
			get
			{
				return licenses.Find(delegate(PelroZoLicense l)
				{
					return l.Sku == PelroZoSku.Mobile || l.Sku == PelroZoSku.MobileSD || l.Sku == PelroZoSku.MobileMD;
				});
			}
		}

		/// <summary>
		/// The licence for a product, valid or not, or null when the device holds none.
		/// </summary>
		public PelroZoLicense FindLicense(Guid productCode)
		{
			return licenses.Find(delegate(PelroZoLicense l) { return l.LicenseCode == productCode; });
		}

		/// <summary>
		/// The licence for a product while it still entitles its owner to data, otherwise null.
		/// </summary>
		public PelroZoLicense FindValidLicense(Guid productCode)
		{
			return licenses.Find(delegate(PelroZoLicense l)
			{
				return l.LicenseCode == productCode && l.DataEligibilityExpiration >= DateTime.UtcNow;
			});
		}

		/// <summary>
		/// A checksum over every licence held, so that a change in the licences can be noticed.
		/// </summary>
		public long CalculateChecksum()
		{
			long checksum = 17;
			foreach (PelroZoLicense license in licenses)
			{
				checksum = checksum * 31 + (long)license.Type;
				checksum = checksum * 31 + (long)license.Sku;
				checksum = checksum * 31 + license.DataEligibilityExpiration.Ticks;
				foreach (byte b in license.LicenseCode.ToByteArray())
					checksum = checksum * 31 + b;
				if (license.Owner != null)
					foreach (char c in license.Owner)
						checksum = checksum * 31 + c;
			}
			return checksum;
		}
	}
}
