using Garvelix.Aviation.Weather.Forecasts;
using Garvelix.Mapping;
using System;

namespace Garvelix.PelroZo.Briefing
{
    /// <summary>
    /// Represents a set of atmospheric data used for weather routing.
    /// </summary>
    internal class AtmosphericModel
    {
        // The time period for which wind predictions in this model are true.
        private System.DateTime validTime;
        /// <summary>
        /// The validity period is only stored here. GetWind does not check it, so callers must pick
        /// a model whose period fits the time of interest.
        /// </summary>
        private System.TimeSpan validDuration;

        // Wind grids.
        private WindGrid windAltitude1000;
        /// <summary>
        /// Any grid may be null when its layer was not fetched. GetWind reports that case as
        /// Velocity.Invalid rather than throwing.
        /// </summary>
        private WindGrid windAltitude2000;
        private WindGrid windAltitude3000;
        private WindGrid windAltitude6000;
        private WindGrid windAltitude9000;
        private WindGrid windAltitude12000;
        private WindGrid windAltitude15000;
        /// <summary>
        /// The grid fields mirror the supported levels in AtmosphericModelRequirementManager.
        /// Adding a level needs matching changes in both classes.
        /// </summary>
        private WindGrid windFL100;
        private WindGrid windFL120;
        private WindGrid windFL140;
        private WindGrid windFL160;
        private WindGrid windFL180;
        private WindGrid windFL200;
        private WindGrid windFL220;
        private WindGrid windFL240;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="validTime">Start of validity period for this model.</param>
        /// <param name="validDuration">Duration of validity period for this model. </param>
        public AtmosphericModel(DateTime validTime, TimeSpan validDuration)
        {
            this.validTime = validTime;
            this.validDuration = validDuration;
        }

