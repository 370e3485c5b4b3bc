/*
 * Holds planning and fuel settings on top of BufferedOptions. Each setter first clamps the
 * incoming value into a fixed range, then stores it and calls NotifyPropertyChanged only when the
 * stored value actually differs.
 */
using System;
using System.Linq;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.CFSupport;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.Planning
{
	public class PlanningOptions : BufferedOptions
	{
		EarthPosition homeAirfieldPosition = EarthPosition.Unknown;
		/// <summary>
		/// The default of 500000 lies inside the 50000 to 2000000 range that the setter enforces.
		/// </summary>
		double preferredMapScale = 500000;

		public PlanningOptions()
		{
		}

		public double PreferredMapScale
		{
			get { return preferredMapScale; }
			set
			{
				// Clamping comes before the comparison, so 10000 is stored as 50000 and 3000000 as
				// 2000000. An out-of-range value that clamps to the current scale raises no
				// notification.
				value = Math.Max(value, 50000);
				value = Math.Min(value, 2000000);

				if (value != preferredMapScale)
				{
					preferredMapScale = value;
					NotifyPropertyChanged();
				}
			}
		}

		public EarthPosition HomeAirfieldPosition
		{
			get { return homeAirfieldPosition; }
			set
			{
				// Equality uses EarthPosition's own != operator, so assigning an equal position
				// raises no notification.
				if (value != homeAirfieldPosition)
				{
					homeAirfieldPosition = value;
					NotifyPropertyChanged();
				}
			}
		}
	}

	public class FuelOptions : BufferedOptions
	{
		double avGasPrice = 1.9d;
		double mogasPrice = 1.5d;
		double jetAPrice = 1.1d;
		double ul91price = 1.9d;

		public FuelOptions()
		{
		}

		public double UL91Price
		{
			get { return ul91price; }
			set
			{
				// All four fuel-price setters clamp to between .01 and 100 before comparing, so 0
				// becomes .01 and 250 becomes 100.
				value = Math.Max(value, .01);
				value = Math.Min(value, 100);
				if (value != ul91price)
				{
					ul91price = value;
					NotifyPropertyChanged();
				}
			}
		}

		public double JetAPrice
		{
			get { return jetAPrice; }
			set
			{
				value = Math.Max(value, .01);
				value = Math.Min(value, 100);
				if (value != jetAPrice)
				{
					jetAPrice = value;
					NotifyPropertyChanged();
				}
			}
		}

		public double MogasPrice
		{
			get { return mogasPrice; }
			set
			{
				value = Math.Max(value, .01);
				value = Math.Min(value, 100);
				if (value != mogasPrice)
				{
					mogasPrice = value;
					NotifyPropertyChanged();
				}
			}
		}

		public double AvGasPrice
		{
			get { return avGasPrice; }
			set
			{
				value = Math.Max(value, .01);
				value = Math.Min(value, 100);
				if (value != avGasPrice)
				{
					avGasPrice = value;
					NotifyPropertyChanged();
				}
			}
		}
	}
}
