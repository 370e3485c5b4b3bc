/*
 * Static helpers that load, rename, merge and annotate flight log files. Loading deserialises a
 * log, fills From and To from the nearest known waypoints, then renames the file to the form
 * "(distance) from - to timestamp.flightlog", which FindTimePosition and GetDisplayFilename later
 * take apart. Merging writes a new file, named the same way, from two logs that follow each other
 * closely. Most failures are shown through UserInterfaceServices and end in a null or an early
 * return.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Garvelix.Aviation;
using Garvelix.PelroZo.IO;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Analysis
{
  internal static class FlightLogUtilities
  {
    public const string EXTENSION = ".flightlog";

    public static PenetrationCalculationParameters CreateParameters ( DataManager dataManager ,
      FlightLog flightLog )
    {
      // The routes follow the recorded track and altitude comes from the log itself; terrain
      // expansion is switched off for these parameters.
      PenetrationCalculationParameters parameters = new LogAnalysisParameters ( flightLog , dataManager );
      parameters.ExpandTerrainElevations = false;
      return parameters;
    }

    public static string GetDisplayFilename ( string filename )
    {
      // Removes the trailing 12-digit timestamp only when it is preceded by a space. Example:
      // "Trip 123456789012" has 17 characters, the last 12 are digits and index 4 is a space, so
      // it becomes "Trip"; "Trip123456789012" has no space at that index and is returned whole.
      filename = Path.GetFileNameWithoutExtension ( filename );
      if ( filename.Length > 13 )
      {
        bool anyLetter = false;
        for ( int a = filename.Length - 1 ; a >= filename.Length - 12 ; a-- )
        {
          if ( !Char.IsDigit ( filename , a ) )
          {
            anyLetter = true;
            break;
          }
        }

        if ( !anyLetter )
        {
          if ( filename [ filename.Length - 13 ] == ' ' )
          {
            filename = filename.Substring ( 0 , filename.Length - 12 ).Trim ( );
          }
        }
      }
      return filename;
    }

    public static FlightLog LoadFlightLogShell ( string path , DataManager dataManager )
    {
      FlightLog flightLog = null;
      try
      {
        flightLog = FlightLog.Deserialize ( path );
        // A log with fewer than two snapshots is dropped without any message; only exceptions are
        // shown to the user.
        if ( flightLog == null || flightLog.Snapshots.Count < 2 )
        {
          return null;
        }
      }
      catch ( Exception exc )
      {
        UserInterfaceServices.Instance.ShowErrorMessage ( exc.Message );
        return null;
      }

      // From and To must be filled before the rename, because FixFlightLogFilename reads
      // FromDescription and ToDescription.
      FlightLogUtilities.PopulateFromAndTo ( flightLog , dataManager.WaypointManager );

      // Fix the filename.
      path = FixFlightLogFilename ( path , flightLog );

      // The identifier is the file name after any rename, or the old name if the move failed.
      flightLog.Identifier = Path.GetFileName ( path );
      return flightLog;
    }

    /// <summary>
    /// Rebuilds the name from the log and moves the file only when the name changes; a failed move
    /// is swallowed and the original path returned. A missing file throws
    /// InvalidOperationException.
    /// </summary>
    public static string FixFlightLogFilename ( string path , FlightLog flightLog )
    {
      if ( !File.Exists ( path ) )
      {
        throw new InvalidOperationException ( );
      }

      string currentName = Path.GetFileNameWithoutExtension ( path );
      if ( currentName [ 0 ] == '(' && currentName.IndexOf ( ')' ) != -1 )
      {
        // Removes everything up to the first ')', so a name already in this form loses its old
        // distance prefix and gets a fresh one below.
        currentName = currentName.Substring ( currentName.IndexOf ( ')' ) + 1 ).Trim ( );
      }

      int timePosition = FindTimePosition ( currentName );
      if ( timePosition != -1 )
      {
        // Cuts at the first 12-digit run, so an old timestamp and anything after it are replaced
        // rather than repeated.
        currentName = currentName.Substring ( 0 , timePosition ).Trim ( );
      }

      if ( currentName.IndexOf ( "unknown" , StringComparison.InvariantCultureIgnoreCase ) != -1 )
      {
        string fromTo = FileSystem.GetValidFilename ( flightLog.FromDescription ) +
          " - " + FileSystem.GetValidFilename ( flightLog.ToDescription );
        // The waypoint pair replaces the name only when at least one end was matched; "Unknown -
        // Unknown" is no better than the current name.
        if ( StringComparer.InvariantCultureIgnoreCase.Compare ( fromTo ,
          "Unknown - Unknown" ) != 0 )
        {
          currentName = fromTo;
        }
      }

      // Example: current name "A - B", formatted distance D and start time digits T give "(D) A -
      // B T.flightlog".
      currentName = "(" + FormattingOptions.Default.FormatDistance ( flightLog.FlightDistance ) +
        ") " + currentName + " " + flightLog.LogStartTime.ToString ( "yyyyMMddHHmm" ) + EXTENSION;

      if ( currentName != Path.GetFileName ( path ) )
      {
        try
        {
          string partialNewPath = Path.Combine ( Path.GetDirectoryName ( path ) , currentName );
          // File.Move throws when the target already exists; the empty catch then keeps the
          // original path.
          File.Move ( path , partialNewPath );
          return partialNewPath;
        }
        catch
        {
        }
      }
      return path;
    }

    private static int FindTimePosition ( string filename )
    {
      // The bound Length - 11 keeps the 12-character window inside the string, so names shorter
      // than 12 characters return -1. Example: "Trip 123456789012" returns 5.
      for ( int a = 0 ; a < filename.Length - 11 ; a++ )
      {
        if ( Char.IsDigit ( filename , a ) )
        {
          bool isTime = true;
          for ( int b = a + 1 ; b < a + 12 ; b++ )
          {
            if ( !Char.IsDigit ( filename , b ) )
            {
              isTime = false;
              break;
            }
          }
          if ( isTime )
          {
            return a;
          }
        }
      }
      return -1;
    }

    internal static void PopulateFromAndTo ( FlightLog flightLog , Garvelix.Aviation.Managers.WaypointManager
      waypointManager )
    {
      flightLog.From = FindNearestWaypoint ( waypointManager , flightLog.StartPosition );
      // "Unknown" is the text the file naming code checks for.
      string fromDescription = flightLog.From == null ? "Unknown" : flightLog.From.Name;
      flightLog.To = FindNearestWaypoint ( waypointManager , flightLog.FinishPosition );
      string toDescription = flightLog.To == null ? "Unknown" : flightLog.To.Name;

      flightLog.FromDescription = fromDescription;
      flightLog.ToDescription = toDescription;
    }

    /// <summary>
    /// Searches in order: the nearest aerodrome within 1.5, the nearest user waypoint within 1.5,
    /// then the town with the smallest Importance among those within 2.5; null when none matches.
    /// </summary>
    public static Waypoint FindNearestWaypoint ( Garvelix.Aviation.Managers.WaypointManager waypointManager ,
      EarthPosition position )
    {
      Aerodrome aerodrome = waypointManager.AerodromeManager.FindNearest ( position , 1.5 );
      if ( aerodrome != null )
      {
        return aerodrome;
      }

      UserWaypoint userWaypoint = waypointManager.UserWaypointManager.FindNearest ( position , 1.5 );
      if ( userWaypoint != null )
      {
        return userWaypoint;
      }
      
      List < Town > towns = new List < Town > ( waypointManager.TownManager.FindWithin ( position , 2.5 ) );
      if ( towns.Count > 0 )
      {
        towns.Sort ( delegate ( Town s1 , Town s2 ) { return s1.Importance.CompareTo ( s2.Importance ); } );
        return towns [ 0 ];
      }
      return null;
    }

    /// <summary>
    /// Merges the flight log with the log in the candidate file, and shows an error message when they cannot be merged.
    /// </summary>
    /// <param name="candidateFile">The file holding the log to merge with.</param>
    public static void MergeFlightLogsShell ( FlightLog flightLog , string candidateFile , DataManager dataManager )
    {
      // An unreadable candidate shows the exception message; a candidate with fewer than two
      // snapshots returns silently.
      FlightLog otherFlightLog = null;
      try
      {
        otherFlightLog = FlightLog.Deserialize ( candidateFile );
        if ( otherFlightLog == null || otherFlightLog.Snapshots.Count < 2 )
        {
          return;
        }
      }
      catch ( Exception exc )
      {
        UserInterfaceServices.Instance.ShowErrorMessage ( exc.Message );
        return;
      }

      FlightLog firstLog , secondLog;
      // After this, firstLog never starts later than secondLog, which the checks below rely on.
      if ( otherFlightLog.LogStartTime < flightLog.LogStartTime )
      {
        firstLog = otherFlightLog;
        secondLog = flightLog;
      }
      else
      {
        firstLog = flightLog;
        secondLog = otherFlightLog;
      }

      if ( secondLog.LogStartTime < firstLog.LogStopTime )
      {
        UserInterfaceServices.Instance.ShowErrorMessage ( "The logs cannot be merged because the second log " +
          "starts before the first log finishes." );
        return;
      }

      // A NaN or below-50 speed on the second log's first snapshot counts as a standing start, so
      // only a log that begins already moving can continue the first.
      if ( Single.IsNaN ( secondLog.Snapshots [ 0 ].Speed ) || secondLog.Snapshots [ 0].Speed < 50 )
      {
        UserInterfaceServices.Instance.ShowErrorMessage ( "The logs cannot be merged because the second log " +
          "appears to start from takeoff." );
        return;
      }

      TimeSpan gap = secondLog.LogStartTime - firstLog.LogStopTime;
      // A gap of exactly 10 minutes passes; one second more is rejected. The gap is repeated in
      // the success message.
      if ( gap.TotalMinutes > 10 )
      {
        UserInterfaceServices.Instance.ShowErrorMessage ( "The logs cannot be merged because the second log " +
          "starts more than 10 minutes after the first finishes." );
        return;
      }

      FlightLog mergedLog = FlightLog.Merge ( firstLog , secondLog );
      // From and To are recomputed from the merged log's own start and finish positions.
      FlightLogUtilities.PopulateFromAndTo ( mergedLog , dataManager.WaypointManager );

      string title = FileSystem.GetValidFilename ( mergedLog.FromDescription ) + " - " +
        FileSystem.GetValidFilename ( mergedLog.ToDescription );
      title = "(" + FormattingOptions.Default.FormatDistance ( mergedLog.FlightDistance ) + ") " + title +
        " " + mergedLog.LogStartTime.ToString ( "yyyyMMddHHmm" ) + FlightLogUtilities.EXTENSION;
      title = Path.Combine ( StorageServices.Instance.LogsPath , title );
      // An existing file is never overwritten; the merged log is discarded with an error.
      if ( File.Exists ( title ) )
      {
        UserInterfaceServices.Instance.ShowErrorMessage ( "The logs were merged but the resulting file \"" +
          Path.GetFileName ( title ) + "\" cannot be saved because a file with that name already exists." );
        return;
      }

      try
      {
        mergedLog.Serialize ( title );
      }
      catch ( Exception exc )
      {
        UserInterfaceServices.Instance.ShowErrorMessage ( exc.Message );
        return;
      }

      UserInterfaceServices.Instance.ShowMessage ( "The logs were merged successfully. A new log called " +
        "\"" + Path.GetFileName ( title ) + "\" has been created. There is a gap of " +
        FormattingOptions.Default.FormatTimeSpan ( gap ) + " in the new log." );
    }
  }
}
