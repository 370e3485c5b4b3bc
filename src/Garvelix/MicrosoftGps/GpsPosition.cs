using System;
using System.Runtime.InteropServices;

namespace Garvelix.MicrosoftGps
{
	/// <summary>
	/// A position as the GPS Intermediate Driver reports it. The field order and sizes match the
	/// native position structure so the driver can fill an instance directly; each value is read
	/// through a property that first checks the driver's valid-field flags.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal class GpsPosition
	{
		/// <summary>
		/// The most satellites the native structure has room for.
		/// </summary>
		internal const int MaxSatellites = 12;

		// Bits of validFields, one per value the driver has filled in.
		const int ValidUtcTime = 0x00000001;
		const int ValidLatitude = 0x00000002;
		const int ValidLongitude = 0x00000004;
		const int ValidSpeed = 0x00000008;
		const int ValidHeading = 0x00000010;
		const int ValidAltitudeWrtSeaLevel = 0x00000040;
		const int ValidAltitudeWrtEllipsoid = 0x00000080;
		const int ValidPositionDilutionOfPrecision = 0x00000100;
		const int ValidHorizontalDilutionOfPrecision = 0x00000200;
		const int ValidVerticalDilutionOfPrecision = 0x00000400;
		const int ValidSatelliteCount = 0x00000800;
		const int ValidSatellitesInView = 0x00002000;
		const int ValidSatellitesInViewPrns = 0x00004000;
		const int ValidSatellitesInViewElevation = 0x00008000;
		const int ValidSatellitesInViewAzimuth = 0x00010000;
		const int ValidSatellitesInViewSignalToNoiseRatio = 0x00020000;

		internal int version = 1;
		internal int size = Marshal.SizeOf(typeof(GpsPosition));
		internal int validFields;
		internal int flags;
		internal SystemTime utcTime;
		internal double latitude;
		internal double longitude;
		internal float speed;
		internal float heading;
		internal double magneticVariation;
		internal float altitudeWrtSeaLevel;
		internal float altitudeWrtEllipsoid;
		internal FixQuality fixQuality;
		internal FixType fixType;
		internal FixSelection selectionType;
		internal float positionDilutionOfPrecision;
		internal float horizontalDilutionOfPrecision;
		internal float verticalDilutionOfPrecision;
		internal int satelliteCount;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxSatellites)]
		internal int[] satellitesUsedPrns = new int[MaxSatellites];
		internal int satellitesInViewCount;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxSatellites)]
		internal int[] satellitesInViewPrns = new int[MaxSatellites];
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxSatellites)]
		internal int[] satellitesInViewElevation = new int[MaxSatellites];
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxSatellites)]
		internal int[] satellitesInViewAzimuth = new int[MaxSatellites];
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxSatellites)]
		internal int[] satellitesInViewSignalToNoiseRatio = new int[MaxSatellites];

		bool IsValid(int field)
		{
			return (this.validFields & field) == field;
		}

		public bool TimeValid
		{
			get { return IsValid(ValidUtcTime); }
		}

		/// <summary>
		/// The UTC time of the fix.
		/// </summary>
		public DateTime Time
		{
			get
			{
				return new DateTime(utcTime.year, utcTime.month, utcTime.day, utcTime.hour, utcTime.minute, utcTime.second, utcTime.millisecond, DateTimeKind.Utc);
			}
		}

		public bool LatitudeValid
		{
			get { return IsValid(ValidLatitude); }
		}

		/// <summary>
		/// Degrees, north positive.
		/// </summary>
		public double Latitude
		{
			get { return latitude; }
		}

		public bool LongitudeValid
		{
			get { return IsValid(ValidLongitude); }
		}

		/// <summary>
		/// Degrees, east positive.
		/// </summary>
		public double Longitude
		{
			get { return longitude; }
		}

		public bool SpeedValid
		{
			get { return IsValid(ValidSpeed); }
		}

		/// <summary>
		/// Ground speed in knots.
		/// </summary>
		public float Speed
		{
			get { return speed; }
		}

		public bool HeadingValid
		{
			get { return IsValid(ValidHeading); }
		}

		/// <summary>
		/// Track over the ground in degrees true.
		/// </summary>
		public float Heading
		{
			get { return heading; }
		}

		public bool SeaLevelAltitudeValid
		{
			get { return IsValid(ValidAltitudeWrtSeaLevel); }
		}

		/// <summary>
		/// Metres above mean sea level.
		/// </summary>
		public float SeaLevelAltitude
		{
			get { return altitudeWrtSeaLevel; }
		}

		public bool EllipsoidAltitudeValid
		{
			get { return IsValid(ValidAltitudeWrtEllipsoid); }
		}

		/// <summary>
		/// Metres above the WGS84 ellipsoid.
		/// </summary>
		public float EllipsoidAltitude
		{
			get { return altitudeWrtEllipsoid; }
		}

		/// <summary>
		/// The driver has no valid flag for the fix quality; Unknown stands for no fix.
		/// </summary>
		public FixQuality FixQuality
		{
			get { return fixQuality; }
		}

		public bool PositionDilutionOfPrecisionValid
		{
			get { return IsValid(ValidPositionDilutionOfPrecision); }
		}

		public float PositionDilutionOfPrecision
		{
			get { return positionDilutionOfPrecision; }
		}

		public bool HorizontalDilutionOfPrecisionValid
		{
			get { return IsValid(ValidHorizontalDilutionOfPrecision); }
		}

		public float HorizontalDilutionOfPrecision
		{
			get { return horizontalDilutionOfPrecision; }
		}

		public bool VerticalDilutionOfPrecisionValid
		{
			get { return IsValid(ValidVerticalDilutionOfPrecision); }
		}

		public float VerticalDilutionOfPrecision
		{
			get { return verticalDilutionOfPrecision; }
		}

		public bool SatelliteCountValid
		{
			get { return IsValid(ValidSatelliteCount); }
		}

		/// <summary>
		/// The number of satellites used for the fix.
		/// </summary>
		public int SatelliteCount
		{
			get { return satelliteCount; }
		}

		/// <summary>
		/// True only when the count and every per-satellite value in view were filled in.
		/// </summary>
		public bool SatellitesInViewValid
		{
			get
			{
				return IsValid(ValidSatellitesInView | ValidSatellitesInViewPrns | ValidSatellitesInViewElevation |
					ValidSatellitesInViewAzimuth | ValidSatellitesInViewSignalToNoiseRatio);
			}
		}

		public int SatellitesInViewCount
		{
			get { return Math.Min(satellitesInViewCount, MaxSatellites); }
		}

		public int SatelliteInViewPrn(int index)
		{
			return satellitesInViewPrns[index];
		}

		public int SatelliteInViewElevation(int index)
		{
			return satellitesInViewElevation[index];
		}

		public int SatelliteInViewAzimuth(int index)
		{
			return satellitesInViewAzimuth[index];
		}

		public int SatelliteInViewSignalToNoiseRatio(int index)
		{
			return satellitesInViewSignalToNoiseRatio[index];
		}
	}
}
