using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// Runs a touch menu over a control: shows the root item's sub items at a point, opens the
	/// sub menu of a tapped item beside it, activates a tapped item without sub items and then
	/// closes every menu it opened. A press outside the menus closes them too.
	/// </summary>
	internal class MenuLooper
	{
		private Control parent;
		private List<MenuPresenter> presenters = new List<MenuPresenter>();
		// Set by a press on a menu, so that lifting the finger that opened the menu from the
		// parent does not pick the row that appears under it.
		private bool pressed;

		/// <summary>
		/// The menus are shown as child controls of parent, over whatever else it holds.
		/// </summary>
		public MenuLooper(Control parent)
		{
			this.parent = parent;
		}

		/// <summary>
		/// Shows the root item's sub items with the top left corner at the given screen point, or
		/// as near to it as fits in the parent. The root gets its BeforePopup first, so it can
		/// fill or update its sub items; with none, nothing is shown.
		/// </summary>
		public void StartPresentation(MenuItem root, Point screenPoint)
		{
			Close();
			Open(root, parent.PointToClient(screenPoint));
		}

		private void Open(MenuItem item, Point location)
		{
			item.OnBeforePopup(EventArgs.Empty);
			if (item.SubItems.Count == 0)
				return;

			MenuPresenter presenter = new MenuPresenter(this, item);
			Rectangle area = parent.ClientRectangle;
			// Kept inside the parent: moved left or up by as much as it would overhang.
			location.X = Math.Max(area.X, Math.Min(location.X, area.Right - presenter.Width));
			location.Y = Math.Max(area.Y, Math.Min(location.Y, area.Bottom - presenter.Height));
			presenter.Location = location;

			parent.Controls.Add(presenter);
			presenter.BringToFront();
			presenters.Add(presenter);
			presenter.Capture = true;
		}

		/// <summary>
		/// True while the point is over one of the open menus.
		/// </summary>
		internal bool Contains(Point screenPoint)
		{
			return PresenterAt(screenPoint) != null;
		}

		private MenuPresenter PresenterAt(Point screenPoint)
		{
			// The newest menu lies on top.
			for (int i = presenters.Count - 1; i >= 0; i--)
			{
				if (presenters[i].RectangleToScreen(presenters[i].ClientRectangle).Contains(screenPoint))
					return presenters[i];
			}
			return null;
		}

		/// <summary>
		/// A finger pressed on a menu.
		/// </summary>
		internal void Press(Point screenPoint)
		{
			pressed = true;
			Track(screenPoint);
		}

		/// <summary>
		/// Highlights the row under a pressed finger.
		/// </summary>
		internal void Track(Point screenPoint)
		{
			if (!pressed)
				return;
			MenuPresenter presenter = PresenterAt(screenPoint);
			if (presenter != null)
				presenter.Select(presenter.ItemAt(presenter.PointToClient(screenPoint)));
		}

		/// <summary>
		/// Acts on the row the finger was lifted from.
		/// </summary>
		internal void Release(Point screenPoint)
		{
			if (!pressed)
			{
				KeepCapture();
				return;
			}
			pressed = false;

			MenuPresenter presenter = PresenterAt(screenPoint);
			MenuItem item = presenter == null ? null : presenter.ItemAt(presenter.PointToClient(screenPoint));
			if (item == null || !item.Enabled)
			{
				KeepCapture();
				return;
			}

			// Menus opened from deeper rows than this one are closed.
			int level = presenters.IndexOf(presenter);
			CloseFrom(level + 1);

			if (item.SubItems.Count > 0)
			{
				presenter.Select(item);
				Rectangle bounds = presenter.RectangleToScreen(item.Bounds);
				Point location = parent.PointToClient(new Point(bounds.Right, bounds.Top));
				// A sub menu that can't fit on the right opens to the left of its row instead.
				Open(item, location);
				if (presenters.Count > level + 1)
				{
					MenuPresenter subMenu = presenters[presenters.Count - 1];
					int rightOfRow = parent.PointToClient(new Point(bounds.Right, 0)).X;
					if (subMenu.Left < rightOfRow)
					{
						int leftOfRow = parent.PointToClient(new Point(bounds.Left, 0)).X;
						subMenu.Left = Math.Max(parent.ClientRectangle.X, leftOfRow - subMenu.Width);
					}
				}
				KeepCapture();
			}
			else
			{
				Close();
				item.PerformActivate();
			}
		}

		private void KeepCapture()
		{
			if (presenters.Count > 0)
				presenters[presenters.Count - 1].Capture = true;
		}

		/// <summary>
		/// Closes every menu this looper opened.
		/// </summary>
		internal void Close()
		{
			CloseFrom(0);
		}

		private void CloseFrom(int level)
		{
			if (level == 0)
				pressed = false;
			for (int i = presenters.Count - 1; i >= level; i--)
			{
				MenuPresenter presenter = presenters[i];
				presenters.RemoveAt(i);
				presenter.Capture = false;
				parent.Controls.Remove(presenter);
				presenter.Dispose();
			}
		}
	}
}