        /// <summary>
        /// Gets the wind at a particular position and altitude.
        /// </summary>
        /// <param name="position">The position</param>
        /// <param name="level">The vertical level.</param>
        /// <returns>The wind at the specified position and vertical level.</returns>
        public Velocity GetWind(EarthPosition position, VerticalPosition level)
        {
            if (level.Type == VerticalPositionType.Altitude)
            {
                // The altitude ranges match GetSupportedLevel, except that the ends are not
                // clamped the same way here. Any altitude at or below 1000 uses the 1000' grid,
                // but anything above 18000' is invalid.
                int altitude = level.GetAltitude(0); // Don't bother about the pressure setting, we don't supprt using pressure here anyway.
                if (altitude <= 1000)
                {
                    if (this.windAltitude1000 == null)
                    {
                        // Cannot calculate winds without the data - return invalid.
                        return Velocity.Invalid;
                    }

                    // An exact supported level, or one clamped to the ends, uses a single grid
                    // with no blending.
                    return this.windAltitude1000.GetWind(position);
                }
                else if (altitude > 1000 && altitude < 2000)
                {
                    // We've asked for winds at an altitude between our supported layers. We want winds interpolated between our lower and upper level layers.
                    return this.InterpolateWindsBetweenLevels(position, 1000, 2000, altitude, this.windAltitude1000, this.windAltitude2000);
                }
                else if (altitude == 2000)
                {
                    if (this.windAltitude2000 == null)
                    {
                        // Cannot calculate winds without the data - return invalid.
                        return Velocity.Invalid;
                    }

                    return this.windAltitude2000.GetWind(position);
                }
                else if (altitude > 2000 && altitude < 3000)
                {
                    // We've asked for winds at an altitude between our supported layers. We want winds interpolated between our lower and upper level layers.
                    return this.InterpolateWindsBetweenLevels(position, 2000, 3000, altitude, this.windAltitude2000, this.windAltitude3000);
                }
                else if (altitude == 3000)
                {
                    if (this.windAltitude3000 == null)
                    {
                        // Cannot calculate winds without the data - return invalid.
                        return Velocity.Invalid;
                    }

                    return this.windAltitude3000.GetWind(position);
                }
                else if (altitude > 3000 && altitude < 6000)
                {
                    // We've asked for winds at an altitude between our supported layers. We want winds interpolated between our lower and upper level layers.
                    return this.InterpolateWindsBetweenLevels(position, 3000, 6000, altitude, this.windAltitude3000, this.windAltitude6000);
                }
                else if (altitude == 6000)
                {
                    if (this.windAltitude6000 == null)
                    {
                        // Cannot calculate winds without the data - return invalid.
                        return Velocity.Invalid;
                    }

                    return this.windAltitude6000.GetWind(position);
                }
                else if (altitude > 6000 && altitude < 9000)
                {
                    // We've asked for winds at an altitude between our supported layers. We want winds interpolated between our lower and upper level layers.
                    return this.InterpolateWindsBetweenLevels(position, 6000, 9000, altitude, this.windAltitude6000, this.windAltitude9000);
                }
                else if (altitude == 9000)
                {
                    if (this.windAltitude9000 == null)
                    {
                        // Cannot calculate winds without the data - return invalid.
                        return Velocity.Invalid;
                    }

                    return this.windAltitude9000.GetWind(position);
                }
                else if (altitude > 9000 && altitude < 12000)
                {
                    // We've asked for winds at an altitude between our supported layers. We want winds interpolated between our lower and upper level layers.
                    return this.InterpolateWindsBetweenLevels(position, 9000, 12000, altitude, this.windAltitude9000, this.windAltitude12000);
                }
                else if (altitude == 12000)
                {
                    if (this.windAltitude12000 == null)
                    {
                        // Cannot calculate winds without the data - return invalid.
                        return Velocity.Invalid;
                    }

                    return this.windAltitude12000.GetWind(position);
                }
                else if (altitude > 12000 && altitude < 15000)
                {
                    // We've asked for winds at an altitude between our supported layers. We want winds interpolated between our lower and upper level layers.
                    return this.InterpolateWindsBetweenLevels(position, 12000, 15000, altitude, this.windAltitude12000, this.windAltitude15000);
                }
                else if (altitude >= 15000 && altitude <= 18000)
                {
                    if (this.windAltitude15000 == null)
                    {
                        // Cannot calculate winds without the data - return invalid.
                        return Velocity.Invalid;
                    }

                    return this.windAltitude15000.GetWind(position);
                }
                else
                {
                    // We have asked for an invalid altitude. Above 18000' we cannot get wind information.
                    return Velocity.Invalid;
                }
            }
            else if (level.Type == VerticalPositionType.FlightLevel)
            {
                // Flight levels only resolve between FL80 and FL260. Unlike GetSupportedLevel,
                // levels below FL80 are not clamped and give Invalid.
                if (level.Value >= 80 && level.Value <= 100)
                {
                    if (this.windFL100 == null)
                    {
                        // Cannot calculate winds without the data - return invalid.
                        return Velocity.Invalid;
                    }

                    return this.windFL100.GetWind(position);
                }
                else if (level.Value > 100 && level.Value < 120)
                {
                    // We've asked for winds at a level between our supported layers. We want winds interpolated between our lower and upper level layers.
                    return this.InterpolateWindsBetweenLevels(position, 100, 120, level.Value, this.windFL100, this.windFL120);
                }
                else if (level.Value == 120)
                {
                    if (this.windFL120 == null)
                    {
                        // Cannot calculate winds without the data - return invalid.
                        return Velocity.Invalid;
                    }

                    return this.windFL120.GetWind(position);
                }
                else if (level.Value > 120 && level.Value < 140)
                {
                    // We've asked for winds at a level between our supported layers. We want winds interpolated between our lower and upper level layers.
                    return this.InterpolateWindsBetweenLevels(position, 120, 140, level.Value, this.windFL120, this.windFL140);
                }
                else if (level.Value == 140)
                {
                    if (this.windFL140 == null)
                    {
                        // Cannot calculate winds without the data - return invalid.
                        return Velocity.Invalid;
                    }

                    return this.windFL140.GetWind(position);
                }
                else if (level.Value > 140 && level.Value < 160)
                {
                    // We've asked for winds at a level between our supported layers. We want winds interpolated between our lower and upper level layers.
                    return this.InterpolateWindsBetweenLevels(position, 140, 160, level.Value, this.windFL140, this.windFL160);
                }
                else if (level.Value == 160)
                {
                    if (this.windFL160 == null)
                    {
                        // Cannot calculate winds without the data - return invalid.
                        return Velocity.Invalid;
                    }

                    return this.windFL160.GetWind(position);
                }
                else if (level.Value > 160 && level.Value < 180)
                {
                    // We've asked for winds at a level between our supported layers. We want winds interpolated between our lower and upper level layers.
                    return this.InterpolateWindsBetweenLevels(position, 160, 180, level.Value, this.windFL160, this.windFL180);
                }
                else if (level.Value == 180)
                {
                    if (this.windFL180 == null)
                    {
                        // Cannot calculate winds without the data - return invalid.
                        return Velocity.Invalid;
                    }

                    return this.windFL180.GetWind(position);
                }
                else if (level.Value > 180 && level.Value < 200)
                {
                    // We've asked for winds at a level between our supported layers. We want winds interpolated between our lower and upper level layers.
                    return this.InterpolateWindsBetweenLevels(position, 180, 200, level.Value, this.windFL180, this.windFL200);
                }
                else if (level.Value == 200)
                {
                    if (this.windFL200 == null)
                    {
                        // Cannot calculate winds without the data - return invalid.
                        return Velocity.Invalid;
                    }

                    return this.windFL200.GetWind(position);
                }
                else if (level.Value > 200 && level.Value < 220)
                {
                    // We've asked for winds at a level between our supported layers. We want winds interpolated between our lower and upper level layers.
                    return this.InterpolateWindsBetweenLevels(position, 200, 220, level.Value, this.windFL200, this.windFL220);
                }
                else if (level.Value == 220)
                {
                    if (this.windFL220 == null)
                    {
                        // Cannot calculate winds without the data - return invalid.
                        return Velocity.Invalid;
                    }

                    return this.windFL220.GetWind(position);
                }
                else if (level.Value > 220 && level.Value < 240)
                {
                    // We've asked for winds at a level between our supported layers. We want winds interpolated between our lower and upper level layers.
                    return this.InterpolateWindsBetweenLevels(position, 220, 240, level.Value, this.windFL220, this.windFL240);
                }
                else if (level.Value >= 240 && level.Value <= 260)
                {
                    if (this.windFL240 == null)
                    {
                        // Cannot calculate winds without the data - return invalid.
                        return Velocity.Invalid;
                    }

                    return this.windFL240.GetWind(position);
                }
                else
                {
                    // Anything outside this range we consider to be invalid.
                    return Velocity.Invalid;
                }
            }
            else
            {
                // Invalid position in our atmospheric map - return null winds.
                return Velocity.Invalid;
            }
        }

