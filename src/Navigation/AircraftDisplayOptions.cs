/*
 * Holds how the aircraft symbol is drawn and followed on the map. Each setter stores a value and
 * calls NotifyPropertyChanged only when the value differs, so assigning the current value raises
 * nothing. Symbol size is stored only in millimetres; the inches property converts to and from it.
 */
using System;
using System.Drawing;

using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Navigation
{
	public class AircraftDisplayOptions : BufferedOptions
	{
		AircraftSymbolType symbolType;
		float symbolSizeMM;

		MapFollowMode mapFollowMode;
		bool followEnabled;

		TrajectoryDisplayType trajectoryDisplay = TrajectoryDisplayType.TimeAhead;
		bool solidFill = true;
		Color outlineColor = ColorUtility.FromArgb(0x00, 0x00, 0x00);
		Color fillColor = ColorUtility.FromArgb(0xFF, 0xFF, 0x00);

		internal RectangleF ShadowDetails = new RectangleF(2, 2, 6, 6);
		internal Color ShadowColor = ColorUtility.FromArgb(64, 64, 64);

		public AircraftDisplayOptions()
		{
			// Goes through the millimetre setter: 0.5 × 25.4 = 12.7, rounded to 13 mm. Because
			// symbolSizeMM starts at 0, this also raises a change notification.
			this.SymbolSizeInches = 0.5f;
		}

		public AircraftSymbolType SymbolType
		{
			get
			{
				return symbolType;
			}
			set
			{
				if (value != symbolType)
				{
					symbolType = value;
					NotifyPropertyChanged();
				}
			}
		}

		public Color OutlineColor
		{
			get
			{
				return outlineColor;
			}
			set
			{
				if (value != outlineColor)
				{
					outlineColor = value;
					NotifyPropertyChanged();
				}
			}
		}

		public Color FillColor
		{
			get
			{
				return fillColor;
			}
			set
			{
				if (value != fillColor)
				{
					fillColor = value;
					NotifyPropertyChanged();
				}
			}
		}

		public bool SolidFill
		{
			get
			{
				return solidFill;
			}
			set
			{
				if (value != solidFill)
				{
					solidFill = value;
					NotifyPropertyChanged();
				}
			}
		}

		public bool FollowEnabled
		{
			get
			{
				return followEnabled;
			}
			set
			{
				if (value != followEnabled)
				{
					followEnabled = value;
					NotifyPropertyChanged();
				}
			}
		}

		public MapFollowMode MapFollowMode
		{
			get
			{
				return mapFollowMode;
			}
			set
			{
				if (value != mapFollowMode)
				{
					mapFollowMode = value;
					NotifyPropertyChanged();
				}
			}
		}

		public TrajectoryDisplayType TrajectoryDisplay
		{
			get
			{
				return trajectoryDisplay;
			}
			set
			{
				if (value != trajectoryDisplay)
				{
					trajectoryDisplay = value;
					NotifyPropertyChanged();
				}
			}
		}

		[NoCloud]
		public float SymbolSizeMM
		{
			get
			{
				return symbolSizeMM;
			}
			set
			{
				// Clamps to 2..50 before rounding to whole millimetres, so 60 becomes 50 and 12.7
				// becomes 13. The comparison runs on the adjusted value, so two inputs that round
				// alike notify once.
				value = Math.Max(value, 2);
				value = Math.Min(value, 50);
				value = (float)Math.Round(value);
				if (value != symbolSizeMM)
				{
					symbolSizeMM = value;
					NotifyPropertyChanged();
				}
			}
		}

		[Obsolete]
		public float SymbolSizeInches
		{
			get
			{
				// Returns the rounded stored size, so after setting 0.5 inches this reads 13 /
				// 25.4 ≈ 0.512, not 0.5.
				return symbolSizeMM/25.4f;
			}
			set
			{
				SymbolSizeMM = value*25.4f;
			}
		}

		/// <summary>
		/// A fixed value with no setter, so it never raises a change notification.
		/// </summary>
		public float UpdateHeadingChangeDegrees { get { return 30; }}
	}
}
