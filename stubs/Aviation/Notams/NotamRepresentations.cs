// Stand-in for the NOTAM representations of the outside Garvelix.Aviation library, written from
// their callers in src/ (AirspaceRendering, MapHighlightingUtilities, PlanningWarningProvisionService):
// how a notice is shown on the map when its Q-line circle is not the best picture of it.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix
{
    /// <summary>What happens to the notice's own circle when a graphical representation is drawn.</summary>
    public enum GraphicalNotamOriginalAction
    {
        /// <summary>The circle is not drawn.</summary>
        Hide,
        /// <summary>The circle is drawn as a normal airspace as well.</summary>
        Mask,
        /// <summary>Only a faint outline of the circle is drawn.</summary>
        Pass
    }

    /// <summary>How a notice is shown; NotamManager.GetOrCreateRepresentation picks one per notice.</summary>
    public abstract class NotamRepresentation
    {
        /// <summary>
        /// The representation of the notice, from its Q-line and text: a whole-FIR notice shows
        /// its FIR's airspace (found among airspace; none when airspace is null), an airspace
        /// restriction (Q-code R...) that names designators ("EG D323", "LFR45") refers to those
        /// airspaces, and coordinates in Item E give an alternate geometry (points for obstacles,
        /// a line for two points, an area for more). Any other notice is shown as itself.
        /// </summary>
        internal static NotamRepresentation Create(Notam notam, IEnumerable<AirspaceEntity> airspace)
        {
            if (notam.Radius >= 999 && airspace != null && notam.Fir != null)
            {
                List<AirspaceEntity> firs = new List<AirspaceEntity>();
                foreach (AirspaceEntity a in airspace)
                {
                    if ((a.Type == AirspaceType.Fir || a.Type == AirspaceType.FlightInformationRegion) && a.Identifier == notam.Fir.Identifier)
                        firs.Add(a);
                }
                return new NotamAirspaceRepresentation(firs);
            }

            if (notam.Code1.StartsWith("R", StringComparison.Ordinal))
            {
                string[] designators = NotamAirspaceReferenceRepresentation.FindDesignators(notam.ItemE);
                if (designators.Length > 0)
                    return new NotamAirspaceReferenceRepresentation(designators);
            }

            bool closed;
            EarthPosition[] coordinates = notam.GetCoordinatesFromNotam(out closed);
            if (coordinates != null)
            {
                if (notam.Code1 == "OB" || notam.Code1 == "OL")
                    return new NotamAlternateGeometryRepresentation(new MultiPointGeometry(coordinates, 0.5), GraphicalNotamOriginalAction.Mask);
                if (coordinates.Length == 2)
                    return new NotamAlternateGeometryRepresentation(new PolylineGeometry(coordinates), GraphicalNotamOriginalAction.Pass);
                if (coordinates.Length > 2)
                    return new NotamAlternateGeometryRepresentation(new PolygonGeometry(coordinates), GraphicalNotamOriginalAction.Hide);
            }

            return NotamSelfRepresentation.Instance;
        }
    }

    /// <summary>The notice stands for airspace that is already loaded (its FIR).</summary>
    public class NotamAirspaceRepresentation : NotamRepresentation
    {
        readonly List<AirspaceEntity> airspace;

        internal NotamAirspaceRepresentation(List<AirspaceEntity> airspace)
        {
            this.airspace = airspace;
        }

        public List<AirspaceEntity> Airspace { get { return airspace; } }
    }

    /// <summary>A representation drawn on the map in place of, or beside, the notice's own circle.</summary>
    public abstract class NotamGraphicalRepresentation : NotamRepresentation
    {
        readonly GraphicalNotamOriginalAction originalAction;

        internal NotamGraphicalRepresentation(GraphicalNotamOriginalAction originalAction)
        {
            this.originalAction = originalAction;
        }

        public GraphicalNotamOriginalAction OriginalAction { get { return originalAction; } }
    }

    /// <summary>The notice is shown as itself.</summary>
    public sealed class NotamSelfRepresentation : NotamGraphicalRepresentation
    {
        public static readonly NotamSelfRepresentation Instance = new NotamSelfRepresentation();

        NotamSelfRepresentation() : base(GraphicalNotamOriginalAction.Mask) { }
    }

    /// <summary>The notice is shown by a geometry read from its text.</summary>
    public class NotamAlternateGeometryRepresentation : NotamGraphicalRepresentation
    {
        readonly TwoDimensionalGeometry alternateGeometry;

        internal NotamAlternateGeometryRepresentation(TwoDimensionalGeometry alternateGeometry, GraphicalNotamOriginalAction originalAction)
            : base(originalAction)
        {
            this.alternateGeometry = alternateGeometry;
        }

        public TwoDimensionalGeometry AlternateGeometry { get { return alternateGeometry; } }
    }

    /// <summary>
    /// The notice names airspaces by designator; AirspaceManager.ResolveAirspaceReference looks
    /// them up once. Airspace stays null until then, and when none of them is loaded.
    /// </summary>
    public class NotamAirspaceReferenceRepresentation : NotamGraphicalRepresentation
    {
        static readonly Regex designator = new Regex(@"\b([A-Z]{2})\s?([DRP])\s?(\d{1,4}[A-Z]?)\b");

        readonly string[] designators;
        List<AirspaceEntity> airspace;
        bool resolved;

        internal NotamAirspaceReferenceRepresentation(string[] designators)
            : base(GraphicalNotamOriginalAction.Pass)
        {
            this.designators = designators;
        }

        /// <summary>The designators written in the text, without spaces ("EGD323A").</summary>
        internal static string[] FindDesignators(string text)
        {
            List<string> found = new List<string>();
            foreach (Match m in designator.Matches(text ?? string.Empty))
            {
                string d = m.Groups[1].Value + m.Groups[2].Value + m.Groups[3].Value;
                if (!found.Contains(d)) found.Add(d);
            }
            return found.ToArray();
        }

        public bool Resolved { get { return resolved; } }
        public List<AirspaceEntity> Airspace { get { return airspace; } }

        /// <summary>
        /// Finds the airspaces whose identifier, without spaces, is a designator, or is one with
        /// its two-letter country prefix left off ("D323A" for "EGD323A").
        /// </summary>
        internal void Resolve(IEnumerable<AirspaceEntity> candidates)
        {
            List<AirspaceEntity> matches = new List<AirspaceEntity>();
            foreach (AirspaceEntity a in candidates)
            {
                string id = a.Identifier.Replace(" ", string.Empty).ToUpperInvariant();
                if (id.Length == 0) continue;
                foreach (string d in designators)
                {
                    if (id == d || id == d.Substring(2))
                    {
                        matches.Add(a);
                        break;
                    }
                }
            }
            this.airspace = matches.Count > 0 ? matches : null;
            this.resolved = true;
        }
    }
}
