/*
 * Converts between earth positions (longitude and latitude) and screen pixels using a Mercator
 * projection that supports zooming, rotation and panning. World-to-local conversion runs in two
 * stages. The core stage clamps latitude, applies the Mercator log-tan formula, scales by a
 * Mercator number and pixels per mile, and rotates. The shell stage then shifts by the middle of
 * the client bounds and by the pixel offset; local-to-world undoes both stages in reverse order.
 * Changing the scale or the rotation captures the current centre, re-centres on it, recomputes the
 * cached sizes and clipping region, and raises an event.
 */
using System;


using System.Drawing;

using Garvelix.Mapping;

using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	public class MercatorProjection : PortableProjection
	{
		
		/// <summary>
		/// Only a starting value: the constructor replaces it through the Scale setter.
		/// </summary>
		private double pixelsPerMile = 18;

		/// <summary>
		/// Factor for converting degrees to radians (pi/180), held as a float.
		/// </summary>
		private const float DEGTORAD = 0.017453292F;
		/// <summary>
		/// Used by Scale to turn pixels per mile into a 1:N ratio, together with dpi.
		/// </summary>
		public const double INCHESINANAUTICALMILE = 72913.3858;
		/// <summary>
		/// Default multiplier applied to radians on both axes; CreateProjectionFor uses this
		/// constant directly rather than the per-instance fields.
		/// </summary>
		private const double MERCATORNUMBER = 2040;

		private float dpi;
		/// <summary>
		/// Stays Empty until ClientBounds is set, so the clipping region computed during
		/// construction comes from a zero-size rectangle grown by the 10-pixel margin.
		/// </summary>
		private RectangleF clientBounds = RectangleF.Empty;

		/// <summary>
		/// The cos/sin of +rotation are used by LocalToWorldCore and those of -rotation by
		/// WorldToLocalCore; the initial 1 and 0 match a rotation of zero.
		/// </summary>
		private float cosRotation = 1.0F;
		private float cosInvRotation = 1.0F;

		/// <summary>
		/// Reset to EarthPosition.Unknown whenever the offset or bounds change, and recomputed
		/// lazily by the CentrePoint getter.
		/// </summary>
		private EarthPosition cachedCentrePoint;

		/// <summary>
		/// Pixel shift added after the core transform; SetCentrePointCore chooses it so that the
		/// centre position lands in the middle of the client bounds.
		/// </summary>
		private PointF pixelOffset = PointF.Empty;
		/// <summary>
		/// Pixel lengths of fractions of a mile, kept at or above small minimums by CalculateScale.
		/// </summary>
		private float eighthMile;
		private float sixthMile;
		private float quarterMile;
		private float halfMile;
		private float wholeMile;

		private float rotation;
		private float sinRotation;
		private float sinInvRotation;

		private EarthClippingRegion screenClippingRegion = null;

		/// <summary>
		/// Shared by every CreateProjectionFor call and rebuilt only when a different dpi is
		/// requested.
		/// </summary>
		private static MercatorProjection referenceProjection;

		//Longitude Mercator number
		public double mercatorNumberLon = MERCATORNUMBER;

		//Latitude Mercator number
		public double mercatorNumberLat = MERCATORNUMBER;

		public event EventHandler VisibleAreaChanged;

		public event EventHandler ScaleChanged;

		public event EventHandler RotationChanged;


		#region Constructors
		/// <summary>
		/// CalculateScale is called explicitly because the Scale setter reaches CalculateScale only
		/// when the resulting pixels per mile differs from 18; at 96 dpi it becomes about
		/// 96*72913.39/500000 ≈ 14.0.
		/// </summary>
		public MercatorProjection(float dpi)
		{
			this.dpi = dpi;
			this.Scale = 500000;
			this.CalculateScale();
		}

		#endregion

		/// <summary>
		/// Compares bounds, offset, pixels per mile and rotation only; dpi and the Mercator numbers
		/// are not compared.
		/// </summary>
		public static bool AreProjectionsEqual(MercatorProjection p1, MercatorProjection p2)
		{
			return (p1.clientBounds == p2.clientBounds) && (p1.pixelOffset == p2.pixelOffset) && (p1.pixelsPerMile == p2.pixelsPerMile) && (p1.rotation == p2.rotation);
		}

		/// <summary>
		/// Builds a projection of pixelSize that fits the region plus a borderMiles margin. Heights
		/// are measured in unshifted core coordinates on the reference projection, taking the
		/// points GreatCircle.CalculatePosition gives from the north-west corner with 0 and from
		/// the south-west corner with 180.
		/// </summary>
		public static MercatorProjection CreateProjectionFor(EarthClippingRegion region, double borderMiles, SizeF pixelSize, float dpi)
		{
			if (referenceProjection == null || referenceProjection.dpi != dpi)
			{
				referenceProjection = new MercatorProjection(dpi);
				referenceProjection.ClientBounds = new RectangleF(0.0F, 0.0F, 800.0F, 600.0F);
				referenceProjection.Scale = 100000;
				referenceProjection.CentrePoint = EarthPosition.PelroZo;
			}

			// Get the height of the whole thing
			float y = referenceProjection.WorldToLocalCore(GreatCircle.CalculatePosition(new EarthPosition(region.FurthestWest, region.FurthestNorth), 0, borderMiles)).Y;
			// Core Y grows southward because latitude is multiplied by a negative factor, so y2
			// exceeds y and height is positive.
			float y2 = referenceProjection.WorldToLocalCore(GreatCircle.CalculatePosition(new EarthPosition(region.FurthestWest, region.FurthestSouth), 180.0, borderMiles)).Y;
			float height = y2 - y;

			// Now find the latitude of the centre of that
			PointF p = new PointF(0.0F, y + height/2);
			// Mercator spacing is not linear in latitude, so the pixel midpoint is converted back
			// to get the centre latitude. The reference projection has no rotation, so X does not
			// affect the result.
			double fakeCentreLatitude = referenceProjection.LocalToWorldCore(p).LatitudeInDegrees;
			EarthPosition fakeCentrePoint = new EarthPosition((region.FurthestWest + region.FurthestEast)/2, fakeCentreLatitude);

			// The east–west span is radians times MERCATORNUMBER; borderMiles*2 is added to it as
			// the same unit. xRatio is target pixels per that unit.
			double lon1 = region.FurthestWest * DEGTORAD * MERCATORNUMBER;
			double lon2 = region.FurthestEast * DEGTORAD * MERCATORNUMBER;
			double lonRange = lon2 - lon1;
			lonRange += borderMiles*2;
			double xRatio  = pixelSize.Width / lonRange;
			// yRatio is reference pixels per target pixel, so dividing the reference pixels per
			// mile by it makes the height fill pixelSize.Height. For example, a height of 300 px
			// into 600 px gives a ratio of 0.5, which doubles the pixels per mile.
			double yRatio  = (double)height / pixelSize.Height;

			double newYRatio = referenceProjection.pixelsPerMile / yRatio;

			// The smaller ratio is taken so that both dimensions fit.
			double idealPixelsPerMile = Math.Min(xRatio, newYRatio);

			MercatorProjection newProjection = new MercatorProjection(dpi);
			newProjection.ClientBounds = new RectangleF(0, 0, pixelSize.Width, pixelSize.Height);
			// The scale is set before CentrePoint so the offset computed for the centre uses the
			// final scale.
			newProjection.PixelsPerMile = idealPixelsPerMile;
			newProjection.CentrePoint = fakeCentrePoint;

			return newProjection;
		}

		#region Updating the scale
		protected virtual void OnRotationChanged(EventArgs e)
		{
			if(RotationChanged != null)
			{
				RotationChanged(this, e);
			}
		}

		protected virtual void OnVisibleAreaChanged (EventArgs e)
		{
			if (VisibleAreaChanged != null) 
			{
				VisibleAreaChanged (this,e);
			}
		}
		#endregion

		/// <summary>
		/// Copies state field by field after the constructor's default setup. Events, the cached
		/// centre and the Mercator numbers are not copied, so the clone uses the default
		/// multipliers. The clipping region is rebuilt from its four extents.
		/// </summary>
		public MercatorProjection Clone()
		{

			MercatorProjection mercatorProjection = new MercatorProjection(dpi);

			mercatorProjection.clientBounds = this.clientBounds;
			mercatorProjection.pixelOffset = this.pixelOffset;
			mercatorProjection.pixelsPerMile = this.pixelsPerMile;
			mercatorProjection.rotation = this.rotation;
			mercatorProjection.eighthMile = this.eighthMile;
			mercatorProjection.sixthMile = this.sixthMile;
			mercatorProjection.quarterMile = this.quarterMile;
			mercatorProjection.halfMile = this.halfMile;
			mercatorProjection.wholeMile = this.wholeMile;
			mercatorProjection.cosRotation = this.cosRotation;
			mercatorProjection.sinRotation = this.sinRotation;
			mercatorProjection.cosInvRotation = this.cosInvRotation;
			mercatorProjection.sinInvRotation = this.sinInvRotation;
			mercatorProjection.screenClippingRegion = new EarthClippingRegion(this.screenClippingRegion.FurthestWest,this.screenClippingRegion.FurthestNorth,this.screenClippingRegion.FurthestEast,this.screenClippingRegion.FurthestSouth);
			return mercatorProjection;
		}

		/// <summary>
		/// Pixel to earth: the shell shift is removed, then the core transform is inverted with
		/// clamping.
		/// </summary>
		public EarthPosition LocalToWorld(PointF point)
		{
			double longitude = point.X;
			double latitude = point.Y;

			LocalToWorldShell(ref longitude, ref latitude);
			LocalToWorldCore(ref longitude, ref latitude, true);

			return EarthPosition.FromRadians(longitude, latitude);
		}

		/// <summary>
		/// Skips the shell, so the point is taken as core coordinates relative to the unshifted
		/// projection origin.
		/// </summary>
		public EarthPosition LocalToWorldCore(PointF point)
		{
			double longitude = point.X;
			double latitude = point.Y;

			LocalToWorldCore(ref longitude, ref latitude, true);

			return EarthPosition.FromRadians(longitude, latitude);
		}
		/// <summary>
		/// Exact reverse of WorldToLocalShell: it subtracts the offset, the half-size and the
		/// bounds origin.
		/// </summary>
		protected void LocalToWorldShell(ref double longitude, ref double latitude)
		{
			longitude -= pixelOffset.X;
			latitude -= pixelOffset.Y;

			longitude -= (float)(this.ClientBounds.Width / 2);
			longitude -= this.ClientBounds.X;
			
			latitude -= (float)(this.ClientBounds.Height / 2);
			latitude -= this.ClientBounds.Y;
		}

		/// <summary>
		/// Together with CoreToLocal, this moves between screen pixels and core coordinates using
		/// only the shell shift.
		/// </summary>
		public PointF LocalToCore(PointF point)
		{
			double longitude = point.X;
			double latitude = point.Y;
			
			this.LocalToWorldShell(ref longitude, ref latitude);
			return new PointF((float)longitude, (float)latitude);
		}

		public PointF CoreToLocal(PointF point)
		{
			double longitude = point.X;
			double latitude = point.Y;
			
			this.WorldToLocalShell(ref longitude, ref latitude);
			return new PointF((float)longitude, (float)latitude);
		}

		public PointF WorldToLocal(EarthPosition l)
		{
			double longitude = l.LongitudeInRadians;
			double latitude = l.LatitudeInRadians;

			this.WorldToLocalCore(ref longitude, ref latitude, true);

			this.WorldToLocalShell(ref longitude, ref latitude);
			return new PointF((float)longitude, (float)latitude);
		}

		public PointF WorldToLocalCore(EarthPosition l)
		{
			double longitude = l.LongitudeInRadians;
			double latitude = l.LatitudeInRadians;

			this.WorldToLocalCore(ref longitude, ref latitude, true);
			return new PointF((float)longitude, (float)latitude);
		}

		/// <summary>
		/// Clamps latitude to ±1.5705 rad, just inside ±pi/2, where tan(pi/4+phi/2) grows without
		/// bound. When the centre is east of 90°, longitudes between about -90° and -180° gain 2pi,
		/// so points across the antimeridian plot to the east. For example, with the centre at
		/// 170°, -175° (-3.054 rad) becomes 3.229 rad (185°). The mirror rule applies for centres
		/// west of -90°.
		/// </summary>
		protected void WorldToLocalCore(ref double longitude, ref double latitude, bool truncate)
		{
			if (truncate)
			{
				latitude = Math.Min(Math.Max(latitude, -1.5705), 1.5705);
			}

			if (this.CentrePoint.LongitudeInDegrees > 90 && longitude < -1.57 && longitude > -3.141591653589793)
			{
				longitude += 6.283185307179586;
			}
			else
			{
				if (this.CentrePoint.LongitudeInDegrees < -90 && longitude > 1.57 && longitude < 3.141591653589793)
				{
					longitude -= 6.283185307179586;
				}
			}

			//A.K.A. WorldToSphere
			latitude = Math.Log(Math.Tan((latitude * 0.5 + 0.78539816339744828)));
			
			// The log-tan value is the Mercator y: 0 at the equator and about 0.881 at 45°. The
			// negative factor places north at smaller pixel Y.
			longitude = longitude * this.mercatorNumberLon * this.pixelsPerMile;
			latitude = latitude * -this.mercatorNumberLat * this.pixelsPerMile;

			if (this.rotation != 0)
			{	
				// Rotates by -rotation; LocalToWorldCore rotates by +rotation to undo it.
				double newLongitude = (this.cosInvRotation * longitude) - (this.sinInvRotation * latitude);
				double newLatitude = (this.sinInvRotation * longitude) + (this.cosInvRotation * latitude);

				longitude = newLongitude;
				latitude = newLatitude;	
			}
		}

		/// <summary>
		/// Inverse of WorldToLocalCore in reverse order: unrotate, divide out the scale factors,
		/// then latitude = 2*(atan(exp(y)) - pi/4).
		/// </summary>
		protected void LocalToWorldCore(ref double longitude, ref double latitude, bool truncate)
		{
			//Unrotate the point
			if (this.rotation != 0)
			{	
				double newLongitude = (this.cosRotation * longitude) - (this.sinRotation * latitude);
				double newLatitude = (this.sinRotation * longitude) + (this.cosRotation * latitude);
				
				longitude = newLongitude;
				latitude = newLatitude;
			}


			// Scale down the point
			longitude /= pixelsPerMile;
			// Dividing by the negative Mercator number restores the sign flipped in
			// WorldToLocalCore.
			latitude /= pixelsPerMile;
			
			longitude /= mercatorNumberLon;
			latitude /= - mercatorNumberLat;
			
			// A.K.A. SphereToWorld
			latitude = Math.Atan(Math.Exp(latitude));
			latitude -= 0.78539816339744828;
			latitude /= 0.5;
			
			// With truncate set, results are clamped to ±pi/2 latitude and ±pi longitude;
			// LocalFromLocal passes false, so values beyond these survive.
			if (truncate)
			{
				if (latitude > 1.5707963267948966)
				{
					latitude = 1.5707963267948966;
				}
				else
				{
					if (latitude < -1.57079632679489662)
					{
						latitude = -1.57079632679489662;
					}
				}
				if (longitude > 3.1415926535897931)
				{
					longitude = 3.1415926535897931;
				}
				else
				{
					if (longitude < -3.1415926535897931)
					{
						longitude = -3.1415926535897931;
					}
				}
			}
		}

		protected void WorldToLocalShell(ref double longitude, ref double latitude)
		{	
			latitude += (float)(this.ClientBounds.Height / 2) + this.ClientBounds.Y;
			longitude += (float)(this.ClientBounds.Width / 2) + this.ClientBounds.X;
			latitude += this.pixelOffset.Y;
			longitude += this.pixelOffset.X;
		}

		public override PointF WorldToLocalPlatform(EarthPosition position)
		{
			return this.WorldToLocal(position);
		}

		public override EarthPosition LocalToWorldPlatform(PointF point)
		{
			return this.LocalToWorld(point);
		}

		/// <summary>
		/// The bounds are grown by 10 pixels on every side before converting, so the region extends
		/// slightly past the visible area.
		/// </summary>
		private void CalculateEarthClippingRegion()
		{
			RectangleF bounds = this.ClientBounds;
			bounds.X -= 10.0F;
			bounds.Y -= 10.0F;
			bounds.Width += 20.0F;
			bounds.Height += 20.0F;
			this.screenClippingRegion = this.GetEarthClippingRegion(bounds);
		}

		/// <summary>
		/// All four corners are converted and added to the region because, under rotation, any of
		/// them can be the furthest in a given direction.
		/// </summary>
		public EarthClippingRegion GetEarthClippingRegion(RectangleF bounds)
		{
			EarthPosition upperLeft = this.LocalToWorld(new PointF(bounds.Left, bounds.Top));

			EarthClippingRegion clippingRegion = new EarthClippingRegion(upperLeft);

			clippingRegion.AddRangePoint(this.LocalToWorld(new PointF(bounds.Right, bounds.Top)));
			clippingRegion.AddRangePoint(this.LocalToWorld(new PointF(bounds.Right, bounds.Bottom)));		
			clippingRegion.AddRangePoint(this.LocalToWorld(new PointF(bounds.Left, bounds.Bottom)));	

			return clippingRegion;
		}

		/// <summary>
		/// The floors keep small features visible when zoomed far out; at 2 pixels per mile,
		/// EighthMile would be 0.25 but is raised to 0.5.
		/// </summary>
		private void CalculateScale()
		{
			this.eighthMile = (float) Math.Max((float) (this.pixelsPerMile * 0.125), 0.5F);
			this.sixthMile = (float) Math.Max((float) (this.pixelsPerMile * 0.166), 0.5F);
			this.quarterMile = (float) Math.Max((float) (this.pixelsPerMile * 0.25), 0.75F);
			this.halfMile = (float) Math.Max((float) (this.pixelsPerMile * 0.5), 0.75F);
			this.wholeMile = (float) Math.Max((float) this.pixelsPerMile, 1.0F);
			this.CalculateEarthClippingRegion();
		}

		protected virtual void OnScaleChanged(EventArgs e)
		{
			if (this.ScaleChanged != null)
			{
				this.ScaleChanged(this, EventArgs.Empty);
			}
		}

		#region Properties
		/////////////////////
		public RectangleF ClientBounds
		{
			get
			{
				return this.clientBounds;
			}
			set
			{
				// Only a real change clears the cached centre, recomputes the clipping region and
				// raises VisibleAreaChanged.
				if (value != this.ClientBounds)
				{
					this.clientBounds = value;
					this.cachedCentrePoint = EarthPosition.Unknown;
					this.CalculateEarthClippingRegion();
					this.OnVisibleAreaChanged(EventArgs.Empty);
				}
			}
		}

		public float Rotation
		{
			get
			{
				return this.rotation;
			}

			set
			{
				// The remainder keeps the sign, so -370 becomes -10; the value is then rounded to
				// 0.1°. The centre is captured before the change because the getter depends on the
				// current rotation.
				value = (float)Math.Round((double)(value % 360F), 1);
				if (value != this.rotation)
				{
					EarthPosition currentCentre = this.CentrePoint;

					this.rotation = value;

					this.cosRotation = (float)Math.Cos((double)(rotation*DEGTORAD));
					this.cosInvRotation = (float)Math.Cos((double)(rotation*-DEGTORAD));

					this.sinRotation = (float)Math.Sin((double)(rotation*DEGTORAD));
					this.sinInvRotation = (float)Math.Sin((double)(rotation*-DEGTORAD));

					this.SetCentrePointCore(currentCentre);
					this.CalculateEarthClippingRegion();
					
					OnRotationChanged(EventArgs.Empty);
				}
			}
		}

		// Affects CentrePoint.  Get method doesn't take it into account, Set method
		// allows it to be changed, but just has effect on centrepoint incidentally.
		public PointF PixelOffset
		{
			get 
			{
				return this.pixelOffset;
			}
			set 
			{
				// The offset is passed through GetValidPixelOffset before it is stored; setting
				// the offset changes which position CentrePoint reports.
				value = this.GetValidPixelOffset(value);

				this.pixelOffset = value;
				this.cachedCentrePoint = EarthPosition.Unknown;
				this.CalculateEarthClippingRegion();
				this.OnVisibleAreaChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Forms a polygon from the core positions of the four world corners, with latitude clamped
		/// by WorldToLocalCore. If PolygonUtilities.PointInPolygon rejects value, value is replaced
		/// by the first edge intersection with the segment from value to the origin. If no edge
		/// intersects, value is returned unchanged.
		/// </summary>
		private PointF GetValidPixelOffset(PointF value)
		{
			PointF[] southWards = new PointF[]{
				this.WorldToLocalCore(new EarthPosition(-180, 90)),
				this.WorldToLocalCore(new EarthPosition(180, 90)),
				this.WorldToLocalCore(new EarthPosition(180, -90)),
				this.WorldToLocalCore(new EarthPosition(-180, -90)),
			};
			if (!PolygonUtilities.PointInPolygon(southWards, value))
			{
				int i = 0;

				int j = southWards.Length-1;

				while (i < southWards.Length)
				{
					PointF linePoint1 = southWards[i];
					PointF linePoint2 = southWards[j];
					PointF intersection;
					if (PolygonUtilities.DoLinesIntersect(linePoint1, linePoint2, value, new PointF(0, 0), out intersection))
					{
						value = intersection;
						break;
					}
					// j takes the current i before i advances, so each pass tests the edge from
					// the previous corner; the first pass closes the polygon via the last corner.
					j = i++;
				}
			}
			return value;
		}

		public RectangleF TranslateRectangleFromLocalToWorld(RectangleF bounds)
		{
			// Shifts by the negative pixel offset and by half of the rectangle's own size; the
			// size is unchanged.
			bounds.X += -this.PixelOffset.X - (bounds.Width / 2);
			bounds.Y += -this.PixelOffset.Y - (bounds.Height / 2);

			return bounds;
		}

		public override RectangleF GetClientBoundsInPlatformCoordinates()
		{	
			return this.ClientBounds;
		}

		public RectangleF GetClientBoundsInWorldCoordinates()
		{
			return this.TranslateRectangleFromLocalToWorld(this.ClientBounds);
		}

		/// <summary>
		/// The getter converts the middle of the client bounds lazily and returns (0,0) if the
		/// cached result is not valid. The setter ignores invalid positions.
		/// </summary>
		public EarthPosition CentrePoint
		{ 
			get 
			{
				if (this.cachedCentrePoint == EarthPosition.Unknown)
				{
					this.cachedCentrePoint = this.LocalToWorld(new PointF(this.ClientBounds.X + (this.ClientBounds.Width / 2), this.ClientBounds.Y + (this.ClientBounds.Height / 2)));
				}
				if (EarthPosition.IsValid(this.cachedCentrePoint))
				{
					return this.cachedCentrePoint;
				}
				return new EarthPosition(0.0, 0.0);
			}

			set 
			{
				if (!EarthPosition.IsValid(value))
				{
					return;
				}
				this.SetCentrePointCore(value);
				
				this.CalculateEarthClippingRegion();
				this.OnVisibleAreaChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Zeroes the offset first so WorldToLocal measures the position without the old shift. For
		/// 800x600 bounds at (0,0) and core coordinates (600.4, -49.4), current is (1000.4, 250.6)
		/// and the offset becomes (400-1000, 300-251) = (-600, 49).
		/// </summary>
		private void SetCentrePointCore(EarthPosition value)
		{
			try
			{
				pixelOffset = new PointF(0, 0);
				cachedCentrePoint = EarthPosition.Unknown;
				PointF current = WorldToLocal(value);
				pixelOffset = new PointF((float)(this.ClientBounds.Width/2 + this.ClientBounds.X - (int)Math.Round((double)current.X)), (float)this.ClientBounds.Height/2 + this.ClientBounds.Y - (int)Math.Round((double)current.Y));
				pixelOffset = GetValidPixelOffset(pixelOffset);
				cachedCentrePoint = EarthPosition.Unknown;
			}
			catch (OverflowException e)
			{
				// Only OverflowException is wrapped, with the target position added to the
				// message; other exceptions propagate unchanged.
				throw new Exception("Exception caught when setting CentrePoint to " + value.ToPlainString(), e);
			}
		}

		public override double Scale
		{
			get 
			{
				// Scale is dpi times inches per nautical mile divided by pixels per mile; 96 dpi
				// at 14 pixels per mile gives about 499,978.
				double scale = (this.dpi / this.PixelsPerMile * MercatorProjection.INCHESINANAUTICALMILE);
				scale = Math.Round(scale);
				return scale;
			}

			set 
			{
				if (double.IsNaN(value) || double.IsInfinity(value))
				{
					throw new ArgumentException();
				}
				// The constant passes through float here but not in the getter, so a value that is
				// set and then read back can differ slightly before rounding.
				value /= (double)((float)MercatorProjection.INCHESINANAUTICALMILE);
				this.PixelsPerMile = dpi / value;
			}
		}

		public double PixelsPerMile
		{
			get
			{
				return this.pixelsPerMile;
			}
			set
			{
				if (double.IsNaN(value) || double.IsInfinity(value))
				{
					throw new ArgumentException();
				}
				if (value != pixelsPerMile)
				{
					// The centre is captured before the scale changes so zooming keeps the same
					// position centred.
					EarthPosition currentCentre = this.CentrePoint;

					this.pixelsPerMile = value;

					this.SetCentrePointCore(currentCentre);
					
					this.CalculateScale();
					
					OnScaleChanged(EventArgs.Empty);
						
				}
			}
		}

		/// <summary>
		/// Returns the region from the most recent CalculateEarthClippingRegion call.
		/// </summary>
		public override EarthClippingRegion ClippingRegion
		{
			get 
			{
				return this.screenClippingRegion;
			}
		}

		public float EighthMile
		{
			get 
			{
				return this.eighthMile;
			}
		}

		public float SixthMile
		{
			get 
			{
				return this.sixthMile;
			}
		}

		public float QuarterMile
		{
			get 
			{
				return this.quarterMile;
			}
		}

		public float HalfMile
		{
			get 
			{
				return this.halfMile;
			}
		}

		public override float WholeMile
		{
			get 
			{
				return this.wholeMile;
			}
		}
		#endregion

		/// <summary>
		/// Maps a pixel of fromProjection to a pixel of this projection, running both core stages
		/// without truncation. The longitude wrap in WorldToLocalCore still applies, based on this
		/// projection's centre.
		/// </summary>
		public PointF LocalFromLocal(MercatorProjection fromProjection, PointF point)
		{
			//Convert the local to core of the new projection

			double longitude = point.X;
			double latitude = point.Y;
			
			fromProjection.LocalToWorldShell(ref longitude, ref latitude);
			fromProjection.LocalToWorldCore(ref longitude, ref latitude, false);
			
			this.WorldToLocalCore(ref longitude, ref latitude, false);
			this.WorldToLocalShell(ref longitude, ref latitude);

			return new PointF((float)longitude, (float)latitude);
		}
	}
}
