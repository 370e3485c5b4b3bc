using System;

using Garvelix.PelroZo.Properties;
using Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Mapping
{
    /// <summary>
    /// Settings for the map, contains the map options. Also handles culling of entities.
    /// </summary>
    public class IfrMappingOptions : VfrMappingOptions
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public IfrMappingOptions()
        {
            // The setters raise NotifyPropertyChanged during construction, before anyone can have
            // subscribed.
            ShowRoads = false;
            ShowRailways = false;
            ShowGeographicalNames = false;
            ShowUrbanAreas = false;
            ShowTrees = false;
            ShowRivers = false;
            ShowObstructions = false;
            ShowTownWaypoints = false;
            ShowVisualReportingPoints = false;
            ShowCtrCta = false;
            ShowAtz = false;
            ShowMatz = false;
            ShowDanger = false;
            ShowProhibited = false;
            ShowSporting = false;
            // Has no effect, because the base property ignores writes.
            ShowAirwaysAirspace = false;
            ShowOther = false;

            ShowInstrumentReportingPoints = true;
            ShowVfrRoutes = false;
            ShowDisusedAirfields = false;
            ShowNonIcaoAirfields = false;

            ShowMef = true;
            ShowPoi = false;

            // flying is still false, so this also runs SetVerticalClippingForPlanning with a
            // planned altitude of 0. The window becomes 0 to max(1000, 12000) = 12000, which gives
            // an IFR map clipping from construction, whereas a VFR map starts unclipped.
            HidePlanningFeaturesAbove = 12000;
            // Not reapplied yet, because flying is false. These margins take effect at the first
            // SetVerticalClippingForNavigation.
            HideNavigationFeaturesAbove = 5000;
            HideNavigationFeaturesBelow = 5000;
            EntityLabelling.AirfieldLabelling = AirfieldLabellingType.IdentifierOnly;
        }

        /// <summary>
        /// Determines whether an airspace should be shown or not
        /// </summary>
        /// <remarks>Option flags are used to determine which elements should be shown. Note that only one map
        /// can be shown at a time - no items can be shown on one map and not on another</remarks>
        internal override bool ShouldCullAirspace(AirspaceEntity airspace, AirspaceTerrainElevationCache atec)
        {
            // NOTAM restrictions aren't relevant for instrument navigation
            Notam notam = airspace as Notam;
            // NOTAMs for restricted traffic are hidden before the base flags are looked at, so
            // ShowNotam cannot bring them back.
            if (notam != null && notam.Traffic2 == NotamTraffic2.Restricted)
                return true;

            // CTAs are always hidden here, even if ShowCtrCta is turned on. CTRs still follow the
            // flag.
            if (airspace.Type == AirspaceType.Cta)
                return true;

            return base.ShouldCullAirspace(airspace, atec);
        }

        /// <summary>
        /// Determines whether a positioned aviation entity should be shown or not
        /// </summary>
        /// <remarks>Option flags are used to determine which elements should be shown. Note that only one map
        /// can be shown at a time - no items can be shown on one map and not on another</remarks>
        public override bool ShouldCullPositionedEntity(Entity entity)
        {
            // Too detailed for IFR map
            if (entity is InstrumentApproachFan || entity is MountainPass)
                return true;

            return base.ShouldCullPositionedEntity(entity);
        }

        /// <summary>
        /// Deremines whether a geography entity should be culled (not drawn)
        /// </summary>
        /// <remarks>Option flags are used to determine which elements should be shown. Note that only one map
        /// can be shown at a time - no items can be shown on one scale and not on another</remarks>
        public override bool ShouldCullGeography(GeographyEntity entity)
        {
            // Too detailed for IFR map
            if (entity is Sand)
                return true;

            return base.ShouldCullGeography(entity);
        }

        /// <summary>
        /// Determines whether a segment group should be shown as an airway or not
        /// </summary>
        /// <remarks>Option flags are used to determine which elements should be shown. Note that only one map
        /// can be shown at a time - no items can be shown on one scale and not on another</remarks>
        public override bool ShouldCullAirwaySegment(AirwaySegmentGroupEntity segmentGroup)
        {
            // This replaces the base method instead of calling it, so drag airways are not hidden
            // on the IFR map. The altitude and route rules repeat the base ones.
            VerticalPosition vp = segmentGroup.SegmentGroup.MinimumAltitude;
            if (vp.GetAltitude(0) > HideFeaturesAbove)
                return true;

            if (segmentGroup.SegmentGroup.MaximumAltitude.GetAltitude(0) < HideFeaturesBelow)
                return true;

            if (segmentGroup.SegmentGroup.Type == AirwayType.HelicopterRoute && !ShowHelicopterRoutes)
                return true;

            if ((segmentGroup.SegmentGroup.Type == AirwayType.VfrRoute || segmentGroup.SegmentGroup.Type == AirwayType.Highway) && !ShowVfrRoutes)
                return true;

            return false;
        }
    }
}
