/*
 * Event arguments carrying a byte array; the same array reference is stored and returned by Data.
 */
using System;

namespace Garvelix.PelroZo.Briefing
{
	internal class ForecastDataEventArgs : EventArgs
	{
		private byte[] data;

		public ForecastDataEventArgs(byte[] data)
		{
			// No copy or null check.
			this.data = data;
		}

		public byte[] Data
		{
			get { return data; }
		}
	}
}
