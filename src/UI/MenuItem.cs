using System;
using System.Drawing;
using System.Collections.Generic;
using Garvelix.PelroZo.Drawing;
using System.Windows.Forms;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// One entry of a touch menu. Its presenter sets its bounds and it redraws itself. Property
	/// changes are reported to the parent item's presenter, which lays out the child items.
	/// </summary>
	internal class MenuItem
	{
		internal static int verticalPadding = ScaledRendering.ScaleInt(5), leftPadding = ScaledRendering.ScaleInt(10), rightPadding = ScaledRendering.ScaleInt(20), expandArrowWidth = ScaledRendering.ScaleInt(4), expandArrowHeight = ScaledRendering.ScaleInt(6);
		private static Bitmap gradientBitmap;

		private string text = string.Empty;
		private bool enabled = true, selected, @checked;
		private List<MenuItem> subItems;
		private MenuPresenter presenter;
		private Rectangle bounds;
		internal Size desiredSize;
		private MenuItem parentItem;

		public event EventHandler Activate;
		public event EventHandler BeforePopup;

		public MenuItem()
		{
			this.subItems = new List<MenuItem>();
		}

		public MenuItem(string text) : this()
		{
			this.text = text;
		}

		public void PerformActivate()
		{
			SkdButtonBase.PlayActivationSound();
			this.OnActivate(EventArgs.Empty);
		}
		protected virtual void OnActivate(EventArgs e)
		{
			if (this.Activate != null)
				this.Activate(this, e);
		}

		protected internal virtual void OnBeforePopup(EventArgs e)
		{
			if (this.BeforePopup != null)
				this.BeforePopup(this, e);
		}

		// measure the size of MenuItem which is proveded by the context in the form of object 
		//(class)textformat. To be able to measure the size of the Menu item it also require the
		//the font used to draw the MenuItem and the reference to grahics object which draws the
		// given object as required.
		internal virtual Size Measure(Graphics graphics, Font font, TextFormattingInformation textFormat)
		{
			// Adds the left and right padding and the padding above and below the text, so the
			// text area in Draw matches this measurement.
			Size size = IndependentText.MeasureText(graphics, this.Text, font, textFormat);
			size.Width += leftPadding + rightPadding;
			size.Height += verticalPadding * 2;
			return size;
		}

		// Function that actually  draws the element( here text of the menuItem) provided in the parameters.It uses the
		//graphics object provided in the parameters just to draw the item into bounds (provided in the parameter)
		// with the text format and using the font given in parameters. If the menuItem is selected it draws
		// the text in white with a shadow, otherwise in the given colour
		protected void DrawForegroundText(Graphics graphics, string text, Font font, Rectangle bounds, TextFormattingInformation textFormat, System.Drawing.Color color)
		{
			if (this.Selected)
			{
				// Draws a dark grey copy one pixel down and right as a shadow, then the white text
				// at the original place.
				bounds.Offset(1, 1);
				IndependentText.DrawText(graphics, text, font, bounds, textFormat, Color.FromArgb(64, 64, 64));
				bounds.Offset(-1, -1);
				IndependentText.DrawText(graphics, text, font, bounds, textFormat, Color.White);
			}
			else
			{
				IndependentText.DrawText(graphics, text, font, bounds, textFormat, color);
			}
		}

		// Function drawing the menuitem provied with the textformat context
		internal virtual void Draw(Graphics graphics, Font font, TextFormattingInformation textFormat)
		{
			// If the menu item is selected draw the selection rectangle otherwise
			// draw the menu item background
			if(this.Selected)
			{
				PelroZoUIDrawing.DrawListItemSelectionRectangle(graphics, this.Bounds);
			}
			else
			{
				PelroZoUIDrawing.DrawMenuItemBackground(graphics, this.Bounds); 
			}
			
			if(this.Checked)
			{
				// A checked item gets a strip half the left padding wide on its left edge, inside
				// the padding, so the strip never overlaps the text.
				PelroZoUIDrawing.DrawListItemSelectionRectangle(graphics, new Rectangle(this.Bounds.X, this.Bounds.Y, leftPadding / 2, this.Bounds.Height));
			}

			
			Rectangle rect = this.Bounds;
			// Removes the same padding that Measure added, leaving the area the text was measured
			// for.
			rect.Inflate(0, -verticalPadding);
			rect.X += leftPadding;
			rect.Width -= leftPadding + rightPadding;
												
			// Menu Item is enabled then draw it in white otherwise draw it in gray
			Color textColor = this.Enabled ? Color.White : Color.Gray;

			this.DrawForegroundText(graphics, this.Text, font, rect, textFormat, textColor);

			// Now if this Menu item has sub items draw an arrow pointing right,
			// white when selected and yellow otherwise
			if (this.SubItems.Count > 0)
			{
				Rectangle arrowContainerBounds = this.Bounds;
				// The arrow is centred in the right padding and centred vertically. With the
				// scaled sizes at 20, 4 and 6, for bounds 100 by 30 at the origin it sits at X 88
				// and Y 12; the next step moves it to Y 13.
				rect = new Rectangle(arrowContainerBounds.Right - rightPadding / 2 - expandArrowWidth / 2, this.Bounds.Top + this.Bounds.Height / 2 - expandArrowHeight / 2, expandArrowWidth, expandArrowHeight);
				// Shifts the arrow down by a quarter of its height.
				rect.Y += expandArrowHeight / 4;
				Color arrowColor = this.Selected ? Color.White : Color.Yellow;

				using (Brush brush = new SolidBrush(arrowColor))
				{
					GraphicsExtensions.FillPolygon(graphics, brush, new PointF[] { new PointF(rect.X, rect.Y), new PointF(rect.Right, rect.Y + rect.Height / 2), new PointF(rect.X, rect.Bottom) });
				}
			}
		}

		public bool Checked
		{
			get { return this.@checked; }
			set
			{
				if (value != this.@checked)
				{
					this.@checked = value;
					this.RequestRedraw();
				}
			}
		}
		
		public MenuItem ParentItem
		{
			get
			{
				return this.parentItem;
			}
			internal set
			{
				this.parentItem = value;
			}
		}		 

		internal bool Selected
		{
			get { return this.selected; }
			set
			{
				if (value != this.selected)
				{
					this.selected = value;
					this.RequestRedraw();
				}
			}
		}

		// property returning the presenter of Menuitem
		internal MenuPresenter Presenter
		{
			get { return this.presenter; }
			set { this.presenter = value; }
		}

		// property return the bounds  of Menuitem
		internal Rectangle Bounds
		{
			get { return this.bounds; }
			set { this.bounds = value; }
		}

		// Text to be shown with the Menuitem
		public string Text
		{
			get { return this.text; }
			set
			{
				if (value != this.text)
				{
					this.text = value;
					this.RequestRedraw();
				}
			}
		}

		// Whether the menuItem is enabled
		public bool Enabled
		{
			get { return this.enabled; }
			set
			{
				if (value != this.enabled)
				{
					this.enabled = value;
					this.RequestRedraw();
				}
			}
		}

		/// <summary>
		/// Items with no parent, or whose parent has no presenter yet, trigger no redraw; they are
		/// drawn at the next layout.
		/// </summary>
		private void RequestRedraw()
		{
			if (this.ParentItem != null && this.ParentItem.Presenter != null)
				this.ParentItem.Presenter.NotifyChildItemsChanged();
		}

		// Returns the sub items of this menu item.
		public List<MenuItem> SubItems
		{
			get { return this.subItems; }
		}
	}
}
