using System;
using Garvelix.Mapping;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// The state the program was last left in: where the map was, the GPS port and whether it was
	/// running, the screen orientation and the extra map font size. Saved with the other settings
	/// so that the next start carries on from there.
	/// </summary>
	public class LastDisplayOptions
	{
		private EarthPosition lastMapCentrePosition = EarthPosition.Unknown;
		private double lastMapScale = 500000;
		private float extraFontSize;

		private bool autoStartGps;
		private bool useNativeGps;
		private string gpsPort = "COM1";
		private int gpsBaudRate = 9600;

		private bool landscape;

		/// <summary>
		/// Raised when a setting that changes how the map is drawn (the extra font size) changes.
		/// </summary>
		public event EventHandler RenderingChanged;

		public LastDisplayOptions()
		{
		}

		/// <summary>
		/// Unknown until the map has been shown once, and then the map keeps its own centre.
		/// </summary>
		public EarthPosition LastMapCentrePosition
		{
			get { return this.lastMapCentrePosition; }
			set { this.lastMapCentrePosition = value; }
		}

		public double LastMapScale
		{
			get { return this.lastMapScale; }
			set { this.lastMapScale = value; }
		}

		/// <summary>
		/// Points added to the map's label sizes: 0, 1 or 2, as chosen in the options window.
		/// </summary>
		public float ExtraFontSize
		{
			get { return this.extraFontSize; }
			set
			{
				if (value != this.extraFontSize)
				{
					this.extraFontSize = value;
					EventHandler handler = this.RenderingChanged;
					if (handler != null)
						handler(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Whether the GPS was open when the program last closed; it is then opened at start.
		/// </summary>
		public bool AutoStartGps
		{
			get { return this.autoStartGps; }
			set { this.autoStartGps = value; }
		}

		/// <summary>
		/// Reads the GPS from the serial port rather than through the device's GPS library.
		/// </summary>
		public bool UseNativeGps
		{
			get { return this.useNativeGps; }
			set { this.useNativeGps = value; }
		}

		public string GpsPort
		{
			get { return this.gpsPort; }
			set { this.gpsPort = value; }
		}

		public int GpsBaudRate
		{
			get { return this.gpsBaudRate; }
			set { this.gpsBaudRate = value; }
		}

		/// <summary>
		/// Whether the screen was turned to landscape, so that the program can turn it back.
		/// </summary>
		public bool Landscape
		{
			get { return this.landscape; }
			set { this.landscape = value; }
		}
	}
}
