using System;

namespace Garvelix.PelroZo.Navigation
{
  /// <summary>
  /// Event arguments passed to someone interested in a correction to an internal
  /// GPS altitude.
  /// </summary>
  class CorrectAltitudeEventArgs : EventArgs
  {
    double longitude;
    double latitude;
		float altitudeMetres;

		/// <summary>
		/// Longitude comes before latitude in this constructor.
		/// </summary>
		public CorrectAltitudeEventArgs( double longitude, double latitude, float altitudeMetres )
		{
			this.longitude = longitude;
			this.latitude = latitude;
			this.altitudeMetres = altitudeMetres;
		}

    /// <summary>
    /// The longitude of the position to correct, in degrees.
    /// </summary>
    public double Longitude { get { return longitude; } }

    /// <summary>
    /// The latitude of the position to correct, in degrees.
    /// </summary>
    public double Latitude { get { return latitude; } }

		/// <summary>
		/// The altitude to be corrected, in metres.
		/// </summary>
    public float AltitudeMetres { get { return altitudeMetres; } set { altitudeMetres = value; } }
  }

}
