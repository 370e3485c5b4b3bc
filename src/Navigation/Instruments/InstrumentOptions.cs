/*
 * Holds display settings for the instruments: visibility flags, track display type, direction
 * indicator style, vertical runway guidance, font scaling and the enroute look-ahead. Most setters
 * store only real changes and then call NotifyPropertyChanged; EnrouteFeaturesShowMinutesAhead
 * clamps and stores without that call. The HSI reads TrackDisplayType, EnableVerticalIls and the
 * heading font.
 */
using System;
using System.Drawing;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Navigation.Instruments
{
	public class InstrumentOptions : BufferedOptions
	{
		bool showGroundspeed = true,
			showAltitude = true,
			showDistanceNext = true,
			showTimeNext = true,
			showTrack = true,
			showWind = false,
			showEnrouteFeatures = true,
			showDirectionIndicator = true;

		/// <summary>
		/// Off by default; the HSI computes vertical deviation only while this is on.
		/// </summary>
		bool enableVerticalIls = false;

		TrackDisplayType trackDisplayType;
		DirectionIndicatorDisplayStyle diDisplayStyle;

		int enrouteFeatureShowMinutesAhead = 8;

		float fontSizeMultiplier = 1.0f;

		public InstrumentOptions()
		{
			// Overrides the true initializer, so ShowTrack starts false.
			showTrack = false;
		}

		/// <summary>
		/// Fixed at 1 and not settable.
		/// </summary>
		public int LeftRightPadding { get { return 1; } }
		public int TopBottomPadding { get { return 1; } }

		/// <summary>
		/// The caller owns the returned font and must dispose it, as the HSI does with using.
		/// </summary>
		public Font CreateHeadingFont()
		{
			return new Font("Tahoma",
							FontSizing.ScaleFontSize(7f) * FontSizeMultiplier, FontStyle.Regular);
		}

		public Font CreateDataFont()
		{
			return new Font("Tahoma",
							FontSizing.ScaleFontSize(11f) * FontSizeMultiplier, FontStyle.Regular);
		}

		/// <summary>
		/// Clamped to 0.8 to 1.5 before the comparison, so setting 2.0 stores 1.5, and setting 2.0
		/// again raises no notification.
		/// </summary>
		public float FontSizeMultiplier { get { return fontSizeMultiplier; } set { value = Math.Max(value, 0.8f); value = Math.Min(value, 1.5f); if (value != fontSizeMultiplier) { fontSizeMultiplier = value; NotifyPropertyChanged(); } } }



		[NoCloud]
		public bool ShowWind { get { return showWind; } set { if (value != showWind) { showWind = value; NotifyPropertyChanged(); } } }

		public bool EnableVerticalIls { get { return enableVerticalIls; } set { if (value != enableVerticalIls) { enableVerticalIls = value; NotifyPropertyChanged(); } } }

		public TrackDisplayType TrackDisplayType { get { return trackDisplayType; } set { if (value != trackDisplayType) { trackDisplayType = value; NotifyPropertyChanged(); } } }

		/// <summary>
		/// Clamped to 5 to 15 minutes, so 20 becomes 15; this setter does not call
		/// NotifyPropertyChanged.
		/// </summary>
		public int EnrouteFeaturesShowMinutesAhead { get { return enrouteFeatureShowMinutesAhead; } set { value = Math.Max(value, 5); value = Math.Min(value, 15); if (value != enrouteFeatureShowMinutesAhead) { enrouteFeatureShowMinutesAhead = value; } } }
		public DirectionIndicatorDisplayStyle DirectionIndicatorDisplayStyle { get { return diDisplayStyle; } set { if (value != diDisplayStyle) { diDisplayStyle = value; NotifyPropertyChanged(); } } }

		public bool ShowDirectionIndicator { get { return showDirectionIndicator; } set { if (value != showDirectionIndicator) { showDirectionIndicator = value; NotifyPropertyChanged(); } } }
		public bool ShowEnrouteFeatures { get { return showEnrouteFeatures; } set { if (value != showEnrouteFeatures) { showEnrouteFeatures = value; NotifyPropertyChanged(); } } }

		[NoCloud]
		public bool ShowGroundspeed { get { return showGroundspeed; } set { if (value != showGroundspeed) { showGroundspeed = value; NotifyPropertyChanged(); } } }

		[NoCloud]
		public bool ShowAltitude { get { return showAltitude; } set { if (value != showAltitude) { showAltitude = value; NotifyPropertyChanged(); } } }

		[NoCloud]
		public bool ShowDistanceNext { get { return showDistanceNext; } set { if (value != showDistanceNext) { showDistanceNext = value; NotifyPropertyChanged(); } } }

		[NoCloud]
		public bool ShowTimeNext { get { return showTimeNext; } set { if (value != showTimeNext) { showTimeNext = value; NotifyPropertyChanged(); } } }

		[NoCloud]
		public bool ShowTrack { get { return showTrack; } set { if (value != showTrack) { showTrack = value; NotifyPropertyChanged(); } } }
	}
}
