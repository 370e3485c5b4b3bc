using System;
using System.Collections.Generic;
using System.Drawing;
using Garvelix.Mapping;
using Garvelix.Aviation;
using Garvelix.Aviation.Weather;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Briefing
{
  /// <summary>
  /// Provides services to PelroZo with drawing weather information. 
  /// </summary>
  internal static class WeatherDrawing
  {
    private static Win32.IImage cloudCumulousImage;
    private static Win32.IImage cloudStratusImage;
    private static Win32.IImage cloudCumuloNimbusImage;
    private static Win32.IImage cloudToweringCumulousImage;

    static WeatherDrawing ( )
    {
    }

    public static Color GetMilitaryColor ( MilitaryColorCode colorCode )
    {
      switch ( colorCode )
      {
        case MilitaryColorCode.DeepBlue:
          // Colour values for each code; an unlisted code throws.
          return ColorUtility.FromArgb ( 0 , 200 , 255 );
        case MilitaryColorCode.White:
          return ColorUtility.White;
        case MilitaryColorCode.Green:
          return ColorUtility.FromArgb ( 013 , 255 , 0 );
        case MilitaryColorCode.Yellow:
          return ColorUtility.FromArgb ( 255 , 255 , 0 );
        case MilitaryColorCode.Amber:
          return ColorUtility.FromArgb ( 255 , 165 , 0 );
        case MilitaryColorCode.Red:
          return ColorUtility.FromArgb ( 255 , 000 , 000 );
        case MilitaryColorCode.NotApplicable:
          return ColorUtility.Black;
        default:
          throw new NotSupportedException ( );
      }
    }

    private static bool IsWeatherPresent ( IEnumerable < WeatherInformation > weathers , WeatherType weatherType )
    {
      foreach ( WeatherInformation info in weathers )
      {
        if ( info.Type == weatherType )
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Gets the point on the circumference of a circle circumscribing the specified point co-ordinates given
    /// radial and distance.
    /// </summary>
    /// <param name="centrePoint">The centre of the circle.</param>
    /// <param name="radius">The radius of the circle.</param>
    /// <param name="radial">The point on the circumference of the circle.</param>
    /// <returns>
    /// The point lying on the circumference of a circle circumscribing the specified point co-ordinates given
    /// radial and distance.
    /// </returns>
    public static PointF GetCirclePoint ( PointF centrePoint , double radius , double radial )
    {
      // Convert to radians
      radial = radial * Math.PI / 180;

      // Calculate the Y axis intersept
      double y = centrePoint.Y - ( ( Math.Cos ( radial ) * ( radius ) ) );

      // Calculate the X axis intersept
      double x = centrePoint.X + ( Math.Sin ( radial ) * ( radius ) );

      return new PointF ( ( float ) x , ( float ) y );
    }

    public static Color GetWindColor ( Velocity wind , out Color outlineColor )
    {
      outlineColor = ColorUtility.Black;

      // Speed bands: below 20, 20 to 34, 35 to 49, and 50 or more, which is shown yellow with a
      // red outline.
      if ( wind.Speed < 20 )
      {
        return ColorUtility.FromArgb ( 100 , 240 , 255 );
      }
      else if ( wind.Speed < 35 )
      {
        return ColorUtility.FromArgb ( 75 , 255 , 75 );
      }
      else if ( wind.Speed < 50 )
      {
        return ColorUtility.Yellow;
      }

      outlineColor = ColorUtility.Red;
      return ColorUtility.Yellow;
    }

    public static void DrawWind ( Graphics graphics , PointF centre , int radius , Velocity wind )
    {
      Color outlineColor;
      Color shaftColor = GetWindColor ( wind , out outlineColor );
      DrawWind ( graphics , centre , radius , wind , shaftColor , outlineColor );
    }

    /// <summary>
    /// Draws a wind arrow at the specified parameters.
    /// </summary>
    /// <param name="graphics">The graphics surface receiving the instruction.</param>
    /// <param name="centre">The centrepoint of the drawing.</param>
    /// <param name="radius">The radius of the wind drawing.</param>
    /// <param name="wind">The wind velocity information.</param>
    public static void DrawWind ( Graphics graphics , PointF centre , int radius , Velocity wind , 
      Color shaftColor , Color outlineColor )
    {
      DrawWind ( graphics , centre , radius , wind , shaftColor , outlineColor , ScaledRendering.DotsPerInch );
    }

    /// <summary>
    /// Draws a wind arrow at the specified parameters.
    /// </summary>
    /// <param name="graphics">The graphics surface receiving the instruction.</param>
    /// <param name="centre">The centrepoint of the drawing.</param>
    /// <param name="radius">The radius of the wind drawing.</param>
    /// <param name="wind">The wind velocity information.</param>
    public static void DrawWind ( Graphics graphics , PointF centre , int radius , Velocity wind ,
      Color shaftColor , Color outlineColor , int dpi )
    {
      // The shaft width is clamped between 5% and 30% of the radius, aiming for 0.6 mm at the
      // given dpi.
      float shaftWidth = Math.Max ( Math.Min ( ScaledRendering.MMPrecise ( 0.6F , dpi ) , radius * 0.3F ) ,
        radius * 0.05F );
      // Speed is rounded down to a multiple of 5. For example, 37 becomes 35, drawn as one
      // pennant-free set: 10, 10, 10 and 5.
      int windSpeed = ( ( int ) wind.Speed / 5 ) * 5;
      if ( windSpeed < 5 )
      {
        shaftWidth = Math.Max ( ScaledRendering.MMPrecise ( 0.4F , dpi ) , radius * 0.05F );
      }
      PelroZoPen pen = new PelroZoPen ( shaftColor , shaftWidth );
      pen.RoundEnds = true;
      // Color.Empty means no outline is wanted.
      PelroZoPen outlinePen = ( outlineColor == Color.Empty ) ?
        null : new PelroZoPen ( outlineColor , Math.Max ( shaftWidth * 2 , shaftWidth + 2 ) );
      if ( outlinePen != null )
      {
        outlinePen.RoundEnds = true;
      }
      if ( windSpeed >= 5 )
      {
        List < PointF [ ] > points = new List < PointF [ ] > ( );

        // The shaft starts off from the shaft end.
        float triangleRadius = radius * 0.6F;
        float barbRadius = radius * 0.3F;

        PointF shaftEnd = WeatherDrawing.GetCirclePoint ( centre , radius , wind.Direction );
        PointF [ ] points1;
        // Below 50 the first barb is drawn on the shaft itself. At 50 or more the shaft is left
        // bare so the pennant comes first.
        if ( windSpeed < 50 )
        {
          points1 = new PointF [ 3 ];
          points1 [ 0 ] = WeatherDrawing.GetCirclePoint ( centre , radius , wind.Direction + 180 );
          points1 [ 1 ] = shaftEnd;

          int amount = windSpeed >= 10 ? 10 : 5;
          points1 [ 2 ] = WeatherDrawing.GetCirclePoint ( shaftEnd , amount == 10 ? triangleRadius : triangleRadius / 2 ,
            wind.Direction + 80 );
          windSpeed -= amount;

          shaftEnd = WeatherDrawing.GetCirclePoint ( shaftEnd , barbRadius , wind.Direction + 180 );
        }
        else
        {
          points1 = new PointF [ 2 ];
          points1 [ 0 ] = WeatherDrawing.GetCirclePoint ( centre , radius , wind.Direction + 180 );
          points1 [ 1 ] = shaftEnd;
        }
        points.Add ( points1 );

        while ( windSpeed >= 5  )
        {
          // Largest units first: a 50 pennant, then 10 barbs, then a 5 half-barb.
          int amount = windSpeed >= 50 ? 50 : ( windSpeed >= 10 ? 10 : 5 );
          if ( amount == 50 )
          {
            // Draw a pennant as a closed triangle.
            PointF point1 = WeatherDrawing.GetCirclePoint ( shaftEnd , barbRadius * 1.3F , wind.Direction + 180 );
            PointF point = WeatherDrawing.GetCirclePoint ( shaftEnd , barbRadius * 0.65F , wind.Direction + 180 );
            point = WeatherDrawing.GetCirclePoint ( point , triangleRadius , wind.Direction + 90 );
            points.Add ( new PointF[] { point1 , shaftEnd , point , point1 } );
            // After a pennant the next mark moves further along the shaft, clear of the triangle's
            // base.
            shaftEnd = WeatherDrawing.GetCirclePoint ( shaftEnd , barbRadius * 2.05F , wind.Direction + 180 );
          }
          else
          {
            PointF barb = WeatherDrawing.GetCirclePoint ( shaftEnd , amount == 10 ? triangleRadius : triangleRadius / 2 ,
              wind.Direction + 80 );
            points.Add ( new PointF [] { shaftEnd , barb } );

            shaftEnd = WeatherDrawing.GetCirclePoint ( shaftEnd , barbRadius , wind.Direction + 180 );
          }
          windSpeed -= amount;
        }

        // Every outline is drawn before any fill, so outlines never cover neighbouring barbs.
        if ( outlinePen != null )
        {
          for ( int a = 0 ; a < points.Count ; a++ )
          {
            DrawWindBarb ( graphics , points [ a ] , a , outlinePen , true );
          }
        }
        for ( int a = 0 ; a < points.Count ; a++ )
        {
          DrawWindBarb ( graphics , points [ a ] , a , pen , false );
        }
      }
      else
      {
        // Below 5, the calm symbol is two circles with no direction.
        DrawEllipseWithOutline ( graphics , new RectangleF ( centre.X - radius * 0.15F , centre.Y - radius * 0.15F ,
          radius * 0.3F , radius * 0.3F ) , pen , outlinePen );
        DrawEllipseWithOutline ( graphics , new RectangleF ( centre.X - radius * 0.3F , centre.Y - radius * 0.3F ,
          radius * 0.6F , radius * 0.6F ) , pen , outlinePen );
      }
    }

    private static void DrawWindBarb ( Graphics context , PointF [ ] points , int barbIndex , PelroZoPen pen ,
      bool isOutline )
    {
      // See if it is a pennant we are drawing.
      if ( barbIndex > 0 && points.Length == 4 )
      {
        if ( isOutline )
        {
          context.DrawLines ( new PelroZoPen ( pen.Color , pen.Thickness * 0.5F ) { RoundEnds = pen.RoundEnds } , points );
        }
        else
        {
          context.DrawPolygon ( points , new PelroZoSolidBrush ( pen.Color ) , null );
        }
      }
      else
      {
        context.DrawLines ( pen, points );
      }
    }

    private static void DrawEllipseWithOutline ( Graphics graphics , RectangleF bounds , PelroZoPen linePen , PelroZoPen outlinePen )
    {
      if ( outlinePen != null )
      {
        graphics.DrawEllipse ( bounds , null , outlinePen );
      }
      graphics.DrawEllipse ( bounds , null , linePen );
    }
  }
}
