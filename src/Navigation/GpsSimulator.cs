using System;
using System.Collections.Generic;
using Garvelix.Mapping;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.Briefing;

namespace Garvelix.PelroZo.Navigation
{
  /// <summary>
  /// A GPS that emits fake positions, as supplied by its calling application. The position can be controlled by AircraftSimulator.
  /// </summary>
  class GpsSimulator : IGpsProvider
  {
    public event EventHandler<PositionChangedEventArgs> PositionChanged;
    public event EventHandler ConnectionLost;
    private OtherAircraftService otherAircraftService;
    private TerrainElevationProvider terrainElevation;
    private AircraftSimulator aircraft;
    private List<AircraftSimulator> otherAircraft;
    /// <summary>
    /// Incremented on every spawn and never reused, so tags stay unique even after removals.
    /// </summary>
    private int otherAircraftSeed;

    public GpsSimulator( OtherAircraftService otherAircraftService, TerrainElevationProvider terrainElevation, AtmosphericModelManager atmosphere, EarthPosition startPosition, float altitude, float speed, float heading )
    {
			this.otherAircraftService = otherAircraftService;
			this.terrainElevation = terrainElevation;
			otherAircraft = new List<AircraftSimulator>();
      // The tracked aircraft gets the atmosphere for wind. Spawned traffic is built with null
      // instead.
      aircraft = new AircraftSimulator( terrainElevation, atmosphere, startPosition, altitude, speed, heading );
      aircraft.PositionChanged += OnSimulatedAircraftPositionChanged;
    }

		/// <summary>
		/// Instantly removes a simulated aircraft from the simulation, stopping it at once.
		/// </summary>
		/// <param name="aircraft">the aircraft to remove</param>
		public void RemoveSimulatedAircraft(AircraftSimulator aircraft)
		{
			if (otherAircraft.Contains(aircraft))
				otherAircraft.Remove(aircraft);
		}

		/// <summary>
		/// Returns the simulated aircraft with the given unique identifier, created with the Tag property, or null
		/// if no such aircraft is found.
		/// </summary>
		/// <param name="uniqueIdentifier">the unique identifier to search for.</param>
		/// <returns>the simulated aircraft, or null if there isn't one with an appropriate tag.</returns>
		public AircraftSimulator FindSimulatedAircraft(string uniqueIdentifier)
		{
			foreach (AircraftSimulator sim in otherAircraft )
				if ( (string)sim.Tag == uniqueIdentifier )
					return sim;
			
			return null;
		}

		/// <summary>
		/// Creates a new aircraft, without control logic, at a given position and altitude, and supplies it to the simulator, returning it
		/// for further manipulation.
		/// </summary>
		/// <returns>an aircraft simulation object you can manipulate</returns>
		public AircraftSimulator SpawnOtherAircraft( EarthPosition position, float altitude )
		{
			// Traffic starts at speed 100 on heading 0.
			AircraftSimulator sim = new AircraftSimulator( terrainElevation, null, position, altitude, 100, 0 );
			// A new Random is created on each call. Calls close together can share a time-based
			// seed and get the same symbol. Next(7) gives 0–6.
			sim.SymbolType = (AircraftSymbolType)new Random().Next( 7 );
			otherAircraftSeed++;
			// The tag doubles as the unique identifier used by FindSimulatedAircraft and by
			// sightings.
			sim.Tag = "SKD" + otherAircraftSeed.ToString();
			otherAircraft.Add( sim );

			return sim;
		}

    /// <summary>
    /// The simulated aircraft.
    /// </summary>
    public AircraftSimulator Aircraft { get { return aircraft; } }

    private void OnSimulatedAircraftPositionChanged( object sender, EventArgs e )
    {
      Velocity gs = aircraft.GetGroundSpeedAndTrack( aircraft.Heading, aircraft.Speed );
			// When the position is unknown, lat/lon are sent as NaN and flagged invalid. Altitude
			// and DOP are always marked valid, and DOP is a fixed 1.0.
			NativeGpsPosition position = new NativeGpsPosition { 
				Latitude = aircraft.Position == EarthPosition.Unknown ? Double.NaN : aircraft.Position.LatitudeInDegrees, LatitudeValid = aircraft.Position != EarthPosition.Unknown,
				Longitude = aircraft.Position == EarthPosition.Unknown ? Double.NaN : aircraft.Position.LongitudeInDegrees, LongitudeValid = aircraft.Position != EarthPosition.Unknown,
				Speed = (float)gs.Speed, SpeedValid = !Double.IsNaN( gs.Speed ),
				Track = (float)gs.Direction, TrackValid = !Double.IsNaN( gs.Direction ),
				AltitudeMetres = aircraft.Altitude * 0.3048f, AltitudeValid = true,
				DateTime = DateTime.UtcNow, DateTimeValid = true,
				HorizontalDilutionOfPrecision = 1.0f, HorizontalDilutionOfPrecisionValid = true,
				VerticalDilutionOfPrecision = 1.0f, VerticalDilutionOfPrecisionValid = true,
				PositionDilutionOfPrecision = 1.0f, PositionDilutionOfPrecisionValid = true
			};
      OnPositionChanged( new PositionChangedEventArgs( position ) );
    }

    #region IDirectionSource Members

    public string NoLocationMessage
    {
      // The simulator always has a position, so there is no "no fix" message.
      get { return String.Empty; }
    }

    public void DispatchOtherAircraftData() 
		{
			// Sightings are grouped between BeginChanges and EndChanges so observers see one
			// batch.
			otherAircraftService.BeginChanges();
			foreach (AircraftSimulator sim in otherAircraft)
			{
				// Moves each aircraft on by 1000, matching the one-second timer that calls this.
				sim.Advance( 1000 );

				Velocity gs = sim.GetGroundSpeedAndTrack( sim.Heading, sim.Speed );
				OtherAircraftSighting sighting = new OtherAircraftSighting( (string)sim.Tag, sim.SymbolType, sim.Position, sim.Altitude, (float)gs.Direction, (float)gs.Speed, sim.VerticalSpeedFpm, (string)sim.Tag, AircraftThreatType.Unspecified );
				otherAircraftService.ReportOtherAircraftSighting( sighting );
			}
			otherAircraftService.EndChanges();
		}

    public void OneSecondTimer()
		{
			DispatchOtherAircraftData();
		}
			public void DispatchOtherData() { }

    protected virtual void OnPositionChanged( PositionChangedEventArgs e )
    {
      if ( PositionChanged != null )
        PositionChanged( this, e );
    }

    #endregion

    #region IGpsProvider Members

    public bool SuspendUpdates
    {
      get { return aircraft.SuspendUpdates; }
      set { aircraft.SuspendUpdates = value; }
    }

    #endregion

    #region IDisposable Members

    public void Close()
    {
      // Close can be called more than once. After it, IsOpen is false, and any later use of
      // Aircraft sees null.
      if ( aircraft != null )
      {
        aircraft.Stop();
        aircraft = null;
      }
    }

    #endregion

    #region IGpsProvider Members


    public bool IsOpen
    {
      get { return aircraft != null; }
    }

    #endregion
  }
}
