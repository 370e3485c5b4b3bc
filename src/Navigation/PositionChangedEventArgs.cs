/*
 * Carries one GPS fix from a provider, such as the simulator, to handlers of its PositionChanged
 * event.
 */
using System;

namespace Garvelix.PelroZo.Navigation
{
  class PositionChangedEventArgs : EventArgs
  {
    private NativeGpsPosition position;
    
    public PositionChangedEventArgs( NativeGpsPosition position)
    {
      this.position = position;
    }

    public NativeGpsPosition Position
    {
      get { return position; }
    }
  }

}
