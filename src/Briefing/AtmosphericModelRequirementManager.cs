using Garvelix.Aviation.Weather.Forecasts;
using Garvelix.Mapping;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace Garvelix.PelroZo.Briefing
{
    /// <summary>
    /// Maintains a record of the requests made so far to the current atmospheric model. This allows future requests to be reduced
    /// if they only need to request data for atmospheric layers or the like which have already been requested.
    /// </summary>
    internal class AtmosphericModelRequirementManager
    {
        /// <summary>
        /// Holds the minimal region which needs to be returned in order to satisfy all the requests made this far.
        /// </summary>
        private EarthClippingRegion requiredRegion;
        
        /// <summary>
        /// Holds the set of valid epochs for which data is required in order to satisfy all the requests made so far.
        /// </summary>
        private Dictionary<DateTime, bool> requiredEpochs;

        /// <summary>
        /// Holds the set of vertical levels for which data is required in order to satisfy all the requests made so far.
        /// </summary>
        private Dictionary<VerticalPosition, bool> requiredLevels;

        // Some specific wind level positions we are interested in.
        private static readonly VerticalPosition altitude1000 = new VerticalPosition(1000);
        /// <summary>
        /// Altitude levels come in steps of 1000' up to 3000', then in steps of 3000' up to 15000'.
        /// GetSupportedLevel brackets any altitude between two neighbouring entries of this ladder.
        /// </summary>
        private static readonly VerticalPosition altitude2000 = new VerticalPosition(2000);
        private static readonly VerticalPosition altitude3000 = new VerticalPosition(3000);
        private static readonly VerticalPosition altitude6000 = new VerticalPosition(6000);
        private static readonly VerticalPosition altitude9000 = new VerticalPosition(9000);
        private static readonly VerticalPosition altitude12000 = new VerticalPosition(12000);
        private static readonly VerticalPosition altitude15000 = new VerticalPosition(15000);
        /// <summary>
        /// Flight levels are spaced 20 apart, from FL100 to FL240. Requests below FL100 clamp to
        /// FL100, and requests above FL240 clamp to FL240.
        /// </summary>
        private static readonly VerticalPosition flightLevel100 = VerticalPosition.FlightLevel(100);
        private static readonly VerticalPosition flightLevel120 = VerticalPosition.FlightLevel(120);
        private static readonly VerticalPosition flightLevel140 = VerticalPosition.FlightLevel(140);
        private static readonly VerticalPosition flightLevel160 = VerticalPosition.FlightLevel(160);
        private static readonly VerticalPosition flightLevel180 = VerticalPosition.FlightLevel(180);
        private static readonly VerticalPosition flightLevel200 = VerticalPosition.FlightLevel(200);
        private static readonly VerticalPosition flightLevel220 = VerticalPosition.FlightLevel(220);
        private static readonly VerticalPosition flightLevel240 = VerticalPosition.FlightLevel(240);

        /// <summary>
        /// Constructor.
        /// </summary>
        public AtmosphericModelRequirementManager()
        {
            // Both dictionaries must exist before Reset runs, because Reset clears them and then
            // registers the current epoch through RegisterDateTimeRequirement.
            this.requiredEpochs = new Dictionary<DateTime, bool>();
            this.requiredLevels = new Dictionary<VerticalPosition, bool>();
            // After construction, the current 3-hour epoch is always required. If the current time
            // is not an exact epoch, the following epoch is required too.
            this.Reset();
        }

        /// <summary>
        /// Determines whether the specified vertical level is required in order to satisfy all requests registered so far.
        /// </summary>
        /// <param name="level">The vertical position.</param>
        /// <returns><c>true</c> if the level is already required; otherwise <c>false</c>.</returns>
        public bool IsLevelRequired(VerticalPosition level)
        {
            // Entries are only ever written as true, so a missing key and a false value both mean
            // the level is not required.
            bool value;
            if (this.requiredLevels.TryGetValue(level, out value))
            {
                return value;
            }

            return false;
        }

        /// <summary>
        /// Translates a vertical level into a level which we directly support. When using atmospheric information, returned winds do
        /// not tend to be particularly accurate for for any level. However, the intention is that the winds we would have returned for
        /// the requested level will be at least approximately correct when returning the wind of one of the supported neihbouring levels
        /// instead. The supported neighbouring level(s) is(are) returned in the first parameter. Where the requested level lies between
        /// the position of two supported levels the second parameter is filled in with the secondary supported level.
        /// </summary>
        /// <param name="level">The requested vertical level.</param>
        /// <param name="nextLevel">The next supported level.</param>
        /// <returns>The supported level.</returns>
        public static VerticalPosition GetSupportedLevel(VerticalPosition level, out VerticalPosition nextLevel)
        {
            // Invalid here means the requested level sits exactly on a supported level or beyond
            // the ends of the ladder, so no second level is needed for blending.
            nextLevel = VerticalPosition.Invalid;

            if (level.Type == VerticalPositionType.Altitude)
            {
                // Boundaries are inclusive at the supported levels. For example, 2000 returns 2000
                // alone, while 2500 returns 2000 with nextLevel 3000. At or below 1000 and at or
                // above 15000 the result clamps with no next level.
                int altitude = level.GetAltitude(0); // Don't bother about the pressure setting, we don't supprt using pressure here anyway.
                if (altitude <= 1000)
                {
                    return altitude1000;
                }
                else if (altitude > 1000 && altitude < 2000)
                {
                    nextLevel = altitude2000;
                    return altitude1000;
                }
                else if (altitude == 2000)
                {
                    return altitude2000;
                }
                else if (altitude > 2000 && altitude < 3000)
                {
                    nextLevel = altitude3000;
                    return altitude2000;
                }
                else if (altitude == 3000)
                {
                    return altitude3000;
                }
                else if (altitude > 3000 && altitude < 6000)
                {
                    nextLevel = altitude6000;
                    return altitude3000;
                }
                else if (altitude == 6000)
                {
                    return altitude6000;
                }
                else if (altitude > 6000 && altitude < 9000)
                {
                    nextLevel = altitude9000;
                    return altitude6000;
                }
                else if (altitude == 9000)
                {
                    return altitude9000;
                }
                else if (altitude > 9000 && altitude < 12000)
                {
                    nextLevel = altitude12000;
                    return altitude9000;
                }
                else if (altitude == 12000)
                {
                    return altitude12000;
                }
                else if (altitude > 12000 && altitude < 15000)
                {
                    nextLevel = altitude15000;
                    return altitude12000;
                }
                else if (altitude >= 15000)
                {
                    return altitude15000;
                }
                else
                {
                    // This branch is unreachable because the earlier conditions cover every int.
                    // It remains only as a guard if the ranges are ever edited.
                    throw new NotSupportedException();
                }
            }
            else if (level.Type == VerticalPositionType.FlightLevel)
            {
                // This uses the same pattern as altitudes. For example, FL130 returns FL120 with
                // nextLevel FL140, and FL90 clamps to FL100 alone.
                if (level.Value <= 100)
                {
                    return flightLevel100;
                }
                else if (level.Value > 100 && level.Value < 120)
                {
                    nextLevel = flightLevel120;
                    return flightLevel100;
                }
                else if (level.Value == 120)
                {
                    return flightLevel120;
                }
                else if (level.Value > 120 && level.Value < 140)
                {
                    nextLevel = flightLevel140;
                    return flightLevel120;
                }
                else if (level.Value == 140)
                {
                    return flightLevel140;
                }
                else if (level.Value > 140 && level.Value < 160)
                {
                    nextLevel = flightLevel160;
                    return flightLevel140;
                }
                else if (level.Value == 160)
                {
                    return flightLevel160;
                }
                else if (level.Value > 160 && level.Value < 180)
                {
                    nextLevel = flightLevel180;
                    return flightLevel160;
                }
                else if (level.Value == 180)
                {
                    return flightLevel180;
                }
                else if (level.Value > 180 && level.Value < 200)
                {
                    nextLevel = flightLevel200;
                    return flightLevel180;
                }
                else if (level.Value == 200)
                {
                    return flightLevel200;
                }
                else if (level.Value > 200 && level.Value < 220)
                {
                    nextLevel = flightLevel220;
                    return flightLevel200;
                }
                else if (level.Value == 220)
                {
                    return flightLevel220;
                }
                else if (level.Value > 220 && level.Value < 240)
                {
                    nextLevel = flightLevel240;
                    return flightLevel220;
                }
                else if (level.Value >= 240)
                {
                    return flightLevel240;
                }
                else
                {
                    throw new NotSupportedException();
                }
            }
            else
            {
                // We don't support other types of level and don't anticipate needing to.
                return VerticalPosition.Invalid;
            }
        }

        /// <summary>
        /// Registers a vertical level that is required in order to complete weather calculations.
        /// Where necessary translates the level into a level which we directly support.
        /// When using atmospheric information, returned winds do not tend to be particularly
        /// accurate for for any level. However, the intention is that the winds we would have returned
        /// for the requested level will be at least approximately correct when returning the wind
        /// of the closest neighbouring level instead.
        /// </summary>
        /// <param name="level">The requested vertical level.</param>
        /// <returns></returns>
        public bool RegisterLevelRequirement(VerticalPosition level)
        {
            // The method returns true whenever at least one new level was added, so the caller
            // knows a fresh forecast request is needed.
            bool wasUpdateRequired = false;

            switch (level.Type)
            {
                case VerticalPositionType.Altitude:
                case VerticalPositionType.FlightLevel:
                    {
                        VerticalPosition nextLevel;
                        // Both the supported level and its upper neighbour are registered.
                        // AtmosphericModel.GetWind needs both grids to blend between them, and
                        // with only one grid it answers only for the nearer half of the gap.
                        VerticalPosition supportedLevel = GetSupportedLevel(level, out nextLevel);

                        if (supportedLevel == VerticalPosition.Invalid)
                        {
                            // Some error while assigning a supported level.
                            return false;
                        }

                        if (!this.IsLevelRequired(supportedLevel))
                        {
                            // The level is not required yet so mark it as required.
                            wasUpdateRequired = true;
                            this.requiredLevels[supportedLevel] = true;
                        }

                        // If the next level is not supported/required, mark that as required as well.
                        if (nextLevel != VerticalPosition.Invalid && !this.IsLevelRequired(nextLevel))
                        {
                            wasUpdateRequired = true;
                            this.requiredLevels[nextLevel] = true;
                        }
                    }
                    break;
                case VerticalPositionType.Pressure:
                    // Level types other than Altitude, FlightLevel and Pressure fall through the
                    // switch and return false without registering anything.
                    throw new NotSupportedException();
            }

            return wasUpdateRequired;
        }

        /// <summary>
        /// Returns all levels which are required to satisfy all requests registered so far.
        /// </summary>
        /// <returns>The list of required levels.</returns>
        public List<VerticalPosition> GetRequiredLevels()
        {
            List<VerticalPosition> ret = new List<VerticalPosition>();

            foreach (KeyValuePair<VerticalPosition, bool> kvp in this.requiredLevels)
            {
                if (kvp.Value)
                {
                    ret.Add(kvp.Key);
                }
            }

            return ret;
        }

        /// <summary>
        /// Registers a DateTime at which an atmospheric model is required. We actually only support requesting atmospheric models for
        /// a particular 3 hourly epoch. This rounds the requested time value down to actually request data for the epoch in which it lies.
        /// Data is also requested for at least the following epoch.
        /// </summary>
        /// <param name="time">The UTC requested date/time.</param>
        /// <returns></returns>
        public bool RegisterDateTimeRequirement(DateTime time)
        {
            // Epoch keys are UTC times with a Kind of Utc. Accepting local or unspecified times
            // would put keys in the dictionary that never match the UTC epochs built here.
            if (time.Kind != DateTimeKind.Utc)
            {
                throw new ArgumentException("time");
            }

            // The hour is rounded down to a multiple of 3. For example, 14:40 gives 12, so the
            // containing epoch is 12:00 and 15:00 is added as the following epoch.
            int ourHours = (time.Hour / 3) * 3;
            DateTime containingTime = new DateTime(time.Year, time.Month, time.Day, ourHours, 0, 0);
            // MinValue marks "no following epoch". It can never collide with a real epoch because
            // the next epoch is always at least 3 hours past a valid date.
            DateTime containingTimePlusOne = DateTime.MinValue;

            // Ensure the containing time has a kind of time.
            containingTime = DateTime.SpecifyKind(containingTime, DateTimeKind.Utc);

            // If the time was not an exact multiple of 3 hours, then also request the next epoch.
            if ((time - containingTime).TotalHours != 0)
            {
                // AddHours handles day rollover. For example, 22:30 gives a containing epoch of
                // 21:00 and a following epoch of 00:00 on the next day.
                containingTimePlusOne = containingTime.AddHours(3);
            }
            
            bool wasUpdateRequired = false;

            if (!this.IsEpochRequired(containingTime))
            {
                this.requiredEpochs[containingTime] = true;
                wasUpdateRequired = true;
            }

            if (containingTimePlusOne != DateTime.MinValue && !this.IsEpochRequired(containingTimePlusOne))
            {
                this.requiredEpochs[containingTimePlusOne] = true;
                wasUpdateRequired = true;
            }

            return wasUpdateRequired;
        }

        /// <summary>
        /// Determines whether the specified epoch is required in order to satisfy all requests registered so far.
        /// </summary>
        /// <param name="epoch">The epoch date/time</param>
        /// <returns><c>true</c> if the epoch is already required; otherwise <c>false</c>.</returns>
        private bool IsEpochRequired(DateTime epoch)
        {
            bool value;
            if (this.requiredEpochs.TryGetValue(epoch, out value))
            {
                return value;
            }

            return false;
        }

        /// <summary>
        /// Returns all levels epochs which are required to satisfy all requests registered so far.
        /// </summary>
        /// <returns>The list of required epochs.</returns>
        public List<DateTime> GetRequiredEpochs()
        {
            List<DateTime> ret = new List<DateTime>();

            // Low hours for the returned epochs will be based on the current hour.
            int currentHour = (DateTime.UtcNow.Hour / 3) * 3;
            // DateTime.UtcNow is read four times here. Across a midnight boundary the parts can
            // come from different instants.
            DateTime lowHour = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, currentHour, 0, 0);
            lowHour = DateTime.SpecifyKind(lowHour, DateTimeKind.Utc);

            foreach (KeyValuePair<DateTime, bool> kvp in this.requiredEpochs)
            {
                // We only ever want to return data for the current or a future epoch, so don't return data
                // for absolutely required epochs which precede the current one.
                if (kvp.Value && kvp.Key >= lowHour)
                {
                    ret.Add(kvp.Key);
                }
            }

            return ret;
        }

        /// <summary>
        /// Retrieves the required horizontal region of atmosphere.
        /// </summary>
        /// <returns>The required region of atmosphere.</returns>
        public EarthClippingRegion GetRequiredRegion()
        {
            // This is null until the first RegisterInterestedPosition call after construction or
            // Reset. GenerateForecastRequest calls ToString on it directly.
            return this.requiredRegion;
        }

        /// <summary>
        /// Registers a position of interest in our area of required atmosphere.
        /// </summary>
        /// <param name="position">The position to register.</param>
        /// <returns><c>true</c> if an update was required; otherwise <c>false</c>.</returns>
        public bool RegisterInterestedPosition(EarthPosition position)
        {
            EarthClippingRegion ecr = new EarthClippingRegion(position);
            // The position is padded by 1 degree of longitude and 0.5 degree of latitude, then
            // clamped to the valid ranges of -180 to 180 and -90 to 90.
            ecr.FurthestWest = Math.Max(Math.Floor(position.LongitudeInDegrees - 1), -180);
            ecr.FurthestEast = Math.Min(Math.Ceiling(position.LongitudeInDegrees + 1), 180);
            ecr.FurthestSouth = Math.Max(Math.Floor(position.LatitudeInDegrees - 0.5), -90);
            ecr.FurthestNorth = Math.Min(Math.Ceiling(position.LatitudeInDegrees + 0.5), 90);

            // Each edge is snapped outward to a 10-degree boundary, so nearby positions share the
            // same region and rarely trigger a new request. For example, a longitude of 3.2 pads
            // to 2 and 5, then snaps to 0 and 10.
            ecr.FurthestWest = Math.Floor(ecr.FurthestWest / 10) * 10;
            ecr.FurthestEast = Math.Ceiling(ecr.FurthestEast / 10) * 10;
            ecr.FurthestSouth = Math.Floor(ecr.FurthestSouth / 10) * 10;
            ecr.FurthestNorth = Math.Ceiling(ecr.FurthestNorth / 10) * 10;

            bool wasUpdateRequired = false;

            // The first position sets the region outright. Later positions only ever grow it and
            // never shrink it, until Reset.
            if (this.requiredRegion == null)
            {
                this.requiredRegion = ecr;
                wasUpdateRequired = true;
            }
            else
            {
                // If we need to expand our required region to include the new position we need to update.
                if (ecr.FurthestWest < this.requiredRegion.FurthestWest
                    || ecr.FurthestEast > this.requiredRegion.FurthestEast
                    || ecr.FurthestSouth < this.requiredRegion.FurthestSouth
                    || ecr.FurthestNorth > this.requiredRegion.FurthestNorth)
                {
                    // The edges are merged individually, so the region becomes the bounding box of
                    // every snapped box registered so far.
                    this.requiredRegion.FurthestWest = Math.Min(this.requiredRegion.FurthestWest, ecr.FurthestWest);
                    this.requiredRegion.FurthestEast = Math.Max(this.requiredRegion.FurthestEast, ecr.FurthestEast);
                    this.requiredRegion.FurthestSouth = Math.Min(this.requiredRegion.FurthestSouth, ecr.FurthestSouth);
                    this.requiredRegion.FurthestNorth = Math.Max(this.requiredRegion.FurthestNorth, ecr.FurthestNorth);
                    wasUpdateRequired = true;
                }
            }

            return wasUpdateRequired;
        }

        /// <summary>
        /// Makes a request to use with CloudSDK based on the current requirement record.
        /// </summary>
        /// <param name="model">The requested model.</param>
        /// <returns>The ForecastRequest as XML.</returns>
        public string GenerateForecastRequest(DateTime model)
        {
            // Create an XML settings class and specify formatting.
            XmlWriterSettings writerSettings = new XmlWriterSettings();
            writerSettings.Indent = true;
            writerSettings.Encoding = System.Text.Encoding.UTF8;

            // Create an XML writer using the specified settings.
            using (MemoryStream stream = new MemoryStream())
            {
                // The writer is not disposed. Flush before the stream is rewound is what makes the
                // written bytes visible to the reader.
                XmlWriter xwriter = XmlWriter.Create(stream, writerSettings);
                xwriter.WriteStartDocument();
                xwriter.WriteStartElement("ForecastRequest");

                // Write the model attribute.
                xwriter.WriteAttributeString("Model", model.ToString("yyyyMMddHH"));

                // Write out epochs we require.
                xwriter.WriteStartElement("Epochs");
                // Only the current and future epochs are written. Past registered epochs are
                // silently left out of the request.
                List<DateTime> requiredEpochTimes = this.GetRequiredEpochs();

                foreach (DateTime epoch in requiredEpochTimes)
                {
                    xwriter.WriteStartElement("Epoch");
                    xwriter.WriteAttributeString("ValidTime", epoch.ToString("yyyyMMddHH"));
                    xwriter.WriteEndElement();
                }

                xwriter.WriteEndElement();

                // Write out the data we require.
                xwriter.WriteStartElement("Data");
                // This throws if no position has been registered since construction or Reset,
                // because the required region is then null.
                xwriter.WriteAttributeString("Region", this.GetRequiredRegion().ToString()); // Wind data request region.

                List<VerticalPosition> requiredLevels = this.GetRequiredLevels();

                string layerType;
                string layerValue;

                foreach (VerticalPosition level in requiredLevels)
                {
                    xwriter.WriteStartElement("Wind");
                    // WindGrid converts each VerticalPosition into the layer type and value
                    // strings that the request expects.
                    WindGrid.GetLayerDetails(level, out layerType, out layerValue);
                    xwriter.WriteAttributeString("LayerType", layerType);
                    xwriter.WriteAttributeString("LayerValue", layerValue);
                    xwriter.WriteEndElement();
                }

                xwriter.WriteEndElement();

                xwriter.WriteEndElement();
                xwriter.WriteEndDocument();
                xwriter.Flush();

                // Read the XML into a string.
                stream.Seek(0, SeekOrigin.Begin);
                // The stream is read with the same encoding the writer used. StreamReader consumes
                // the UTF-8 byte order mark, if one is present, instead of returning it as text.
                using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
                {
                    return sr.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Resets all requirements for atmospheric models back to defaults (i.e. the starting state of the CloudSDK instance).
        /// </summary>
        public void Reset()
        {
            // The requirement state is cleared before the current epoch is re-registered.
            // Reversing this order would wipe the epoch that was just added.
            this.requiredLevels.Clear();
            this.requiredRegion = null;
            this.requiredEpochs.Clear();
            this.RegisterDateTimeRequirement(DateTime.UtcNow);
        }
    }
}
