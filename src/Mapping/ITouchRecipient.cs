using System.Drawing;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Mapping
{
    internal interface ITouchRecipient
    {
        // pan callbacks. all coordinates are in screen space. numberOfTouches refers to
        // the number of fingers on the screen, this field is important for disambiguating
        // between 2 finger pan and 2 finger pinch.
        void TouchPanStarted(PointF startPoint);
        /// <summary>
        /// Delta and velocity are screen-space values like the points.
        /// </summary>
        void TouchPanMoved(PointF currentPoint, PointF delta, int numberOfTouches);
        void TouchPanStopped(PointF finalPoint, PointF delta, PointF velocity, int numberOfTouches);

        // pinch callbacks
        void TouchPinchStarted(PointF startPoint);
        /// <summary>
        /// Scales are passed as floats; currentScale carries no start point, so the receiver keeps
        /// the one from TouchPinchStarted.
        /// </summary>
        void TouchPinchMoved(float currentScale);
        void TouchPinchStopped(float finalScale);

        // rotate callbacks
        void TouchRotateStarted();
        /// <summary>
        /// Rotations are passed as floats, with no point given.
        /// </summary>
        void TouchRotateMoved(float currentRotation);
        void TouchRotateStopped(float finalRotation);

        // single touch gesture callbacks, points are all in screen space
        void TouchTap(PointF point);
        void TouchDoubleTap(PointF point);
        void TouchLongPress(PointF point);

        /// <summary>
        /// Asked before a gesture is handled, passing the gesture type, its location and extra
        /// data.
        /// </summary>
        bool WouldLikeGesture(MapGestureType type, PointF location, object data);
        void TouchSwipe(SwipeDirection direction);
    }
}
