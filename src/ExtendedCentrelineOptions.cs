/*
 * Holds the extended-centreline settings: whether the feature is on, a glideslope angle, and the
 * distance from the destination within which approach tools apply. Setters clamp numbers into
 * range and call NotifyPropertyChanged only when the stored value really changes.
 */
using System;
using Garvelix.Aviation.Managers;

namespace Garvelix.PelroZo
{
  public class ExtendedCentrelineOptions : BufferedOptions
  {
    private bool enableExtendedCentrelines = true;
    private double glideslope = 4;
    private double approachToolsDistance = 20;

    public double ApproachToolsDistance
    {
      get { return this.approachToolsDistance; }
      set
      {
        // Clamped to 5..40 before the change test; e.g. 50 is stored as 40 and 2 as 5.
        value = Math.Max(value, 5);
        value = Math.Min(value, 40);
        if (value != approachToolsDistance)
        {
          approachToolsDistance = value;
          NotifyPropertyChanged();
        }
      }
    }

    public bool EnableExtendedCentrelines
    {
      get { return this.enableExtendedCentrelines; }
      set
      {
        if (value != enableExtendedCentrelines)
        {
          enableExtendedCentrelines = value;
          NotifyPropertyChanged();
        }
      }
    }

    public double Glideslope
    {
      get { return this.glideslope; }
      set
      {
        value = Math.Min(value, 6);
        value = Math.Max(value, 2.5);
        if (value != glideslope)
        {
          glideslope = value;
          NotifyPropertyChanged();
        }
      }
    }
  }
}
