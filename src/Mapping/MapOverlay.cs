using System;
using System.Collections.Generic;
using System.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.UI;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
  /// <summary>
  /// An object that can be displayed on the map, either always or conditionally.
  /// </summary>
  internal abstract class MapOverlay : IDisposable, ITouchRecipient
  {
    private MapControl map;
    private int layer;

    /// <summary>
    /// Whether this overlay should be displayed on the map.
    /// </summary>
    private MapOverlayVisibility visibility = MapOverlayVisibility.Visible;

    /// <summary>
    /// Initializes a new instance of the MapOverlay class.
    /// </summary>
    protected MapOverlay ( )
    {
    }

    /// <summary>
    /// Draw the layer using the supplied graphics context.
    /// </summary>
    /// <param name="context">The context to draw to.</param>
    protected internal abstract void Draw ( DrawingContext context , MercatorProjection projection , MapFonts
      mapFonts , bool printing );

    /// <summary>
    /// Release any resources used.
    /// </summary>
    public virtual void Dispose ( )
    {
    }

    /// <summary>
    /// Hit tests the elements in the overlay at the specified point.
    /// </summary>
    /// <param name="point">The point to test.</param>
    /// <param name="enlargeRectangles">If the hit rectangles should be enlarged to make touching easier.</param>
    /// <returns>The objects occupying that point.</returns>
    public virtual IEnumerable < object > HitTest ( PointF point , bool enlargeRectangles )
    {
      // Returns null rather than an empty sequence, so callers must check for null before
      // enumerating.
      return null;
    }

    /// <summary>
    /// Thin wrapper so subclasses convert world positions to local drawing coordinates through one
    /// place.
    /// </summary>
    protected static PointF WorldToLocalPlatform ( MercatorProjection projection , EarthPosition position )
    {
      return projection.WorldToLocal ( position );
    }

    protected static EarthPosition LocalToWorldPlatform ( MercatorProjection projection , PointF point )
    {
      return projection.LocalToWorld ( point );
    }

    #region ITouchRecipient Members

    /// <summary>
    /// The touch handlers below do nothing by default; overlays override only the gestures they
    /// handle.
    /// </summary>
    public virtual void TouchRotateStarted ( )
    {
    }

    public virtual void TouchRotateMoved ( float currentRotation )
    {
    }

    public virtual void TouchRotateStopped ( float finalRotation )
    {
    }

    public virtual void TouchPinchStarted ( PointF startPoint )
    {
    }

    public virtual void TouchPinchMoved ( float currentScale )
    {
    }

    public virtual void TouchPinchStopped ( float finalScale )
    {
    }

    public virtual void TouchTap ( PointF point )
    {
    }

    public virtual void TouchDoubleTap ( PointF point )
    {
    }

    public virtual void TouchLongPress ( PointF point )
    {
    }

    public virtual void TouchPanStarted ( PointF startPoint )
    {
    }

    public virtual void TouchPanMoved ( PointF currentPoint , PointF delta , int numberOfTouches )
    {
    }

    public virtual void TouchPanStopped ( PointF finalPoint , PointF delta , PointF velocity , int numberOfTouches )
    {
    }

    public virtual void TouchSwipe ( SwipeDirection direction )
    {
    }

    #endregion

    #region ITouchRecipient Members

    /// <summary>
    /// By default an overlay claims no gesture, so the map keeps handling it.
    /// </summary>
    public virtual bool WouldLikeGesture ( MapGestureType type , PointF location , object data )
    {
      return false;
    }

    #endregion

    /// <summary>
    /// Whether this overlay should be displayed on the map.
    /// </summary>
    public MapOverlayVisibility Visibility
    {
      get
      {
        return this.visibility;
      }
      set
      {
        // Redraws only on a real change, so setting the same visibility repeatedly costs nothing.
        if ( value != this.visibility )
        {
          this.visibility = value;
          this.RequestRedraw ( );
        }
      }
    }

    /// <summary>
    /// Requests that the map be redrawn.
    /// </summary>
    protected void RequestRedraw ( )
    {
      // An overlay not yet added to a map has no map to invalidate, so the request is silently
      // dropped.
      if ( this.Map != null )
      {
        this.Map.Invalidate ( );
      }
    }


    /// <summary>
    /// Specifies the stacking layer that overlays will be drawn in.
    /// </summary>
    public int Layer
    {
      get
      {
        return this.layer;
      }
      protected set
      {
        // The map is told only on a real change, because reordering overlays by layer is not free.
        if ( value != this.layer )
        {
          this.layer = value;
          // Before the overlay is added to a map there is nothing to reorder; the layer value is
          // simply kept.
          if ( this.map != null )
          {
            this.map.OverlaysChanged ( );
          }
        }
      }
    }

    /// <summary>
    /// Gets the map to which this map overlay belongs.
    /// </summary>
    public MapControl Map
    {
      get
      {
        return this.map;
      }
      // Set by the map when the overlay is added or removed; the overlay never assigns it itself.
      internal set
      {
        this.map = value;
      }
    }

    /// <summary>
    /// A method that is called on overlays when they are added to a map.
    /// </summary>
    protected internal virtual void OnAddedToMap ( )
    {
    }

    /// <summary>
    /// A method that is called on overlays when they are removed from a map.
    /// </summary>
    protected internal virtual void OnRemovedFromMap ( )
    {
    }

    /// <summary>
    /// Returns the object that a user has touched on, if applicable.
    /// </summary>
    /// <param name="point">The point that was touched.</param>
    /// <returns>The hot element, if any.</returns>
    protected internal virtual object GetHotElementAt ( PointF point )
    {
      // Null means nothing at this point is hot.
      return null;
    }
  }
}
