using System;
using System.Drawing;
using System.Windows.Forms;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// Shows the sub items of one menu item as a column of rows and lets the user pick one. The
	/// looper that created it opens it, opens the presenters of sub menus next to it and closes
	/// them all.
	/// </summary>
	internal class MenuPresenter : DoubleBufferedControl
	{
		private MenuItem item;
		private MenuLooper looper;
		private Font font;

		internal MenuPresenter(MenuLooper looper, MenuItem item)
		{
			this.looper = looper;
			this.item = item;
			this.font = FontSizing.CreateReadingFont(FontSizing.NormalFontType.Large, FontStyle.Regular);

			item.Presenter = this;
			foreach (MenuItem child in item.SubItems)
			{
				child.ParentItem = item;
				child.Selected = false;
			}
			LayoutItems();
		}

		/// <summary>
		/// The item whose sub items this presenter shows.
		/// </summary>
		internal MenuItem Item
		{
			get { return item; }
		}

		/// <summary>
		/// Called by the items when their text, state or selection changes; the rows are laid out
		/// again and redrawn.
		/// </summary>
		public void NotifyChildItemsChanged()
		{
			LayoutItems();
			Invalidate();
		}

		private void LayoutItems()
		{
			Size size = Size.Empty;
			using (Bitmap bitmap = new Bitmap(1, 1))
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				foreach (MenuItem child in item.SubItems)
				{
					child.desiredSize = child.Measure(graphics, font, TextFormattingInformation.LeftCentreTextFormat);
					size.Width = Math.Max(size.Width, child.desiredSize.Width);
					size.Height += child.desiredSize.Height;
				}
			}

			int y = 0;
			foreach (MenuItem child in item.SubItems)
			{
				child.Bounds = new Rectangle(0, y, size.Width, child.desiredSize.Height);
				y += child.desiredSize.Height;
			}

			if (ClientSize != size)
				ClientSize = size;
		}

		internal MenuItem ItemAt(Point point)
		{
			foreach (MenuItem child in item.SubItems)
			{
				if (child.Bounds.Contains(point))
					return child;
			}
			return null;
		}

		/// <summary>
		/// Highlights one enabled row, or none for null.
		/// </summary>
		internal void Select(MenuItem selection)
		{
			foreach (MenuItem child in item.SubItems)
				child.Selected = (child == selection && child.Enabled);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Point screenPoint = PointToScreen(new Point(e.X, e.Y));
			// While a menu is open it keeps the mouse, so a press anywhere else closes the menus.
			if (!looper.Contains(screenPoint))
			{
				looper.Close();
				return;
			}
			looper.Press(screenPoint);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (e.Button == MouseButtons.Left)
				looper.Track(PointToScreen(new Point(e.X, e.Y)));
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			looper.Release(PointToScreen(new Point(e.X, e.Y)));
		}

		protected override void Paint(DrawingContext context)
		{
			Graphics graphics = context.Graphics;
			PelroZoUIDrawing.DrawMenuItemBackground(graphics, ClientRectangle);
			foreach (MenuItem child in item.SubItems)
				child.Draw(graphics, font, TextFormattingInformation.LeftCentreTextFormat);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (item.Presenter == this)
					item.Presenter = null;
				foreach (MenuItem child in item.SubItems)
					child.Selected = false;
				if (font != null)
				{
					font.Dispose();
					font = null;
				}
			}
			base.Dispose(disposing);
		}
	}
}
