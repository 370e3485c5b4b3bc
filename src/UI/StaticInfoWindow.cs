using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Windows.Forms;

using Garvelix.Aviation;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// Implementation of a static info window that has some content in it.
	/// </summary>
	class StaticInfoWindow : ScaledUIControl
	{
		#region Constructor
		/// <summary>
		/// Class constructor.
		/// </summary>
		public StaticInfoWindow(DataManager dataManager, Aerodrome airfield)
		{
			this.airfield = airfield;
			this.dataManager = dataManager;
			// The plates are rendered lazily on the first paint, once the client size is known.
			this.plateImages = new List<Bitmap>();

			string title = airfield.Name;
			if(airfield.IcaoEntity != null)
				title += " (" + airfield.IcaoEntity.Identifier + ")";
			this.Title = title;

			pageUpButton = SkdColorButton.CreateBlue("Pg Up");
			// Paging starts on the first page, so Page Up begins disabled.
			pageUpButton.Enabled = false;
			pageUpButton.Activate += new EventHandler(OnPageButtonActivate);
			pageDownButton = SkdColorButton.CreateBlue("Pg Dn");
			pageDownButton.Activate += new EventHandler(OnPageButtonActivate);

			// Page Down is enabled or disabled in EnsurePlateImages, once the page count is known.
			this.Buttons.AddRange(new SkdButtonBase[] { pageDownButton, pageUpButton });
		}
		#endregion

		#region Event handling
		/// <summary>
		/// Called when one of the Page Up or Page Down buttons are pressed.
		/// </summary>
		void OnPageButtonActivate(object sender, EventArgs e)
		{
			if(sender == this.pageUpButton)
				this.AnimatePreviousPage();
			else
				this.AnimateNextPage();
		}
		#endregion

		#region Drawing
		/// <summary>
		/// Disposes of the resources used by this control.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		/// <summary>
		/// Draws this control.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			this.EnsurePlateImages();
			// pageNumber must be a valid index here. EnsurePlateImages clamps it after a re-render
			// that produces fewer pages.
			Bitmap buffer = this.plateImages[this.pageNumber];
			e.Graphics.DrawImage(buffer, 0, 0);
		}

		/// <summary>
		/// Draws the background of this control.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// Do nothing.
		}

		/// <summary>
		/// Makes sure that the static plate images array contains the right number of images for this control.
		/// </summary>
		void EnsurePlateImages()
		{
			// Check - if the plates are the wrong size, clear the list and redraw all the plates.
			if(this.plateImages.Count == 0 ||
				this.plateImages[0].Width != this.ClientRectangle.Width ||
				this.plateImages[0].Height != this.ClientRectangle.Height)
			{
				// Draw hourglass.
				Cursor.Current = Cursors.WaitCursor;

				// Destroy the existing plate images.
				foreach(Bitmap currentBitmap in this.plateImages)
					currentBitmap.Dispose();
				this.plateImages.Clear();

				// Create the plate printer and connect it up to the airfield.
				ApproachPlatePrinter platePrinter = new ApproachPlatePrinter(
					PrintingOptions.Screen, this.dataManager, this.airfield,
					PrintAction.PrintToScreen, ScaledRendering.DotsPerInch);
				platePrinter.BeginPrint();
				// The map page is skipped; only the plate pages are rendered.
				platePrinter.SkipMap();

				// Draw useful pages.
				bool morePages;
				// PrintPage reports whether more pages follow, so at least one bitmap is always
				// produced and plateImages is never empty afterwards.
				do
				{
					Bitmap newBitmap = new Bitmap(this.ClientRectangle.Width, this.ClientRectangle.Height, NativeSupport.DisplayPixelFormat);
					using(Graphics newGraphics = Graphics.FromImage(newBitmap))
					{
						newGraphics.Clear(Color.White);
						morePages = platePrinter.PrintPage(new DrawingContext(newGraphics, newBitmap),
							new Rectangle(0, 0, this.ClientRectangle.Width - 1, this.ClientRectangle.Height - 1),
							0);
					}
					this.plateImages.Add(newBitmap);
				}
				while(morePages);

				Cursor.Current = Cursors.Default;
				if(this.pageNumber > this.plateImages.Count - 1)
					this.pageNumber = this.plateImages.Count - 1;
				this.pageUpButton.Enabled = this.pageNumber > 0;
				this.pageDownButton.Enabled = this.pageNumber < this.plateImages.Count - 1;
			}
		}

		/// <summary>
		/// Gets whether the title bar border should be drawn.
		/// </summary>
		protected internal override bool TitleBarBorder
		{
			get { return false; }
		}
		#endregion

		#region Page navigation
		int PageNumber
		{
			get
			{
				return this.pageNumber;
			}
			set
			{
				if(value != this.pageNumber)
				{
					this.pageNumber = value;
					this.Invalidate();
					this.pageUpButton.Enabled = value > 0;
					// The button states are updated only when the page actually changes.
					this.pageDownButton.Enabled = value < this.plateImages.Count - 1;
				}
			}
		}

		/// <summary>
		/// Animates the pane to move to the previous page.
		/// </summary>
		void AnimatePreviousPage()
		{
			this.EnsurePlateImages();
			if(this.pageNumber == 0)
				return;
			// The animation runs before the page number changes, and it uses the bitmaps for the
			// current and target pages.
			BitmapAnimationTools.AnimateBitmaps(this,
				this.plateImages[this.PageNumber - 1], this.plateImages[this.PageNumber],
				false, 200);
			this.PageNumber--;
		}

		/// <summary>
		/// Animates the pane to move to the next page.
		/// </summary>
		void AnimateNextPage()
		{
			this.EnsurePlateImages();
			if(this.pageNumber >= this.plateImages.Count - 1)
				return;
			BitmapAnimationTools.AnimateBitmaps(this,
				this.plateImages[this.PageNumber], this.plateImages[this.PageNumber + 1],
				true, 200);
			this.PageNumber++;
		}
		#endregion		

		#region Internal variables
		Aerodrome airfield;
		DataManager dataManager;
		
		SkdButtonBase pageUpButton, pageDownButton;

		/// <summary>
		/// The images that should be drawn when this control is paged to a certain point.
		/// </summary>
		List<Bitmap> plateImages;
		
		int pageNumber;
		#endregion
	}
}
