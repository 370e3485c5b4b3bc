/*
 * Contract for a GPS source that raises PositionChanged and ConnectionLost, reports IsOpen, and is
 * shut by Close.
 */
using System;

namespace Garvelix.PelroZo.Navigation
{
	internal interface IGpsProvider
	{
		event EventHandler<PositionChangedEventArgs> PositionChanged;
		event EventHandler ConnectionLost;

		void Close ();

		bool IsOpen { get; }
		void OneSecondTimer ();
		void DispatchOtherData ();
		string NoLocationMessage { get; }
	}
}
