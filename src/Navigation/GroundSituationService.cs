using System;
using Garvelix.Aviation;
using Garvelix.CFSupport;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Maintains details of ground aspects of the aircraft situation, such as what runway it is at,
	/// if any.
	/// </summary>
	internal class GroundSituationService
	{
		#region Private variables

		private SituationService situationService;
		private NavigationData navigationData;

		private bool coarseTracking;
		private bool fineTracking;

		/// <summary>
		/// Set on a change of nearest airfield and only cleared with it, so null whenever the
		/// airfield is null.
		/// </summary>
		private Aerodrome nearestAirfield;
		private RunwayEnd nearestRunway;

		#endregion

		#region Construction, events

		/// <summary>
		/// Initialises a new ground situation service based on the given navigation services.
		/// </summary>
		public GroundSituationService(SituationService situationService, NavigationData navigationData)
		{
			this.situationService = situationService;
			this.navigationData = navigationData;

			situationService.SituationChanged += OnSituationChanged;

		}

		/// <summary>
		/// Raised when part of the ground situation changes, such as the nearest airfield.
		/// </summary>
		public event EventHandler GroundSituationChanged;

		/// <summary>
		/// Raises the GroundSituationChanged event.
		/// </summary>
		protected virtual void OnGroundSituationChanged(EventArgs e)
		{
			if (GroundSituationChanged != null)
			{
				GroundSituationChanged(this, e);
			}
		}

		/// <summary>
		/// Stopping turns on coarse tracking at the 0.5 monitor; any other situation turns it off.
		/// Fine tracking is driven separately by whether an airfield is near.
		/// </summary>
		private void OnSituationChanged(object sender, EventArgs e)
		{
			// track coarsely whilst stopped
			CoarseTracking = situationService.Situation == FlightSituation.Stopped;
		}

		#endregion

		#region Checking nearest airfield

		/// <summary>
		/// Gets a value indicating whether the controller should perform coarse nearest-airfield tracking.
		/// </summary>
		private bool CoarseTracking
		{
			get
			{
				return coarseTracking;
			}
			set
			{
				// The guard keeps the handler from being attached twice to the same monitor, which
				// would run the lookup twice per update.
				if (value != coarseTracking)
				{
					coarseTracking = value;

					if (coarseTracking)
					{
						navigationData.GetPositionMonitor(0.5).ValueChanged += OnPositionChanged;
					}
					else
					{
						navigationData.GetPositionMonitor(0.5).ValueChanged -= OnPositionChanged;
					}

					// run this now as well, since we may have missed a coarse update
					OnPositionChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the controller should perform fine nearest-airfield tracking.
		/// </summary>
		private bool FineTracking
		{
			get
			{
				return fineTracking;
			}
			// Fine tracking listens to every raw position update rather than the 0.5 monitor, so
			// the runway follows the aircraft closely while an airfield is near.
			set
			{
				if (value != fineTracking)
				{
					fineTracking = value;

					if (fineTracking)
					{
						navigationData.PositionSource.ValueChanged += OnPositionChanged;
					}
					else
					{
						navigationData.PositionSource.ValueChanged -= OnPositionChanged;
					}
				}
			}
		}

		/// <summary>
		/// Gets the nearest airfield, or null.
		/// </summary>
		public Aerodrome NearestAirfield
		{
			get
			{
				return nearestAirfield;
			}
		}

		/// <summary>
		/// Gets the most closely aligned runway (with its heading) of the nearest airfield.
		/// </summary>
		public RunwayEnd NearestRunway
		{
			get
			{
				return nearestRunway;
			}
		}

		/// <summary>
		/// Determines the nearest airfield and runway for the current position.
		/// </summary>
		private void OnPositionChanged(object sender, EventArgs e)
		{
			RunwayEnd bestRunway;
			Aerodrome airfield = situationService.GetAirfield(out bestRunway);

			SetNearestAirfield(airfield, bestRunway);
		}

		/// <summary>
		/// Sets the nearest airfield and runway, raising GroundSituationChanged if either has changed.
		/// </summary>
		private void SetNearestAirfield(Aerodrome airfield, RunwayEnd runway)
		{
			// A new airfield always replaces the runway too, so a runway never outlives its
			// airfield. Fine tracking is switched on or off here, so it is only active while some
			// airfield is nearest.
			if (airfield != nearestAirfield)
			{
				nearestAirfield = airfield;
				nearestRunway = runway;
				FineTracking = nearestAirfield != null;

				OnGroundSituationChanged(EventArgs.Empty);
			}
			else if (runway != nearestRunway)
			{
				nearestRunway = runway;
				OnGroundSituationChanged(EventArgs.Empty);
			}
		}

		#endregion
	}
}
