/*
 * Penetration calculation parameters built from a flight log: the route is the chain of rhumb
 * lines joining the recorded positions, and altitude at a distance along it is read from the log.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Analysis
{
  internal class LogAnalysisParameters : PenetrationCalculationParameters
  {
    private FlightLog flightLog;

    public LogAnalysisParameters ( FlightLog flightLog , DataManager dataManager )
      : base ( GetFlightLogRoutes ( flightLog ) , dataManager.AirspaceManager , dataManager , null )
    {
      this.flightLog = flightLog;
      GetAltitude = new GetAltitudeDelegate ( this.GetAltitudeBasedOnFlightLog );
    }

    private static RhumbLine [ ] GetFlightLogRoutes ( FlightLog flightLog )
    {
      // First one should not be a duplicate
      List<EarthPosition> points = new List<EarthPosition> ( flightLog.Snapshots.Count );
      // Positions at zero great-circle distance from the previous snapshot are skipped, so no
      // rhumb line has identical ends; N kept positions give N-1 segments.
      points.Add ( flightLog.Snapshots [ 0 ].Position );
      for ( int a = 1 ; a < flightLog.Snapshots.Count ; a++ )
      {
        if ( GreatCircle.CalculateDistance ( flightLog.Snapshots [ a - 1 ].Position ,
          flightLog.Snapshots [ a ].Position ) > 0 )
        {
          points.Add ( flightLog.Snapshots [ a ].Position );
        }
      }
      EarthPosition [ ] positions = points.ToArray ( );
      EarthPosition [ ] pathPositions = positions;
      RhumbLine [ ] routes = new RhumbLine [ pathPositions.Length - 1 ];
      for ( int a = 0 ; a < pathPositions.Length - 1 ; a++ )
      {
        routes [ a ] = new RhumbLine ( pathPositions [ a ] , pathPositions [ a + 1 ] );
      }
      return routes;
    }

    private float GetAltitudeBasedOnFlightLog ( PenetrationCalculationParameters parameters ,
      EarthPosition position , double distance )
    {
      double altitude = this.flightLog.GetAltitudeSnapshot ( distance );
      // Where the log has no altitude, reported as NaN, zero is used instead.
      if ( Double.IsNaN ( altitude ) )
      {
        altitude = 0;
      }
      return ( float ) altitude;
    }
  }
}
