/*
 * Holds the shared state for one route-rendering pass: the Graphics, printing flag, map fonts, two
 * text formats, airspace aggregations, label rectangles and a per-entity record of spot positions.
 * AllowSpotEntity uses that record to thin out repeated spot marks. Dispose releases the fonts and
 * text formats it creates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	internal class OrthographicRouteRenderingContext : DrawingContext, IDisposable
	{
		private Graphics graphics;
		private bool printing;
		private MapFonts mapFonts;
		private TextFormattingInformation topLeftTextFormat, centreCentreTextFormat;
		private Dictionary<Entity, float> lastSpotEntityPositions;
		private List<List<PassedGeometryEntity<AirspaceEntity>>> airspaceAggregations;
		internal List<Rectangle> entityLabelRectangles = new List<Rectangle>();
		
		public OrthographicRouteRenderingContext(Graphics graphics, Bitmap bitmap, bool printing) : base(graphics, bitmap)
		{
			this.graphics = graphics;
			this.printing = printing;
			this.mapFonts = new MapFonts();
			this.topLeftTextFormat = TextFormattingInformation.CreateFormattingInformation(false, true,
				StringAlignment.Near, StringAlignment.Near, true);
			this.centreCentreTextFormat = TextFormattingInformation.CreateFormattingInformation(false, true,
				StringAlignment.Center, StringAlignment.Center, true);
			this.lastSpotEntityPositions = new Dictionary<Entity, float>();
			this.airspaceAggregations = new List<List<PassedGeometryEntity<AirspaceEntity>>>();
			this.entityLabelRectangles = new List<Rectangle>();
		}

		/// <summary>
		/// Returns true the first time an entity is seen, or when the position is more than the
		/// ScaledRendering.MM(5) spacing past the previous call's position for that entity. Suppose
		/// the spacing came to 20. Calls at 100, 115, 130 and 160 then give true, false, false and
		/// true, because each call is compared with the one before it, not with the last one
		/// allowed.
		/// </summary>
		public bool AllowSpotEntity(Entity entity, float position)
		{
			float minSpacing = ScaledRendering.MM(5);

			bool allow = true;
			float lastPosition;
			if (this.lastSpotEntityPositions.TryGetValue(entity, out lastPosition))
			{
				allow = position > lastPosition + minSpacing;
			}
			// The position is stored whether or not it was allowed, so a run of close calls keeps
			// being refused.
			this.lastSpotEntityPositions[entity] = position;

			return allow;
		}

		public List<List<PassedGeometryEntity<AirspaceEntity>>> AirspaceAggregations
		{
			get { return this.airspaceAggregations; }
		}

		public Graphics Graphics
		{
			get { return this.graphics; }
		}

		public bool Printing
		{
			get { return this.printing; }
		}

		public MapFonts Fonts
		{
			get { return this.mapFonts; }
		}

		public TextFormattingInformation CentreCentreTextFormat
		{
			get { return this.centreCentreTextFormat; }
		}

		public TextFormattingInformation TopLeftTextFormat
		{
			get { return this.topLeftTextFormat; }
		}


		/// <summary>
		/// Only objects created in the constructor are released here; the Graphics and Bitmap
		/// passed in are left alone.
		/// </summary>
		public void Dispose()
		{
			this.mapFonts.Dispose();
			this.topLeftTextFormat.Dispose();
			this.centreCentreTextFormat.Dispose();
		}
	}
}
