using System;
using System.Drawing;

using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Plain holder for one radio frequency row on a printed log. No setter validates or raises a
	/// change notification, so callers fill every field they need.
	/// </summary>
	internal class PlogFrequencyDetail
	{
		private string category;
		private Entity navigationAid;
		private double distance;
		private string designation;
		private string callsign;
		private string formattedFrequency;
		private Color color;

		public string Category
		{
			get
			{
				return category;
			}
			set
			{
				category = value;
			}
		}

		public Entity Entity
		{
			get
			{
				return navigationAid;
			}
			set
			{
				navigationAid = value;
			}
		}

		public double Distance
		{
			get
			{
				return distance;
			}
			set
			{
				distance = value;
			}
		}

		public string Designation
		{
			get
			{
				return designation;
			}
			set
			{
				designation = value;
			}
		}

		public string Callsign
		{
			get
			{
				return callsign;
			}
			set
			{
				callsign = value;
			}
		}

		public string FormattedFrequency
		{
			get
			{
				return formattedFrequency;
			}
			set
			{
				formattedFrequency = value;
			}
		}

		public Color Color
		{
			get
			{
				return color;
			}
			set
			{
				color = value;
			}
		}
	}

	/// <summary>
	/// The constructor is private, so instances come only from CreatePlanning or CreateNavigation
	/// and always start from one of the two default sets.
	/// </summary>
	public class PlogColumnOptions : BufferedOptions
	{
		private PlogColumnOptions()
		{
		}

		/// <summary>
		/// Creates a new instance of the <see cref="PlogColumnOptions" /> class with planning defaults.
		/// </summary>
		public static PlogColumnOptions CreatePlanning()
		{
			return new PlogColumnOptions();
		}

		/// <summary>
		/// Creates a new instance of the <see cref="PlogColumnOptions" /> class with navigation defaults.
		/// </summary>
		public static PlogColumnOptions CreateNavigation()
		{
			// Differs from the planning defaults only in these three columns: cruise power and
			// wind are hidden, and ETA/ATA is shown.
			return new PlogColumnOptions() { ShowPlannedCruisePower = false, ShowWind = false, ShowEtaAta = true };
		}

		private bool showMsa = true;
		/// <summary>
		/// Gets or sets a value indicating whether MSA blocks should be included in the flight plan.
		/// </summary>
		public bool ShowMsa
		{
			get { return showMsa; }
			set
			{
				// Notifies only on a real change, so setting a column to its current value raises
				// no OptionsChanged round trip. Every column setter below follows the same rule.
				if (value != this.showMsa)
				{
					this.showMsa = value;
					this.NotifyPropertyChanged();
				}
			}
		}

		private bool showRNav;
		/// <summary>
		/// Gets or sets a value indicating whether the route defined by the waypoints 
		/// should be described as an RNav route or a conventional route.
		/// </summary>
		public bool ShowRNav
		{
			get { return showRNav; }
			set
			{
				if (value != this.showRNav)
				{
					this.showRNav = value;
					this.NotifyPropertyChanged();
				}
			}
		}

		private bool showPlannedCruiseLevel = true;
		/// <summary>
		/// Gets or sets a value indicating whether to include planned cruise level.
		/// </summary>
		public bool ShowPlannedCruiseLevel
		{
			get { return showPlannedCruiseLevel; }
			set
			{
				if (value != this.showPlannedCruiseLevel)
				{
					this.showPlannedCruiseLevel = value;
					this.NotifyPropertyChanged();
				}
			}
		}

		private bool showPlannedCruisePower = true;
		/// <summary>
		/// Gets or sets a value indicating whether to include planned cruise power.
		/// </summary>
		public bool ShowPlannedCruisePower
		{
			get { return showPlannedCruisePower; }
			set
			{
				if (value != this.showPlannedCruisePower)
				{
					this.showPlannedCruisePower = value;
					this.NotifyPropertyChanged();
				}
			}
		}

		private bool showWind = true;
		/// <summary>
		/// Gets or sets a value indicating whether to include wind details.
		/// </summary>
		public bool ShowWind
		{
			get { return showWind; }
			set
			{
				if (value != this.showWind)
				{
					this.showWind = value;
					this.NotifyPropertyChanged();
				}
			}
		}

		private bool showGroundSpeed = true;
		/// <summary>
		/// Gets or sets a value indicating whether to include planned ground speed.
		/// </summary>
		public bool ShowGroundSpeed
		{
			get { return showGroundSpeed; }
			set
			{
				if (value != this.showGroundSpeed)
				{
					this.showGroundSpeed = value;
					this.NotifyPropertyChanged();
				}
			}
		}

		private bool showCumulativeDistance;
		/// <summary>
		/// Gets or sets a value indicating whether to include planned cumulative distance.
		/// </summary>
		public bool ShowCumulativeDistance
		{
			get { return showCumulativeDistance; }
			set
			{
				if (value != this.showCumulativeDistance)
				{
					this.showCumulativeDistance = value;
					this.NotifyPropertyChanged();
				}
			}
		}
			
		private bool showCumulativeTime;
		/// <summary>
		/// Gets or sets a value indicating whether to include planned cumulative flight time.
		/// </summary>
		public bool ShowCumulativeTime
		{
			get { return showCumulativeTime; }
			set
			{
				if (value != this.showCumulativeTime)
				{
					this.showCumulativeTime = value;
					this.NotifyPropertyChanged();
				}
			}
		}

		private bool showPosition;
		/// <summary>
		/// Gets or sets a value indicating whether to include lat/lon.
		/// </summary>
		public bool ShowPosition
		{
			get { return showPosition; }
			set
			{
				if (value != this.showPosition)
				{
					this.showPosition = value;
					this.NotifyPropertyChanged();
				}
			}
		}

		private bool showFuelUsed;
		/// <summary>
		/// Gets or sets a value indicating whether to include planned fuel usage.
		/// </summary>
		public bool ShowFuelUsed
		{
			get { return showFuelUsed; }
			set
			{
				if (value != this.showFuelUsed)
				{
					this.showFuelUsed = value;
					this.NotifyPropertyChanged();
				}
			}
		}

		private bool showFuelRemaining;
		/// <summary>
		/// Gets or sets a value indicating whether to include planned remaining fuel.
		/// </summary>
		public bool ShowFuelRemaining
		{
			get { return showFuelRemaining; }
			set
			{
				if (value != this.showFuelRemaining)
				{
					this.showFuelRemaining = value;
					this.NotifyPropertyChanged();
				}
			}
		}

		private bool showEtaAta;
		/// <summary>
		/// Gets or sets a value indicating whether to use actual times as ATA.
		/// </summary>
		public bool ShowEtaAta
		{
			get { return showEtaAta; }
			set
			{
				if (value != showEtaAta)
				{
					this.showEtaAta = value;
					this.NotifyPropertyChanged();
				}
			}
		}

		private bool showTrueTrack = true;
		/// <summary>
		/// Gets or sets a value indicating whether to include true course.
		/// </summary>
		public bool ShowTrueTrack
		{
			get { return showTrueTrack; }
			set
			{
				if (value != this.showTrueTrack)
				{
					this.showTrueTrack = value;
					this.NotifyPropertyChanged();
				}
			}
		}

		private bool showMagTrack;
		/// <summary>
		/// Gets or sets a value indicating whether to include magnetic course.
		/// </summary>
		public bool ShowMagTrack
		{
			get { return showMagTrack; }
			set
			{
				if (value != this.showMagTrack)
				{
					this.showMagTrack = value;
					this.NotifyPropertyChanged();
				}
			}
		}
	}

	/// <summary>
	/// Holds the options for one generated log. Changes in either column set are forwarded as a
	/// change of this object, so listeners need to subscribe only here.
	/// </summary>
	public class PlogGenerationOptions : BufferedOptions
	{
		private PlogColumnOptions planningColumns;
		private PlogColumnOptions navigationColumns;
		private bool eliminateRedundantRadioServices;
		private string heading;
		private bool showFuelPlan;
		private bool showWindCalculations = true;
		private bool populateEta;
		private bool showFrequencies = true;

		private bool showIntegralAirfieldFrequencies;
		private bool showEnrouteAirfieldFrequencies;
		private bool showPenetratedAirspaceFrequencies;
		private bool showIntegralAirfieldRadioAidFrequencies;
		private bool showEnrouteRadioAidFrequencies;

		public PlogGenerationOptions()
		{
			this.planningColumns = PlogColumnOptions.CreatePlanning();
			// Without this forwarding, toggling a planning column would not mark the generation
			// options as changed.
			this.planningColumns.OptionsChanged += OnColumnOptionsChanged;

			this.navigationColumns = PlogColumnOptions.CreateNavigation();
			this.navigationColumns.OptionsChanged += OnColumnOptionsChanged;

			// These setters never notify, so assigning them during construction raises no event
			// before any listener exists.
			this.Heading = null;
			this.ShowFuelPlan = true;
			this.PopulateEta = false;

			// All five frequency source flags start enabled. Their setters store the value without
			// raising a notification.
			this.ShowIntegralAirfieldFrequencies = true;
			this.ShowEnrouteAirfieldFrequencies = true;
			this.ShowPenetratedAirspaceFrequencies = true;
			this.ShowIntegralAirfieldRadioAidFrequencies = true;
			this.ShowEnrouteRadioAidFrequencies = true;
		}

		private void OnColumnOptionsChanged(object sender, EventArgs e)
		{
			this.NotifyPropertyChanged();
		}

		public PlogColumnOptions PlanningColumns
		{
			get { return this.planningColumns; }
		}

		public PlogColumnOptions NavigationColumns
		{
			get { return this.navigationColumns; }
		}

		/// <summary>
		/// Internal and silent. Changing the heading does not raise a notification on its own.
		/// </summary>
		internal string Heading
		{
			get { return heading; }
			set { heading = value; }
		}

		internal bool ShowFuelPlan
		{
			get { return showFuelPlan; }
			set { showFuelPlan = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show wind calculations.
		/// </summary>
		public bool ShowWindCalculations
		{
			get { return showWindCalculations; }
			set
			{
				if (value != this.showWindCalculations)
				{
					this.showWindCalculations = value;
					this.NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to populate the ETA field.
		/// </summary>
		public bool PopulateEta
		{
			get { return populateEta; }
			// Unlike ShowWindCalculations, this setter never notifies, so a change is seen only by
			// code that reads it afterwards.
			set { populateEta = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show frequencies.
		/// </summary>
		public bool ShowFrequencies
		{
			get { return showFrequencies; }
			set
			{
				if (value != this.showFrequencies)
				{
					this.showFrequencies = value;
					this.NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to eliminate redundant radio service frequencies.
		/// </summary>
		public bool EliminateRedundantRadioServices
		{
			get { return eliminateRedundantRadioServices; }
			set
			{
				if (value != this.eliminateRedundantRadioServices)
				{
					this.eliminateRedundantRadioServices = value;
					this.NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show integral airfield frequencies.
		/// </summary>
		public bool ShowIntegralAirfieldFrequencies
		{
			get { return showIntegralAirfieldFrequencies; }
			set { showIntegralAirfieldFrequencies = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show enroute airfield frequencies.
		/// </summary>
		public bool ShowEnrouteAirfieldFrequencies
		{
			get { return showEnrouteAirfieldFrequencies; }
			set { showEnrouteAirfieldFrequencies = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show penetrated airspace frequencies.
		/// </summary>
		public bool ShowPenetratedAirspaceFrequencies
		{
			get { return showPenetratedAirspaceFrequencies; }
			set { showPenetratedAirspaceFrequencies = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show integral airfield radio aid frequencies.
		/// </summary>
		public bool ShowIntegralAirfieldRadioAidFrequencies
		{
			get { return showIntegralAirfieldRadioAidFrequencies; }
			set { showIntegralAirfieldRadioAidFrequencies = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show enroute radio aid frequencies.
		/// </summary>
		public bool ShowEnrouteRadioAidFrequencies
		{
			get { return showEnrouteRadioAidFrequencies; }
			set { showEnrouteRadioAidFrequencies = value; }
		}
	}
}
