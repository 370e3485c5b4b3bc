/*
 * Snapshot of the aircraft state a penetration calculation was started from, adding heading,
 * speed, altitude, vertical speed and position to the base parameters. CreateInvalid gives an
 * instance with NaN values and an unknown position, used for placeholder results.
 * IsCurrentDataAligned tells whether live navigation data still fit the snapshot.
 */
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Navigation
{
  internal class InFlightParameters : PenetrationCalculationParameters
  {
    #region Fields (5)

    public float Altitude;
    public EarthPosition Position;
    public float Speed;
    public float VerticalSpeed;
    public float Heading;

    #endregion Fields

    #region Constructors (1)

    /// <summary>
    /// Reached only through CreateInvalid; every value is NaN or unknown.
    /// </summary>
    private InFlightParameters()
    {
      Heading = float.NaN;
      Speed = float.NaN;
      Altitude = float.NaN;
      VerticalSpeed = float.NaN;
      Position = EarthPosition.Unknown;
    }

    public InFlightParameters(float heading, float speed, float altitude, float verticalSpeed, EarthPosition position,
        RhumbLine[] routes, IEnumerable<AirspaceEntity> airspace, DataManager dataManager, GetAltitudeDelegate getAltitude)
        : base(routes, airspace, dataManager, getAltitude)
    {
      Heading = heading;
      Speed = speed;
      Altitude = altitude;
      VerticalSpeed = verticalSpeed;
      Position = position;
    }

    #endregion Constructors

    #region Methods (2)

    public bool IsCurrentDataAligned(NavigationData navigationData)
    {
      if (Routes == null || Routes.Length == 0)
      {
        return false;
      }

      if (navigationData.Position != EarthPosition.Unknown && !float.IsNaN(navigationData.Altitude) && !float.IsNaN(navigationData.VerticalSpeed) && !float.IsNaN(navigationData.Speed) && !float.IsNaN(navigationData.Heading))
      {
        // Aligned when every live value is known, the aircraft has kept within 10 degrees of the
        // snapshot heading or moved less than 0.01, and it is still nearer the start of Routes[1]
        // than that route's length.
        double actualHeading = GreatCircle.CalculateHeading(Position, navigationData.Position);
        bool headingOnTrack = BearingUtilities.AreAnglesClose(actualHeading, Heading, 10) || GreatCircle.CalculateDistance(Position, navigationData.Position) < 0.01;

        bool rearOnRoute = (Routes == null || Routes.Length == 0 || GreatCircle.CalculateDistance(Routes[1].Start, navigationData.Position) < Routes[1].Distance);

        // Map origin is affected by deviation from track
        // Map rear end is affected by distance ahead
        if (headingOnTrack)
        {
          return rearOnRoute;
        }
      }

      return false;
    }

    public static InFlightParameters CreateInvalid()
    {
      return new InFlightParameters();
    }

    public bool IsValid
    {
      get
      {
        // Validity rests only on Airspace being set.
        return Airspace != null;
      }
    }

    #endregion Methods
  }
}
