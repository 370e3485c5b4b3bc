using System;
using Garvelix.MicrosoftGps;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Supplies positions from the Windows CE GPS Intermediate Driver. Each location the driver
	/// reports is copied, value by value with its valid flag, into a NativeGpsPosition and
	/// raised as PositionChanged; the driver shutting down is reported as ConnectionLost.
	/// </summary>
	internal class MicrosoftGpsBridge : IGpsProvider
	{
		readonly Gps gps;

		public event EventHandler<PositionChangedEventArgs> PositionChanged;
		public event EventHandler ConnectionLost;

		public MicrosoftGpsBridge()
		{
			this.gps = new Gps();
		}

		public bool IsOpen
		{
			get { return this.gps.Opened; }
		}

		public string NoLocationMessage
		{
			get { return "Seeking GPS Satellites"; }
		}

		public void Open()
		{
			if (this.IsOpen)
			{
				throw new InvalidOperationException();
			}
			this.gps.LocationChanged += OnGpsLocationChanged;
			this.gps.DeviceStateChanged += OnGpsDeviceStateChanged;
			try
			{
				this.gps.Open();
			}
			catch
			{
				this.Close();
				throw;
			}
		}

		public void Close()
		{
			this.gps.LocationChanged -= OnGpsLocationChanged;
			this.gps.DeviceStateChanged -= OnGpsDeviceStateChanged;
			this.gps.Close();
		}

		/// <summary>
		/// The driver reports its own state changes, so no silence count is kept here.
		/// </summary>
		public void OneSecondTimer()
		{
		}

		public void DispatchOtherData()
		{
		}

		void OnGpsLocationChanged(object sender, LocationChangedEventArgs e)
		{
			GpsPosition source = e.Position;
			NativeGpsPosition position = new NativeGpsPosition();

			position.DateTimeValid = source.TimeValid;
			if (position.DateTimeValid)
				position.DateTime = source.Time;
			position.LatitudeValid = source.LatitudeValid;
			position.Latitude = source.Latitude;
			position.LongitudeValid = source.LongitudeValid;
			position.Longitude = source.Longitude;
			position.SpeedValid = source.SpeedValid;
			position.Speed = source.Speed;
			position.TrackValid = source.HeadingValid;
			position.Track = source.Heading;

			// Mean sea level altitude is preferred. An altitude only known above the ellipsoid is
			// passed on flagged as still needing correction.
			if (source.SeaLevelAltitudeValid)
			{
				position.AltitudeValid = true;
				position.AltitudeMetres = source.SeaLevelAltitude;
			}
			else if (source.EllipsoidAltitudeValid)
			{
				position.AltitudeValid = true;
				position.AltitudeMetres = source.EllipsoidAltitude;
				position.AltitudeNeedsCorrection = true;
			}

			switch (source.FixQuality)
			{
				case FixQuality.Gps:
					position.FixQuality = GpsFixQuality.Gps;
					break;
				case FixQuality.DGps:
					position.FixQuality = GpsFixQuality.DGps;
					break;
				default:
					position.FixQuality = GpsFixQuality.Unknown;
					break;
			}

			position.SatelliteCountValid = source.SatelliteCountValid;
			position.SatelliteCount = source.SatelliteCount;
			position.PositionDilutionOfPrecisionValid = source.PositionDilutionOfPrecisionValid;
			position.PositionDilutionOfPrecision = source.PositionDilutionOfPrecision;
			position.HorizontalDilutionOfPrecisionValid = source.HorizontalDilutionOfPrecisionValid;
			position.HorizontalDilutionOfPrecision = source.HorizontalDilutionOfPrecision;
			position.VerticalDilutionOfPrecisionValid = source.VerticalDilutionOfPrecisionValid;
			position.VerticalDilutionOfPrecision = source.VerticalDilutionOfPrecision;

			position.SatellitesInViewValid = source.SatellitesInViewValid;
			if (position.SatellitesInViewValid)
			{
				position.SatellitesInView = new NativeGpsSatellite[source.SatellitesInViewCount];
				for (int i = 0; i < position.SatellitesInView.Length; i++)
				{
					position.SatellitesInView[i] = new NativeGpsSatellite
					{
						Identifier = source.SatelliteInViewPrn(i),
						Elevation = source.SatelliteInViewElevation(i),
						Azimuth = source.SatelliteInViewAzimuth(i),
						SignalNoiseRatio = source.SatelliteInViewSignalToNoiseRatio(i)
					};
				}
			}

			EventHandler<PositionChangedEventArgs> handler = this.PositionChanged;
			if (handler != null)
			{
				handler(this, new PositionChangedEventArgs(position));
			}
		}

		void OnGpsDeviceStateChanged(object sender, DeviceStateChangedEventArgs e)
		{
			// Only the driver service stopping counts as a lost connection; the device itself may
			// be powered down and back up by the driver while the service runs.
			GpsServiceState state = e.DeviceState.ServiceState;
			if (state == GpsServiceState.Off || state == GpsServiceState.ShuttingDown || state == GpsServiceState.Unloading)
			{
				this.Close();
				EventHandler handler = this.ConnectionLost;
				if (handler != null)
				{
					handler(this, EventArgs.Empty);
				}
			}
		}
	}
}
