/*
 * Hooks a MapRenderer's render events and hands the aeronautical work to a CommonRenderer it owns.
 * Before each render it sets entity scales, fonts and a PelroZoRenderSession stored as the event
 * state, and decides whether terrain is drawn. Each entity is then culled by the mapping options
 * and drawn according to its geometry type, and afterwards the session's terrain flag reports
 * whether the render is complete. Dispose removes the constructor's subscriptions and disposes the
 * CommonRenderer.
 */
using System;

using Garvelix.PelroZo.Drawing;
using Garvelix.Mapping;
using Garvelix.Aviation.Managers;
using Garvelix.Aviation.Weather;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// AviationMapRenderer displays aeronautical data in a <see cref="Garvelix.Mapping.MapRenderer"/>. 
	/// </summary>
	internal class AviationMapRenderer : IDisposable
	{
		public AviationMapRenderer(MapRenderer renderer, DataManager dataManager, IDataManagerHost dataManagerHost, MappingOptions mappingOptions, 
			NotamMappingOptions notamMappingOptions)
		{
			this.renderer = renderer;
			this.dataManager = dataManager;
			this.mappingOptions = mappingOptions;
			this.notamMappingOptions = notamMappingOptions;
			this.renderer.BeforeRender += OnBeforeRender;
			this.renderer.RenderEntity += OnRenderEntity;
			this.renderer.AfterRender += OnAfterRender;
			this.renderer.ShouldCullEntity += OnShouldCullEntity;
			this.renderer.RenderCompleted += OnRenderCompleted;
            mappingOptions.OptionsChanged += OnMappingOptionsChanged;
			dataManager.PackagesChanged += OnChartsChanged;

			this.commonRenderer = new CommonRenderer(dataManager, dataManagerHost, true);
		}

		public void Dispose()
		{
			this.renderer.BeforeRender -= OnBeforeRender;
			this.renderer.RenderEntity -= OnRenderEntity;
			this.renderer.AfterRender -= OnAfterRender;
			this.renderer.ShouldCullEntity -= OnShouldCullEntity;
			this.renderer.RenderCompleted -= OnRenderCompleted;
            mappingOptions.OptionsChanged -= OnMappingOptionsChanged;
			dataManager.PackagesChanged -= OnChartsChanged;

			commonRenderer.Dispose();
		}

		public CommonRenderer CommonRenderer
		{
			get { return commonRenderer; }
		}

		private void OnChartsChanged(object sender, EventArgs e)
		{
			RouteRendering.NotifyChartsChanged();
		}

        private void OnMappingOptionsChanged(object sender, EventArgs e)
        {
			// Cached terrain tiles are cleared on any options change made while terrain is hidden,
			// not only when terrain is switched off.
			if (!mappingOptions.CurrentMappingOptions.ShowTerrain)
				commonRenderer.TerrainTileEngine.ClearCache();
        }

		private void OnRenderCompleted(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// The checks run in order and later ones overwrite earlier results, except that a culled
		/// airway segment returns at once. Positioned entities are always culled beyond scale
		/// 2000000, whatever the options.
		/// </summary>
		private void OnShouldCullEntity(object sender, EntityCullEventArgs e)
		{
			if (e.Entity as Garvelix.Aviation.AirspaceEntity != null)
				e.ShouldCull = mappingOptions.ShouldCullAirspace((Garvelix.Aviation.AirspaceEntity)e.Entity);

			if (e.Entity as Garvelix.Aviation.GeographyEntity != null)
				e.ShouldCull = mappingOptions.ShouldCullGeography((Garvelix.Aviation.GeographyEntity)e.Entity);

			if (e.Entity as Garvelix.Aviation.AirwaySegmentGroupEntity != null && mappingOptions.ShouldCullAirwaySegment((Garvelix.Aviation.AirwaySegmentGroupEntity)e.Entity))
			{
				e.ShouldCull = true;
				return;
			}

			if (e.Entity.Geometry as Garvelix.Mapping.PositionGeometry != null)
				e.ShouldCull = e.Projection.Scale > 2000000 || mappingOptions.ShouldCullPositionedEntity(e.Entity);
		}

		private void OnAfterRender(object sender, AfterRenderEventArgs e)
		{
			PelroZoRenderSession state = (PelroZoRenderSession)e.State;
			// The render counts as complete only when the session got full terrain.
			e.IsComplete = state.FullAndCompleteTerrain;

			commonRenderer.OnAfterRender(e);
		}

		private void OnRenderEntity(object sender, RenderEntityEventArgs e)
		{
			PelroZoRenderSession state = (PelroZoRenderSession)e.State;

			// Entities with neither geometry type are not drawn.
			if (e.Entity.Geometry as Garvelix.Mapping.TwoDimensionalGeometry != null)
				commonRenderer.DrawTwoDimensionalEntity(e, state.ChartRenderer, state.AirspaceBlocks, state.SkipSegments, state.ChartFeatures);
			else if (e.Entity.Geometry as Garvelix.Mapping.PositionGeometry != null)
				commonRenderer.DrawPositionedEntity(e, state);
		}

		private void OnBeforeRender(object sender, BeforeRenderEventArgs e)
		{
			commonRenderer.EnsureEntityScales(e.Projection, mappingOptions.TextSizeMultiplier, mappingOptions.WaypointSizeMultiplier);
			// Explicit fonts, when set, serve as both the scaled and unscaled sets. Otherwise
			// unscaled fonts grow half as much as scaled ones: a text scale of 1.5 gives 1.25.
			if (this.ExplicitMapFonts != null)
				e.ScaledFonts = e.UnscaledFonts = this.ExplicitMapFonts;
			else
			{
				e.ScaledFonts = new MapFonts(commonRenderer.TextScale);
				e.UnscaledFonts = new MapFonts(1 + (commonRenderer.TextScale - 1) / 2);
			}

			e.State = new PelroZoRenderSession(mappingOptions) { AirfieldDetailRenderingOptions = this.AirfieldDetailRenderingOptions };

			// Terrain needs the option on and a scale from 25000 to 5000000 inclusive, and it is
			// never drawn for render-ahead jobs.
			bool shouldRenderTerrain = mappingOptions.CurrentMappingOptions.ShowTerrain && e.Projection.Scale <= 5000000 && e.Projection.Scale >= 25000 && 
				(e.Job.Flags & MapRenderJobFlags.RenderAhead) != MapRenderJobFlags.RenderAhead;

			commonRenderer.OnBeforeRender(e, shouldRenderTerrain, notamMappingOptions, mappingOptions.CurrentMappingOptions);
		}

		/// <summary>
		/// A touch cancels any terrain operation in progress and then the current render.
		/// </summary>
		public void OnUserStartedTouching()
		{
			if (commonRenderer.TerrainTileEngine != null)
				commonRenderer.TerrainTileEngine.CancelTerrainOperation();

			renderer.CancelCurrentRender();
		}

		private MapRenderer renderer;
		private DataManager dataManager;
		private MappingOptions mappingOptions;
		private NotamMappingOptions notamMappingOptions;
		/// <summary>
		/// These public fields are read at the start of each render, so changes take effect on the
		/// next one.
		/// </summary>
		public MapFonts ExplicitMapFonts;
		public AirfieldDetailRenderingOptions AirfieldDetailRenderingOptions;
		private CommonRenderer commonRenderer;
	}
}
