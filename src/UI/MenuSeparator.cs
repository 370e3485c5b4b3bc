using System;
using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// A thin line between groups of menu items. It can't be selected or activated.
	/// </summary>
	internal class MenuSeparator : MenuItem
	{
		public MenuSeparator()
		{
			this.Enabled = false;
		}

		internal override Size Measure(Graphics graphics, Font font, TextFormattingInformation textFormat)
		{
			return new Size(0, verticalPadding * 2 + 1);
		}

		internal override void Draw(Graphics graphics, Font font, TextFormattingInformation textFormat)
		{
			PelroZoUIDrawing.DrawMenuItemBackground(graphics, this.Bounds);

			// The line runs across the text area only, between the left and right padding.
			int y = this.Bounds.Y + this.Bounds.Height / 2;
			using (Pen pen = new Pen(Color.Gray))
				graphics.DrawLine(pen, this.Bounds.X + leftPadding, y, this.Bounds.Right - rightPadding, y);
		}
	}
}