        /// <summary>
        /// Returns the winds at the given altitude interpolated between two other layers.
        /// </summary>
        /// <param name="position">The position whose winds to retrieve.</param>
        /// <param name="lowerAltitude">The lower known altitude.</param>
        /// <param name="upperAltitude">The upper known altitude.</param>
        /// <param name="altitude">The known altitude.</param>
        /// <param name="lowerGrid">The lower known altitude wind grid.</param>
        /// <param name="upperGrid">The upper known altitude wind grid.</param>
        /// <returns>The interpolated value for the winds at the given altitude.</returns>
        private Velocity InterpolateWindsBetweenLevels(EarthPosition position, int lowerAltitude, int upperAltitude, int altitude, WindGrid lowerGrid, WindGrid upperGrid)
        {
            // Progress runs from 0 at the lower level to 1 at the upper level. For example, 4500
            // between 3000 and 6000 gives 1500 / 3000 = 0.5.
            if (lowerGrid != null && upperGrid != null)
            {
                // If we have both wind grids, use the wind grid winds taking into account how high (or low) at 'altitude' is between the upper and lower bounds set.
                double progress = (double)(altitude - lowerAltitude) / (double)(upperAltitude - lowerAltitude);
                return WindGrid.InterpolateWinds(lowerGrid.GetWind(position), upperGrid.GetWind(position), progress);
            }
            else if (lowerGrid != null && altitude <= (lowerAltitude + upperAltitude) / 2)
            {
                // If we have the lower wind grid and the requested altitude is in the lower half, use those winds.
                return lowerGrid.GetWind(position);
            }
            else if (upperGrid != null && altitude >= (lowerAltitude + upperAltitude) / 2)
            {
                // If we have the upper wind grid and the requested altitude is in the upper half, use those winds.
                return upperGrid.GetWind(position);
            }
            else
            {
                // Return invalid winds as we simply cannot calculate an accurate value at the position.
                return Velocity.Invalid;
            }
        }

