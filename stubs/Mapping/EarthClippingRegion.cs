// Stand-in for Garvelix.Mapping.EarthClippingRegion (outside library): a longitude/latitude
// bounding box in degrees, West to East and South to North.
using System;

namespace Garvelix.Mapping
{
    public class EarthClippingRegion
    {
        public EarthClippingRegion(EarthPosition position)
            : this(position.LongitudeInDegrees, position.LatitudeInDegrees, position.LongitudeInDegrees, position.LatitudeInDegrees) { }

        /// <summary>The region just covering the positions.</summary>
        public EarthClippingRegion(EarthPosition[] positions) : this(positions[0])
        {
            for (int i = 1; i < positions.Length; i++) this.AddRangePoint(positions[i]);
        }

        public EarthClippingRegion(double furthestWest, double furthestNorth, double furthestEast, double furthestSouth)
        {
            this.FurthestWest = furthestWest;
            this.FurthestNorth = furthestNorth;
            this.FurthestEast = furthestEast;
            this.FurthestSouth = furthestSouth;
        }

        public double FurthestWest { get; set; }
        public double FurthestNorth { get; set; }
        public double FurthestEast { get; set; }
        public double FurthestSouth { get; set; }

        /// <summary>Width in degrees of longitude.</summary>
        public double Width { get { return this.FurthestEast - this.FurthestWest; } }

        /// <summary>Height in degrees of latitude.</summary>
        public double Height { get { return this.FurthestNorth - this.FurthestSouth; } }

        /// <summary>Width in nautical miles, measured along the middle latitude.</summary>
        public double GetApproximateWidth()
        {
            double middle = (this.FurthestNorth + this.FurthestSouth) / 2;
            return GreatCircle.CalculateDistance(new EarthPosition(this.FurthestWest, middle), new EarthPosition(this.FurthestEast, middle));
        }

        /// <summary>Height in nautical miles.</summary>
        public double GetApproximateHeight()
        {
            return GreatCircle.CalculateDistance(new EarthPosition(this.FurthestWest, this.FurthestSouth), new EarthPosition(this.FurthestWest, this.FurthestNorth));
        }

        /// <summary>Grows the region to take in the position.</summary>
        public void AddRangePoint(EarthPosition position)
        {
            if (!EarthPosition.IsValid(position)) return;
            this.FurthestWest = Math.Min(this.FurthestWest, position.LongitudeInDegrees);
            this.FurthestEast = Math.Max(this.FurthestEast, position.LongitudeInDegrees);
            this.FurthestSouth = Math.Min(this.FurthestSouth, position.LatitudeInDegrees);
            this.FurthestNorth = Math.Max(this.FurthestNorth, position.LatitudeInDegrees);
        }

        /// <summary>Grows the region to take in the other.</summary>
        public void Union(EarthClippingRegion other)
        {
            this.FurthestWest = Math.Min(this.FurthestWest, other.FurthestWest);
            this.FurthestEast = Math.Max(this.FurthestEast, other.FurthestEast);
            this.FurthestSouth = Math.Min(this.FurthestSouth, other.FurthestSouth);
            this.FurthestNorth = Math.Max(this.FurthestNorth, other.FurthestNorth);
        }

        /// <summary>Moves every edge outwards by the given nautical miles (kept within the world).</summary>
        public void Inflate(double miles)
        {
            double degreesLatitude = miles / 60.0;
            double widest = Math.Max(Math.Abs(this.FurthestNorth), Math.Abs(this.FurthestSouth));
            double cos = Math.Cos(Math.Min(widest, 89.0) * Math.PI / 180.0);
            double degreesLongitude = miles / (60.0 * cos);
            this.FurthestNorth = Math.Min(90, this.FurthestNorth + degreesLatitude);
            this.FurthestSouth = Math.Max(-90, this.FurthestSouth - degreesLatitude);
            this.FurthestWest = Math.Max(-180, this.FurthestWest - degreesLongitude);
            this.FurthestEast = Math.Min(180, this.FurthestEast + degreesLongitude);
        }

        public bool Contains(EarthPosition position)
        {
            return position.LongitudeInDegrees >= this.FurthestWest && position.LongitudeInDegrees <= this.FurthestEast
                && position.LatitudeInDegrees >= this.FurthestSouth && position.LatitudeInDegrees <= this.FurthestNorth;
        }

        /// <summary>True when the other region lies wholly inside this one.</summary>
        public bool Contains(EarthClippingRegion other)
        {
            return other.FurthestWest >= this.FurthestWest && other.FurthestEast <= this.FurthestEast
                && other.FurthestSouth >= this.FurthestSouth && other.FurthestNorth <= this.FurthestNorth;
        }

        /// <summary>True when the regions overlap or touch.</summary>
        public bool IntersectsWith(EarthClippingRegion other)
        {
            return other.FurthestWest <= this.FurthestEast && other.FurthestEast >= this.FurthestWest
                && other.FurthestSouth <= this.FurthestNorth && other.FurthestNorth >= this.FurthestSouth;
        }

        public EarthClippingRegion Clone()
        {
            return new EarthClippingRegion(this.FurthestWest, this.FurthestNorth, this.FurthestEast, this.FurthestSouth);
        }

        public override string ToString()
        {
            return "W" + this.FurthestWest + " N" + this.FurthestNorth + " E" + this.FurthestEast + " S" + this.FurthestSouth;
        }
    }
}
