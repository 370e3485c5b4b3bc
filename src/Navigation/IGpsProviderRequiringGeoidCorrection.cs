/*
 * Extends the GPS source contract with a CorrectGpsAltitude event.
 */
using System;

namespace Garvelix.PelroZo.Navigation
{
	internal interface IGpsProviderRequiringGeoidCorrection : IGpsProvider
	{
		event EventHandler<CorrectAltitudeEventArgs> CorrectGpsAltitude;
	}
}
