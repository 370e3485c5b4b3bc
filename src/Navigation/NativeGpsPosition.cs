/*
 * Carries one GPS reading, in which most measurements sit beside a bool flag named after them,
 * while AltitudeNeedsCorrection has no such flag. A default instance has every flag false,
 * FixQuality set to Unknown and SatellitesInView null.
 */
using System;

namespace Garvelix.PelroZo.Navigation
{
	internal struct NativeGpsPosition
	{
		public DateTime DateTime;
		public bool DateTimeValid;
		public double Longitude;
		public bool LongitudeValid;
		public double Latitude;
		public bool LatitudeValid;
		public float Speed;
		public bool SpeedValid;
		public float AltitudeMetres;
		public bool AltitudeValid;
		public float Track;
		public bool TrackValid;
		public bool AltitudeNeedsCorrection;
		public GpsFixQuality FixQuality;
		public int SatelliteCount;
		public bool SatelliteCountValid;
		public float PositionDilutionOfPrecision;
		public bool PositionDilutionOfPrecisionValid;
		public float HorizontalDilutionOfPrecision;
		public bool HorizontalDilutionOfPrecisionValid;
		public float VerticalDilutionOfPrecision;
		public bool VerticalDilutionOfPrecisionValid;
		public bool SatellitesInViewValid;
		/// <summary>
		/// Holds only an array reference, so copying the struct shares the same array.
		/// </summary>
		public NativeGpsSatellite[] SatellitesInView;
	}
}
