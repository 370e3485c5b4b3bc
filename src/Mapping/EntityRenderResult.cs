using System.Drawing;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// What one rendered entity leaves behind for hit testing, in the render's pixel space: a
	/// custom function with its data, a polygon, or a bounding rectangle. MapControl.HitTest tries
	/// them in that order.
	/// </summary>
	internal class EntityRenderResult
	{
		private Entity entity;
		private RectangleF hitTestBounds;
		private PointF[] hitTestPolygon;
		private HitTest hitTestFunction;
		private object hitTestData;

		public EntityRenderResult(Entity entity, RectangleF hitTestBounds, PointF[] hitTestPolygon, HitTest hitTestFunction, object hitTestData)
		{
			this.entity = entity;
			this.hitTestBounds = hitTestBounds;
			this.hitTestPolygon = hitTestPolygon;
			this.hitTestFunction = hitTestFunction;
			this.hitTestData = hitTestData;
		}

		public static EntityRenderResult CreateHitTestRectangle(Entity entity, RectangleF bounds)
		{
			return new EntityRenderResult(entity, bounds, null, null, null);
		}

		public static EntityRenderResult CreateHitTestPolygon(Entity entity, PointF[] polygon)
		{
			return new EntityRenderResult(entity, RectangleF.Empty, polygon, null, null);
		}

		public static EntityRenderResult CreateFunction(Entity entity, HitTest function, object data)
		{
			return new EntityRenderResult(entity, RectangleF.Empty, null, function, data);
		}

		public Entity Entity
		{
			get { return entity; }
		}

		public RectangleF HitTestBounds
		{
			get { return hitTestBounds; }
		}

		public PointF[] HitTestPolygon
		{
			get { return hitTestPolygon; }
		}

		public HitTest HitTestFunction
		{
			get { return hitTestFunction; }
		}

		public object HitTestData
		{
			get { return hitTestData; }
		}
	}
}
