using System;
using Garvelix.PelroZo.Navigation;
using Garvelix.Aviation.Managers;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Keeps track of the glide paths available from the current position.
	/// </summary>
	class GlideSafe
	{
		public event EventHandler GlideProjectionChanged;

		private NavigationData navigationData;
		private TerrainElevationProvider terrainData;
		private AtmosphericModelManager atmosphericModel;
		private Trip trip;
		private GlideSafeOptions options;

		private GlideProjection[] glideProjection;

		public GlideSafe( NavigationData navigationData, TerrainElevationProvider terrainData, AtmosphericModelManager atmosphericModel, Trip trip, GlideSafeOptions options )
		{
			this.navigationData = navigationData;
			this.terrainData = terrainData;
			this.atmosphericModel = atmosphericModel;
			this.trip = trip;
			this.options = options;

			trip.AircraftChanged += OnDependentItemChanged;
			// Recalculated after a 1.0 position change or a 200 altitude change, and on aircraft,
			// forecast or option changes.
			navigationData.GetPositionMonitor( 1.0 ).ValueChanged += OnDependentItemChanged;
			navigationData.GetAltitudeMonitor( 200 ).ValueChanged += OnDependentItemChanged;
			atmosphericModel.ForecastDataChanged += OnDependentItemChanged;
			options.OptionsChanged += OnDependentItemChanged;
		}

		protected virtual void OnGlideProjectionChanged( EventArgs e )
		{
			if ( GlideProjectionChanged != null )
				GlideProjectionChanged( this, e );
		}

		/// <summary>
		/// The current glide projection. Provides a set of potential outbound glides from the current position that can be examined
		/// for glideability by the caller. Null when unknown.
		/// 
		/// Will always contain exactly 36 items. It starts pointing directly north and goes around going 10 degrees clockwise on
		/// each projection, ending at 350 degrees. So the N position is zero, E is 9, S is 18 and W is 27.
		/// </summary>
		public GlideProjection[] GlideProjection
		{
			get { return glideProjection; }
			set
			{
				// Each calculation builds a new array, so the reference check raises the event
				// whenever a result is computed.
				if ( value != glideProjection )
				{
					glideProjection = value;
					OnGlideProjectionChanged( EventArgs.Empty );
				}
			}
		}

		/// <summary>
		/// Respond to a dependent item, one of the settings of this object, having changed.
		/// </summary>
		private void OnDependentItemChanged( object sender, EventArgs e )
		{
			Calculate();
		}

		/// <summary>
		/// Calculate the glide path.
		/// </summary>
		private void Calculate()
		{
			// if switched off, or there's no position, no altitude, or an altitude that's at or below the local terrain height, do not perform a calculation
			if ( options.Mode == GlideSafeMode.Off || navigationData.Position == EarthPosition.Unknown ||
				Single.IsNaN( navigationData.Altitude ) || navigationData.Altitude <= GetPreciseElevationFeet( navigationData.Position ) )
			{
				GlideProjection = null;
				return;
			}

			// If we only glide safe when over water, and we are currently over land, bale out.
			if ( options.Mode == GlideSafeMode.WhenOverWater && GetPreciseElevationFeet( navigationData.Position ) > 0 )
			{
				GlideProjection = null;
				return;
			}


			// prepare for wind by creating a cache of winds at 1000 foot levels, using zero where no wind is known

			Velocity[] windCache = new Velocity[ (int)Math.Ceiling( (double)navigationData.Altitude / 1000.0f ) + 1 ];
			for ( int i = 0; i < windCache.Length; i++ )
			{
				windCache[ i ] = atmosphericModel.GetWind( DateTime.UtcNow, navigationData.Position, new VerticalPosition( i * 1000 ) );
				if ( windCache[ i ] == Velocity.Invalid )
					windCache[ i ] = new Velocity( 0, 0 );
			}

			// 36 rays at 10° steps. Index i holds bearing i*10.
			GlideProjection[] glideProjection = new GlideProjection[36];
			int j = 0;
			for ( int i = 0; i < 360; i += 10 )
			{
				glideProjection[ j++ ] = RunCalculation( navigationData.Position, navigationData.Altitude, i, windCache );
			}

			this.GlideProjection = glideProjection;
		}

		private float GetPreciseElevationFeet( EarthPosition position )
		{
			float f = terrainData.GetPreciseElevationFeet( position );
			// Unknown terrain is treated as sea level, which keeps NaN out of the comparisons.
			if ( Single.IsNaN( f ) ) f = 0f;
			return f;
		}

		/// <summary>
		/// Perform a single glide path calculation, starting in an initial position and altitude, using
		/// an initial bearing.
		/// </summary>
		private GlideProjection RunCalculation( EarthPosition initialPosition, float initialAltitude, double initialBearing, Velocity[] windCache )
		{
			EarthPosition position = initialPosition;
			float altitude = initialAltitude;
			// as long as we are still above the terrain, keep going forward in steps of half a minute of gliding
			while ( altitude > GetPreciseElevationFeet( position ) )
			{
				// use the wind at the nearest cached level
				Velocity wind = windCache[ Math.Min( Math.Max( (int)Math.Round( altitude / 1000 ), 0 ), windCache.Length - 1 )];

				// calculate the actual speed and direction that we will actually encounter as a result of being in a wind field, for the glide airspeed.	

				double uncorrectedAirspeed = trip.Aircraft.GlideAirspeed;
				Velocity glidePath = Velocity.FindTrackAndGroundspeed( wind, initialBearing, uncorrectedAirspeed );

				// Knots / 60 is nm per minute, and halving that gives the distance of one
				// half-minute step. For example, 70 kt gives 70/60/2 ≈ 0.583 nm.
				double uncorrectedAirspeedInNauticalMilesPerSecond = uncorrectedAirspeed / 60 * (1.0 / 2.0);
				double correctedAirspeedInNauticalMilesPerSecond = glidePath.Speed / 60 * (1.0 / 2.0);

				EarthPosition newPosition = GreatCircle.CalculatePosition( position, glidePath.Direction, correctedAirspeedInNauticalMilesPerSecond );
				// Height lost is air distance / glide ratio, converted with 6076.1157 ft per nm.
				// For example, 0.583 nm at a ratio of 10 loses about 354 ft.
				float newAltitude = altitude - (float)uncorrectedAirspeedInNauticalMilesPerSecond / (float)trip.Aircraft.GlideRatio * 6076.1157f;
				if ( newAltitude < GetPreciseElevationFeet( newPosition ) )
				{
					// bisect the last step to find roughly where the glide meets the terrain
					float min = 0;
					float max = 1.0f;
					EarthPosition closestPos = newPosition;
					float newAltBucket2 = newAltitude;
					// Three halvings narrow the contact point to 1/8 of the last step. Altitude is
					// interpolated linearly along it.
					for ( int i = 0; i < 3; i++ )
					{
						float val = min + ( max - min ) / 2.0f;     // middle
						closestPos = GreatCircle.CalculatePosition( position, glidePath.Direction, correctedAirspeedInNauticalMilesPerSecond * val );
						newAltBucket2 = altitude + ( newAltitude - altitude ) * val;
						if ( newAltBucket2 > GetPreciseElevationFeet( closestPos ) )
							min = val;
						else
							max = val;
					}
					position = closestPos;
					altitude = newAltBucket2;
					break;
				}
				// if at the new altitude we remain above the terrain, the calculation goes another step forward.
				position = newPosition;
				altitude = newAltitude;
			}
			// return our glide summary
			return new GlideProjection( initialBearing, GreatCircle.CalculateHeading( initialPosition, position ), GreatCircle.CalculateDistance( initialPosition, position ) );
		}
	}
}
