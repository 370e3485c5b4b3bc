/*
 * A colour button preset with six fixed colours and white text; the text constructor chains to the
 * parameterless one and then sets the label.
 */
using System.Runtime.CompilerServices;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;

namespace Garvelix.PelroZo.UI
{
	class SkdImageButton : SkdColorButton
	{
		public SkdImageButton()
		{
			SetColors(Color.FromArgb(252, 152, 89), Color.FromArgb(250, 113, 26), Color.FromArgb(225, 90, 5), Color.FromArgb(163, 66, 4), Color.FromArgb(252, 166, 112), Color.FromArgb(122, 49, 3));
			this.ForeColor = Color.White;
		}

		public SkdImageButton(string text)
			: this()
		{
			Text = text;
		}
	}
}
