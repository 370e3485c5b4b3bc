/*
 * Static helpers for map scale denominators. They snap a scale to a nearby fixed zoom level, and
 * format a scale either as a short label or as a rounded 1:n ratio.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Mapping
{
    internal static class MapScaleUtilities
    {
        /// <summary>
        /// An exact match with a fixed size is returned as is. Otherwise the method finds the pair
        /// of fixed sizes around the scale and snaps to one of them when the scale lies inside that
        /// pair's snap zone.
        /// </summary>
        public static double SnapScale(double scale)
        {
            // Determine whether we're close to a fixed zoom.  
            foreach (double fixedScale in FixedZoomSizes)
            {
                double actualScale = (double)fixedScale;
                if (actualScale == scale)
                {
                    return scale;
                }
            }
            
            // Scales below 2,500 or above 10,000,000 have no bracketing pair, so they are returned
            // unchanged.
            for (int i = 0; i < FixedZoomSizes.Length - 1; i++)
            {
                if (FixedZoomSizes[i] < scale && FixedZoomSizes[i + 1] > scale)
                {
                    double lower = FixedZoomSizes[i];
                    double upper = FixedZoomSizes[i + 1];

                    double maxLowerThreshold;
                    double minUpperThreshold;

                    // Outside the 250,000 to 1,000,000 band, each snap zone is the smaller of 10%
                    // or a quarter of the gap. For example, between 10,000 and 25,000 the zones
                    // are 10,000 to 11,000 and 22,727 to 25,000, so 10,500 gives 10,000 while
                    // 15,000 stays unchanged.
                    if (scale < 250000 || scale > 1000000)
                    {
                        maxLowerThreshold = Math.Min(lower * 1.1, (upper-lower) * 0.25 + lower);
                        minUpperThreshold = Math.Max(upper / 1.1, (upper - lower) * 0.75 + lower);
                    }
                    else
                    {
                        // Inside the band, both thresholds are the midpoint, so every scale except
                        // the exact midpoint snaps. For example, 320,000 between 250,000 and
                        // 350,000 gives 350,000.
                        maxLowerThreshold = (lower + upper) / 2;
                        minUpperThreshold = (lower + upper) / 2;
                    }

                    if (scale < maxLowerThreshold)
                    {
                        return lower;
                    }
                    if (scale > minUpperThreshold)
                    {
                        return upper;
                    }
                }
            }
            return scale;
        }

        public static double[] FixedZoomSizes
        {
            get
            {
                // A new array is built on every read, so a caller's changes never affect later
                // reads.
                return new double[]
                    {
                        2500,
                        5000,
                        10000,
                        25000,
                        50000,
                        100000,
                        250000,
                        350000,
                        500000,
                        750000,
                        1000000,
                        2000000,
                        3000000,
                        5000000,
                        10000000
                    };
            }
        }

        public static string GetShortZoomLevel(double scale)
        {
            string scaleString;
            // Values from 995,000 upward are shown in millions. For example, 1,500,000 gives
            // "1.5m", while 995,000 becomes 0.995, whose fraction is over 0.9, and gives "1m".
            if (scale >= 995000)
            {
                scale = scale / 1000000;
                if (scale % 1 >= 0.1 && scale % 1 <= 0.9) 
                    scaleString = scale.ToString("f1") + "m";
                else
                    scaleString = scale.ToString("f0") + "m";
            }
            else if (scale >= 25000)
            {
                scale = scale / 1000;
                // Thousands are rounded to the nearest 5: 252,000 becomes 252, then "250k".
                scale = Math.Round(scale / 5) * 5;
                scaleString = scale.ToString("f0") + "k";
            }
            else if (scale >= 1000)
            {
                scale = scale / 1000;
                scaleString = scale.ToString("f0") + "k";
            }
            else
            {
                scaleString = scale.ToString("f0");
            }
            return scaleString;
        }

        public static string GetFriendlyZoomLevel(double scale2)
        {
            int ratio;
            // Rounded ratio for friendly appearance
            if (scale2 >= 25000)
                ratio = Math.Max(Convert.ToInt32(scale2) / 5000 * 5000, 5000);
            else if (scale2 >= 5000)
                ratio = Math.Max(Convert.ToInt32(scale2) / 1000 * 1000, 1000);
            else
                ratio = Math.Max(Convert.ToInt32(scale2) / 100 * 100, 100);

            return "1:" + ratio.ToString("n0");
        }
    }
}
