/*
 * Holds the state shared by every entity drawn in one render pass. It has collections filled as
 * drawing proceeds, the chart renderer and the feature and labelling options captured at creation,
 * and a terrain-completeness flag.
 */
namespace Garvelix.PelroZo.Mapping
{
    using System.Collections.Generic;
    using Garvelix.Aviation;
    using Garvelix.Mapping;
    using System.Drawing;

    internal class PelroZoRenderSession
    {
        public Dictionary<Aerodrome, List<RectangleF>> AirfieldRectangles;
        public List<List<AirspaceEntity>> AirspaceBlocks;
        public List<AirwayRawSegment> SkipSegments;
        public ChartRenderer ChartRenderer;
        public ChartFeatures ChartFeatures;
        public EntityLabellingOptions EntityLabellingOptions;
        public AirfieldDetailRenderingOptions AirfieldDetailRenderingOptions;
        /// <summary>
        /// Starts true. CommonRenderer clears it when any terrain layer comes back not
        /// ValidAndComplete, and nothing here sets it back.
        /// </summary>
        public bool FullAndCompleteTerrain = true; 

        public PelroZoRenderSession(MappingOptions mappingOptions)
        {
            AirfieldRectangles = new Dictionary<Aerodrome, List<RectangleF>>();
            AirspaceBlocks = new List<List<AirspaceEntity>>();
            SkipSegments = new List<AirwayRawSegment>();
            ChartRenderer = ChartRenderer.Current;
            ChartFeatures = mappingOptions.Features;
            EntityLabellingOptions = mappingOptions.CurrentMappingOptions.EntityLabelling;
        }
    }
}
