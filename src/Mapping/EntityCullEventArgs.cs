using System;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Asks the handlers whether an entity that passed the built-in culling should still be left
	/// out of the render. ShouldCull starts false.
	/// </summary>
	internal class EntityCullEventArgs : EventArgs
	{
		private Entity entity;
		private MercatorProjection projection;

		public bool ShouldCull;

		public EntityCullEventArgs(Entity entity, MercatorProjection projection)
		{
			this.entity = entity;
			this.projection = projection;
		}

		public Entity Entity
		{
			get { return entity; }
		}

		public MercatorProjection Projection
		{
			get { return projection; }
		}
	}
}
