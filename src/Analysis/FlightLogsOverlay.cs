/*
 * Draws each displayed flight log as its recorded track, and optionally an aircraft marker at an
 * inspected distance along one log. GetGeometryParts builds the track parts for each log and
 * caches them until the map scale changes or the log is removed, so redraws at a steady zoom reuse
 * simplified lines. The track splits wherever recording paused for 30 seconds or more, and those
 * gaps are drawn as dotted red links over the solid segments. Add, remove and inspection calls
 * only change state and request a redraw; Draw paints later.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Analysis
{
  internal class FlightLogsOverlay : MapOverlay
  {
    private AircraftDisplayOptions aircraftOptions;
    private List < FlightLog > flightLogs;
    /// <summary>
    /// Parts are valid only for the scale in cachedPixelsPerMile, because their simplification
    /// precision depends on it.
    /// </summary>
    private Dictionary < FlightLog , FlightLogLateralGeometryPart [ ] > geometries;
    private double cachedPixelsPerMile;
    private FlightLog inspectionLog;
    /// <summary>
    /// Distance along inspectionLog for the marker; NaN once inspection is cleared.
    /// </summary>
    private double inspectionDistance;

    public FlightLogsOverlay ( AircraftDisplayOptions aircraftOptions )
    {
      this.aircraftOptions = aircraftOptions;
      this.Layer = 29;
      this.flightLogs = new List < FlightLog > ( );
      this.geometries = new Dictionary < FlightLog , FlightLogLateralGeometryPart [ ] > ( );
    }

    public void ShowInspection ( FlightLog inspectionLog , double inspectionDistance )
    {
      this.inspectionLog = inspectionLog;
      this.inspectionDistance = inspectionDistance;
      this.RequestRedraw ( );
      FlightLogSnapshot start , finish;
      double fraction;
      // Recentres the map only when the inspected snapshot lies outside the visible bounds; a
      // distance with no snapshot leaves the view alone.
      if ( inspectionLog.GetSnapshotFromDistance (
        inspectionDistance , out start , out finish , out fraction ) )
      {
        PointF pointOfInterest = Map.Projection.WorldToLocalPlatform ( start.Position );
        if ( !Map.Projection.GetClientBoundsInPlatformCoordinates ( ).Contains ( pointOfInterest ) )
        {
          Map.Projection.CentrePoint = start.Position;
        }
      }
    }

    public void ClearInspection ( )
    {
      this.inspectionLog = null;
      this.inspectionDistance = double.NaN;
      this.RequestRedraw ( );
    }

    public IList < FlightLog > FlightLogs
    {
      get
      {
        return this.flightLogs;
      }
    }

    public bool DisplayingFlightLog ( FlightLog flightLog )
    {
      return this.flightLogs.Contains ( flightLog );
    }

    public void AddFlightLog ( FlightLog flightLog )
    {
      this.flightLogs.Add ( flightLog );
      this.RequestRedraw ( );
    }

    public void RemoveFlightLog ( FlightLog flightLog )
    {
      this.flightLogs.Remove ( flightLog );
      if ( this.geometries.ContainsKey ( flightLog ) )
      {
        this.geometries.Remove ( flightLog );
      }
      this.RequestRedraw ( );
    }

    public FlightLogLateralGeometryPart [ ] GetGeometryParts ( FlightLog flightLog , MercatorProjection projection )
    {
      // A scale change above 0.01 pixels per mile clears every cached log, but not during a touch
      // gesture, so pinch zooming keeps the old geometry until it ends.
      if ( Math.Abs ( projection.PixelsPerMile - this.cachedPixelsPerMile ) > 0.01 )
      {
        if ( Map == null || !Map.TouchInProgress )
        {
          this.geometries.Clear ( );
          this.cachedPixelsPerMile = projection.PixelsPerMile;
        }
      }

      if ( !this.geometries.ContainsKey ( flightLog ) )
      {
        // Ground distance across a 2-by-2 pixel diagonal, so simplification drops detail smaller
        // than about two pixels.
        double precision = GreatCircle.CalculateDistance ( projection.LocalToWorldPlatform (
          new PointF ( 0.0F , 0.0F ) ) , projection.LocalToWorldPlatform ( new PointF ( 2F , 2F ) ) );

        List < FlightLogLateralGeometryPart > geometries = new List < FlightLogLateralGeometryPart > ( );

        // Go through the snapshots
        List < EarthPosition > posits = new List < EarthPosition > ( );
        for ( int a = 0 ; a < flightLog.Snapshots.Count ; a++ )
        {
          if ( a == 0 )
          {
            posits.Add ( flightLog.Snapshots [ a ].Position );
          }
          else
          {
            // ElapsedTime is in milliseconds. Example: snapshots at 0, 10, 20 and 60 seconds give
            // a solid part of the first three positions, a broken link from the third to the
            // fourth, and a final one-position run that is not kept.
            if ( TimeSpan.FromMilliseconds ( flightLog.Snapshots [ a ].ElapsedTime -
              flightLog.Snapshots [ a - 1 ].ElapsedTime ).TotalSeconds >= 30 )
            {
              if ( posits.Count >= 2 )
              {
                geometries.Add ( new FlightLogLateralGeometryPart ( posits.ToArray ( ) , false , precision ) );
              }
              // posits is never empty here: the first snapshot and each position after a split are
              // added before the next comparison.
              geometries.Add ( new FlightLogLateralGeometryPart ( new EarthPosition [ ] {
                posits [ posits.Count - 1 ] , flightLog.Snapshots [ a ].Position } , true , precision ) );
              posits.Clear ( );
            }
            posits.Add ( flightLog.Snapshots [ a ].Position );
          }
        }
        if ( posits.Count >= 2 )
        {
          geometries.Add ( new FlightLogLateralGeometryPart ( posits.ToArray ( ) , false , precision ) );
        }

        // An empty result is cached too, so a log with no drawable part is not rebuilt until the
        // cache is cleared.
        this.geometries [ flightLog ] = geometries.ToArray ( );
      }
      return this.geometries [ flightLog ];
    }

    /// <summary>
    /// Draw the layer using the supplied graphics context.
    /// </summary>
    /// <param name="context">The context to draw to.</param>
    protected internal override void Draw ( DrawingContext context , MercatorProjection projection ,
      MapFonts mapFonts , bool printing )
    {
      // Need to draw flight logs
      foreach ( FlightLog flightLog in this.flightLogs )
      {
        // Later logs paint over earlier ones, and the inspection marker is drawn last, on top of
        // all tracks.
        this.DrawFlightLog ( context , flightLog , projection );
      }

      // Show result of any inspection
      if ( this.inspectionLog != null )
      {
        this.DrawInspectionResult ( context , projection );
      }
    }

    private void DrawInspectionResult ( DrawingContext context , MercatorProjection projection )
    {
      FlightLogSnapshot start , finish;
      double fraction;
      if ( !this.inspectionLog.GetSnapshotFromDistance (
        this.inspectionDistance , out start , out finish , out fraction ) )
      {
        return;
      }

      AircraftDisplayOptions inspectionOptions = new AircraftDisplayOptions
      {
        SymbolType = this.aircraftOptions.SymbolType ,
        SymbolSizeMM = ScaledRendering.MM ( 2.5F ) ,
        FillColor = ColorUtility.White ,
        OutlineColor = ColorUtility.Black
      };
      PointF point = projection.WorldToLocalPlatform ( start.Position );
      // The heading minus the map rotation keeps the marker pointing along track when the map is
      // rotated.
      AircraftRendering.DrawPlanAircraft ( context , inspectionOptions , point ,
        start.Heading - projection.Rotation );
    }

    private void DrawFlightLog ( DrawingContext context , FlightLog flightLog , MercatorProjection projection )
    {
      FlightLogLateralGeometryPart [ ] geometries = this.GetGeometryParts ( flightLog , projection );
      float thickness = ScaledRendering.MM ( 1.0F );

      PelroZoPen passivePen = new PelroZoPen ( flightLog.Color , thickness , ColorUtility.Black );
      PelroZoPen activePen = new PelroZoPen ( ColorUtility.Red , thickness / 2 );
      activePen.DashStyle = PelroZoDashStyle.Dot;
      float terminationCircleRadius = thickness * 0.8F;
      PelroZoBrush terminationCircleBrush = new PelroZoSolidBrush ( ColorUtility.Red );
      PelroZoPen terminationCirclePen = new PelroZoPen ( ColorUtility.Black , ScaledRendering.MM ( 0.2F ) );

      // Solid segments go first and gap links second, so the dotted links and their end circles
      // stay visible over overlapping track.
      foreach ( FlightLogLateralGeometryPart geometryPart in geometries )
      {
        if ( !geometryPart.Broken )
        {
          MapDrawingUtilities.DrawTwoDimensionalGeometry ( context , null , projection ,
            geometryPart.Geometry , null , passivePen );
        }
      }

      foreach ( FlightLogLateralGeometryPart geometryPart in geometries )
      {
        if ( geometryPart.Broken )
        {
          MapDrawingUtilities.DrawTwoDimensionalGeometry ( context , null , projection ,
            geometryPart.Geometry , null , activePen );

          // A broken part is built from the last position before a gap and the first after it, so
          // these circles mark where recording stopped and resumed.
          PointF pt = projection.WorldToLocalPlatform ( geometryPart.Geometry.Points [ 0 ] );
          context.DrawEllipse ( new RectangleF ( pt.X - terminationCircleRadius , pt.Y -
            terminationCircleRadius , terminationCircleRadius * 2 , terminationCircleRadius * 2 ) ,
            terminationCircleBrush , terminationCirclePen );

          pt = projection.WorldToLocalPlatform ( geometryPart.Geometry.Points [ geometryPart.Geometry.Points.Length - 1 ] );
          context.DrawEllipse ( new RectangleF ( pt.X - terminationCircleRadius , pt.Y -
            terminationCircleRadius , terminationCircleRadius * 2 , terminationCircleRadius * 2 ) ,
            terminationCircleBrush , terminationCirclePen );
        }
      }
    }
  }
}
