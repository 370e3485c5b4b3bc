/*
 * Shows the navigation heading value as a track reading, true or magnetic according to the
 * instrument options, and recomputes it on heading, position and option changes.
 */
using System;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
namespace Garvelix.PelroZo.Navigation.Instruments
{
	class TrackInstrument : SimpleInstrumentBase
	{
		private const string TrackText = "TRK";

		private NavigationData navigationData;
		private MagneticDeclination magneticDeclination;
		private InstrumentOptions instrumentOptions;

		/// <summary>
		/// Creates a new instance of TrackInstrument.
		/// </summary>
		/// <param name="navigationData">
		/// The navigation data for the current aircraft.
		/// </param>
		/// <param name="magneticDeclination">
		/// The current magnetic declination for the current aircraft.
		/// </param>
		/// <param name="instrumentOptions">
		/// The instrument options manager for the parent view.
		/// </param>
		public TrackInstrument(
			NavigationData navigationData,
			MagneticDeclination magneticDeclination,
			InstrumentOptions instrumentOptions) : base(instrumentOptions, TrackText + " M", "999")
		{
			this.navigationData = navigationData;
			this.magneticDeclination = magneticDeclination;
			this.instrumentOptions = instrumentOptions;

			// Position matters only in magnetic mode, where declination depends on location.
			// Dispose passes the same arguments, 1 and 10, to detach from the same monitors.
			navigationData.GetHeadingMonitor(1f).ValueChanged += OnDependentItemChanged;
			navigationData.GetPositionMonitor(10d).ValueChanged += OnDependentItemChanged;
			instrumentOptions.OptionsChanged += OnDependentItemChanged;

			SetText();
		}

		/// <summary>
		/// Disposing...
		/// </summary>
		public override void Dispose()
		{
			navigationData.GetHeadingMonitor(1f).ValueChanged -= OnDependentItemChanged;
			navigationData.GetPositionMonitor(10d).ValueChanged -= OnDependentItemChanged;
			instrumentOptions.OptionsChanged -= OnDependentItemChanged;

			base.Dispose();
		}

		private void OnDependentItemChanged(object sender, EventArgs e)
		{
			SetText();
		}

		private void SetText()
		{
			// The label is rebuilt on every update so it follows the option, reading "TRK M" or
			// "TRK T".
			HeadingText = TrackText + " " + (instrumentOptions.TrackDisplayType == TrackDisplayType.DegreesMagnetic ? "M" : "T");

			string text = string.Empty;
			// A NaN heading, an unknown position in magnetic mode, or a NaN declination each leave
			// the reading blank.
			if (!float.IsNaN(navigationData.Heading))
			{
                    if (instrumentOptions.TrackDisplayType == TrackDisplayType.DegreesMagnetic)
                    {
                        if (navigationData.Position != EarthPosition.Unknown)
                        {
                            MagneticDeclinationWarning mdw;
                            // Declination is evaluated for the local time, the current position
                            // and altitude 0, then subtracted. For example, 100 with a declination
                            // of 5 reads 95.
                            float magneticVariation = magneticDeclination.CalculateDeclination(DateTime.Now, (float)navigationData.Position.LatitudeInDegrees, (float)navigationData.Position.LongitudeInDegrees, 0, out mdw);
                            if (!float.IsNaN(magneticVariation))
                            {
                                text = FormattingOptions.Default.FormatAngle(navigationData.Heading - magneticVariation, false);
                            }
                        }
                    }

                    else
                    {
                        text = FormattingOptions.Default.FormatAngle(navigationData.Heading, false);
                    }
			}
			ReadingText = text;
		}
	}
}
