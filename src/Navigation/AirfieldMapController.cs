/*
 * Draws a close-up chart of one aerodrome by handling a map renderer's before, entity and after
 * render events. Before rendering, it prepares the common renderer and fills the background with
 * the sea colour. During rendering, it draws terrain in the land colours and passes positioned
 * entities to the common renderer. After rendering, it draws the aerodrome's runways on top and
 * keeps the result. Dispose detaches all three handlers.
 */
using System;
using System.Collections.Generic;
using Garvelix.Mapping;
using Garvelix.PelroZo.Mapping;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Navigation
{
	class AirfieldMapController : IDisposable
	{
		private Aerodrome airfield;
		private MapRenderer renderer;
		private Color seaColor;
		private Color landColor;
		private Color landOutlineColor;
		private CommonRenderer commonRenderer;
		private List<RunwayDrawingInformation> results;
		/// <summary>
		/// A single render session that is reused by every positioned-entity draw.
		/// </summary>
		private PelroZoRenderSession state = new PelroZoRenderSession(new MappingOptions());

		public AirfieldMapController(Aerodrome airfield, MapRenderer renderer, DataManager dataManager, Color seaColor, Color landColor, Color landOutlineColor)
		{
			this.airfield = airfield;
			this.renderer = renderer;
			this.seaColor = seaColor;
			this.landColor = landColor;
			this.landOutlineColor = landOutlineColor;

			renderer.BeforeRender += OnBeforeRender;
			renderer.RenderEntity += OnRenderEntity;
			renderer.AfterRender += OnAfterRender;

			commonRenderer = new CommonRenderer(dataManager, null, false);
		}

		public void Dispose()
		{
			renderer.BeforeRender -= OnBeforeRender;
			renderer.RenderEntity -= OnRenderEntity;
			renderer.AfterRender -= OnAfterRender;

			commonRenderer.Dispose();
		}

		/// <summary>
		/// Null until the first render has completed.
		/// </summary>
		public List<RunwayDrawingInformation> Results { get { return results; } }

		public MercatorProjection SuggestProjection(SizeF size)
		{
			// A clone is passed, so the aerodrome's own clipping region is not handed to the
			// projection builder.
			EarthClippingRegion groundClipping = airfield.GroundClippingRegion.Clone();

			return MercatorProjection.CreateProjectionFor(groundClipping, 0.02, size, ScaledRendering.DotsPerInch);
		}

		private void OnAfterRender(object sender, AfterRenderEventArgs e)
		{
			commonRenderer.OnAfterRender(e);

			RenderEntityEventArgs args = new RenderEntityEventArgs(null, new List<Entity>(new Entity[] { airfield }), 0, e.Projection, e.Context, null, new LabelContext(new MapFonts(), new MapFonts()), null);

			// Runways and entities are drawn after everything else, so they sit on top of the
			// terrain and other entities.
			results = AirfieldDetailRendering.RenderAirfieldRunwaysAndEntities(args, ChartRenderer.Current, airfield, null, null);
		}

		private void OnRenderEntity(object sender, RenderEntityEventArgs e)
		{
			// The aerodrome is skipped here because OnAfterRender draws it last.
			if (e.Entity == airfield)
				return;

			if (e.Entity is TerrainGeography)
			{
				// An empty colour gives a null brush or pen in place of a fill or outline.
				PelroZoBrush brush = (landColor.IsEmpty) ? null : new PelroZoSolidBrush(landColor);
				PelroZoPen pen = (landOutlineColor.IsEmpty) ? null : new PelroZoPen(landOutlineColor);

				MapDrawingUtilities.DrawTwoDimensionalGeometry(e.Context, e.ProjectedDataCache, 
					e.Projection, (TwoDimensionalGeometry)e.Entity.Geometry, brush, pen);

				return;
			}

			if (e.Entity.Geometry is PositionGeometry)
			{
				commonRenderer.DrawPositionedEntity(e, state);
			}
		}

		private void OnBeforeRender(object sender, BeforeRenderEventArgs e)
		{
			e.ScaledFonts = new MapFonts();

            commonRenderer.OnBeforeRender(e, false, new NotamMappingOptions(), new VfrMappingOptions());

			// Clearing to the sea colour gives the background that land is painted over.
			e.Context.Graphics.Clear(seaColor);
		}
	}
}
