using System.Drawing;
using System.Windows.Forms;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// A map overlay that shows a context menu when the map is long-pressed.
	/// </summary>
	internal class MapInspectionOverlay : MapOverlay
	{
		private ApplicationEnvironment environment;
		private MapContextMenu contextMenu;

		public MapInspectionOverlay(ApplicationEnvironment environment, Form mainScreen)
		{
			this.environment = environment;
			this.Layer = 10;
		}

		/// <summary>
		/// Called when the map should draw.
		/// </summary>
		/// <param name="context">Drawing context.</param>
		/// <param name="projection">Conversion between Earth and local map coordinates.</param>
		protected internal override void Draw(DrawingContext context, MercatorProjection projection, MapFonts mapFonts, bool printing)
		{
		}

		/// <summary>
		/// Checks whether this object would like to perform the given gesture. If so the gesture will be routed
		/// to this object for it exclusive use (until the mouse is released at least).
		/// </summary>
		/// <param name="type">The gesture type.</param>
		/// <param name="location">The location of the gesture, in client space.</param>
		/// <param name="data">Arbitrary gesture data.</param>
		/// <returns><b>True</b> if this object would like the gesture, <b>false</b> otherwise</returns>
		public override bool WouldLikeGesture(MapGestureType type, PointF location, object data)
		{
			// Claims every long press, so the gesture goes only to this overlay. All other gesture
			// types are left to the base class.
			if (type == MapGestureType.LongPress)
			{
				return true;
			}

			return base.WouldLikeGesture(type, location, data);
		}

		/// <summary>
		/// Occurs when the map surface is pressed with the pen for an extended period.
		/// </summary>
		/// <param name="point">The location where the pen was pressed and held in client space.</param>
		public override void TouchLongPress(PointF point)
		{
			// The press point is truncated to whole client pixels.
			this.ShowContextMenu(new Point((int)point.X, (int)point.Y));
		}

		/// <summary>
		/// Shows the context menu at the specified position in this Map's client area.
		/// </summary>
		/// <param name="position">The position to show the menu at in this map's client area.</param>
		protected virtual void ShowContextMenu(Point position)
		{
			// The menu is built on first use and then reused, keeping its state between presses.
			if (contextMenu == null)
			{
				contextMenu = new MapContextMenu(this.Map, environment);
			}

			this.contextMenu.Position = position;
			MenuLooper looper = new MenuLooper(this.Map.Parent);
			// The menu's Position keeps client coordinates, while the looper shows the menu at the
			// screen point.
			looper.StartPresentation(this.contextMenu, this.Map.PointToScreen(new Point(position.X, position.Y)));
		}
	}
}
