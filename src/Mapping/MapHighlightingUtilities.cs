/*
 * Turns a NOTAM into highlight geometries and sends them through a highlighting service. It asks
 * the NOTAM manager for the NOTAM's representation and tries three cases in order: an airspace
 * representation that has airspace, an alternate geometry, and an airspace reference that is
 * resolved on demand. The first case that applies raises the request and returns. If none applies,
 * the method falls back to coordinates taken from the NOTAM, together with the NOTAM's own
 * geometry.
 */
namespace Garvelix.PelroZo.Mapping
{
    using Garvelix.Aviation.Managers;
    using Garvelix.Aviation;
    using System.Collections.Generic;
    using Garvelix.Mapping;
    using System.Linq;
    
    internal static class MapHighlightingUtilities
    {
        public static void HighlightNotam(MapHighlightingService highlightingService, Garvelix.Aviation.Notam notam, DataManager dataManager)
        {
            NotamRepresentation representation = dataManager.NotamManager.GetOrCreateRepresentation(notam);
            if (representation != null)
            {
                NotamAirspaceRepresentation airspaceRepresentation = representation as NotamAirspaceRepresentation;
                // An airspace representation with an empty airspace list is not highlighted here;
                // it falls through to the later checks and, at the end, to the general case.
                if (airspaceRepresentation != null && airspaceRepresentation.Airspace.Count > 0)
                {
                    // Handle NotamAirspaceRepresentations
                    List<Geometry> highlightGeometries = new List<Geometry>();
                    foreach (AirspaceEntity airspace in airspaceRepresentation.Airspace)
                    {
                        // The as-cast gives null for an airspace geometry that is not a Geometry,
                        // and that null stays in the list; the overlay draws nothing for it.
                        highlightGeometries.Add(airspace.Geometry as Geometry);
                    }
                    highlightingService.RequestHighlight(notam, highlightGeometries);
                    return;
                }
                NotamAlternateGeometryRepresentation geometryRepresentation = representation as NotamAlternateGeometryRepresentation;
                if (geometryRepresentation != null)
                {
                    // Handle NotamAlternateGeometryRepresentations
                    highlightingService.RequestHighlight(notam, geometryRepresentation.AlternateGeometry);
                    return;
                }
                NotamAirspaceReferenceRepresentation referenceRepresentation = representation as NotamAirspaceReferenceRepresentation;
                if (referenceRepresentation != null)
                {
                    // Handle NotamAirspaceReferenceRepresentations
                    if (!referenceRepresentation.Resolved)
                    {
                        dataManager.AirspaceManager.ResolveAirspaceReference(referenceRepresentation);
                    }
                    if (referenceRepresentation.Airspace != null)
                    {
                        List<Geometry> highlightGeometries = new List<Geometry>();
                        foreach (AirspaceEntity airspace in referenceRepresentation.Airspace)
                        {
                            highlightGeometries.Add(airspace.Geometry as Geometry);
                        }
                        highlightingService.RequestHighlight(notam, highlightGeometries.ToArray());
                        return;
                    }
                    // But fall through to using notam geometry
                }
            }
            // General case
            bool mirrorCoords;
            EarthPosition[] coords = notam.GetCoordinatesFromNotam(out mirrorCoords);
            // Two or more coordinates are highlighted as a multipoint geometry alongside the NOTAM
            // geometry; a single coordinate or none leaves only the NOTAM geometry.
            if (coords != null && coords.Length > 1)
            {
                MultiPointGeometry geometry = new MultiPointGeometry(coords, 1);
                highlightingService.RequestHighlight(notam, new Geometry[] { geometry, notam.Geometry });
            }
            else
            {
                highlightingService.RequestHighlight(notam, notam.Geometry);
            }
        }
    }
}
