using Garvelix.PelroZo.Mapping;
using System.Drawing.Printing;
using System.Drawing;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Drawing
{
	#region PelroZoPrinter

	/// <summary>
	/// This is the base for printers to be used in this application. Each printer implementation lays out the map
	/// to the desired specification and each conversion between millimetets and the screen is therefore based on the
	/// desired preferences.
	/// </summary>
	internal abstract class PelroZoPrinter
	{
		#region Member Variables
		PrintingOptions options;
		PrintAction printAction;

		int dpi;
		#endregion

		#region Constructor

		protected PelroZoPrinter(PrintingOptions options, PrintAction printAction, int dpi)
		{
			this.options = options;
			this.printAction = printAction;
			this.dpi = dpi;
		}
		#endregion

		#region Utilities
		protected float MM(float mm)
		{
			// For example, 25.4 mm at 300 dpi gives 1 inch, which is 300 device units.
			float inches = mm / 25.4f;
			return inches * this.Dpi;
		}
		#endregion

		#region User-facing properties
		protected PrintingOptions Options
		{
			get
			{
				return options;
			}
		}

		protected int Dpi
		{
			get
			{
				return dpi;
			}
		}

		protected PrintAction PrintAction
		{
			get
			{
				return printAction;
			}
		}
		#endregion

		public virtual void BeginPrint()
		{
			;
		}

		public virtual void EndPrint()
		{
			;
		}

		/// <summary>
		/// The return value signals whether another page follows.
		/// </summary>
		public abstract bool PrintPage(DrawingContext context, Rectangle bounds, int extraSpace);
	}
	#endregion
}