        /// <summary>
        /// Gets or sets the wind at the FL100 level.
        /// </summary>
        public WindGrid WindFL100
        {
            get { return this.windFL100; }
            set { this.windFL100 = value; }
        }

        /// <summary>
        /// Gets or sets the wind at the FL120 level.
        /// </summary>
        public WindGrid WindFL120
        {
            get { return this.windFL120; }
            set { this.windFL120 = value; }
        }

        /// <summary>
        /// Gets or sets the wind at the FL140 level.
        /// </summary>
        public WindGrid WindFL140
        {
            get { return this.windFL140; }
            set { this.windFL140 = value; }
        }

        /// <summary>
        /// Gets or sets the wind at the FL160 level.
        /// </summary>
        public WindGrid WindFL160
        {
            get { return this.windFL160; }
            set { this.windFL160 = value; }
        }

        /// <summary>
        /// Gets or sets the wind at the FL180 level.
        /// </summary>
        public WindGrid WindFL180
        {
            get { return this.windFL180; }
            set { this.windFL180 = value; }
        }

        /// <summary>
        /// Gets or sets the wind at the FL200 level.
        /// </summary>
        public WindGrid WindFL200
        {
            get { return this.windFL200; }
            set { this.windFL200 = value; }
        }

        /// <summary>
        /// Gets or sets the wind at the FL220 level.
        /// </summary>
        public WindGrid WindFL220
        {
            get { return this.windFL220; }
            set { this.windFL220 = value; }
        }

        /// <summary>
        /// Gets or sets the wind at the FL240 level.
        /// </summary>
        public WindGrid WindFL240
        {
            get { return this.windFL240; }
            set { this.windFL240 = value; }
        }

        /// <summary>
        /// Gets or sets the wind at 1000'
        /// </summary>
        public WindGrid WindAltitude1000
        {
            get { return this.windAltitude1000; }
            set { this.windAltitude1000 = value; }
        }

        /// <summary>
        /// Gets or sets the wind at 2000'
        /// </summary>
        public WindGrid WindAltitude2000
        {
            get { return this.windAltitude2000; }
            set { this.windAltitude2000 = value; }
        }

        /// <summary>
        /// Gets or sets the wind at 3000'
        /// </summary>
        public WindGrid WindAltitude3000
        {
            get { return this.windAltitude3000; }
            set { this.windAltitude3000 = value; }
        }

        /// <summary>
        /// Gets or sets the wind at 6000'
        /// </summary>
        public WindGrid WindAltitude6000
        {
            get { return this.windAltitude6000; }
            set { this.windAltitude6000 = value; }
        }

        /// <summary>
        /// Gets or sets the wind at 9000'
        /// </summary>
        public WindGrid WindAltitude9000
        {
            get { return this.windAltitude9000; }
            set { this.windAltitude9000 = value; }
        }

        /// <summary>
        /// Gets or sets the wind at 12000'
        /// </summary>
        public WindGrid WindAltitude12000
        {
            get { return this.windAltitude12000; }
            set { this.windAltitude12000 = value; }
        }

        /// <summary>
        /// Gets or sets the wind at 15000'
        /// </summary>
        public WindGrid WindAltitude15000
        {
            get { return this.windAltitude15000; }
            set { this.windAltitude15000 = value; }
        }

        /// <summary>
        /// Gets the valid time for the atmospheric model.
        /// </summary>
        public DateTime ValidTime
        {
            // No Kind is enforced here. Comparisons against UTC epochs assume the creator passed
            // UTC.
            get { return this.validTime; }
        }

        /// <summary>
        /// Gets the valid duration for the atmospheric model, starting from <see cref="ValidTime"/>.
        /// </summary>
        public TimeSpan ValidDuration
        {
            get { return this.validDuration; }
        }
    }
}
