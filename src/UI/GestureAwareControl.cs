/*
 * Turns left-button mouse input into tap, double-tap, long-press, pan and swipe calls on an
 * ITouchRecipient. A press records the start point and takes capture. The first move that leaves a
 * small rectangle around the start picks a recipient through DetermineGestureRecipient and begins
 * a pan or swipe. A release either ends the pan with a velocity or, if the pointer never left the
 * rectangle, reports a tap or double tap. The two timers and captureControl are static and shared
 * by every instance: one timer polls for lost capture, the other fires a long press. Subclasses
 * override the Touch methods, DetermineGestureRecipient and OnTransformTouchCoordinates to receive
 * gestures and map their points.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.UI
{
	internal class GestureAwareControl : Control, ITouchRecipient
	{
		private Point dragStartPoint = new Point(-1, -1);
		private Point dragLastPoint;
		/// <summary>
		/// This starts far in the past, so a first release is treated as a single tap.
		/// </summary>
		private int lastTap = int.MinValue;
		private bool enableGestures;
		private bool waitingForGesture;
		private ITouchRecipient touchRecipient;
		private MoveGestureType moveGestureType = MoveGestureType.Pan;
		/// <summary>
		/// This holds the one instance that owns capture across all instances. The static timers
		/// are created by the first constructor, so their handlers must reach the owner through
		/// this field.
		/// </summary>
		private static GestureAwareControl captureControl;
		private static Timer mouseLostCaptureTimer;
		private static Timer mouseLongPressTimer;
		/// <summary>
		/// Holds (tick count, delta) samples for the current pan, which CalculateSpeed reads. The
		/// list is shared by every instance and cleared on each gesture-enabled press.
		/// </summary>
		private static List<KeyValuePair<int, PointF>> movements;
		private static int longPressDelay = 800;

		public GestureAwareControl()
		{
			if (mouseLostCaptureTimer == null)
			{
				mouseLostCaptureTimer = new Timer();
				mouseLostCaptureTimer.Interval = 100;
				mouseLostCaptureTimer.Tick += OnMouseLostCaptureTimerTick;
			}

			if (mouseLongPressTimer == null)
			{
				mouseLongPressTimer = new Timer();
				mouseLongPressTimer.Interval = LongPressDelay;
				mouseLongPressTimer.Tick += OnMouseLongPressTimerTick;
			}
		}

        public virtual void OnTransformTouchCoordinates(ref PointF location)
        {
        }

		PointF GetTransformedLocation(PointF location)
		{
			OnTransformTouchCoordinates(ref location);
			return location;
		}

        public void RequestRedraw()
        {
            Invalidate();
        }

		public static int LongPressDelay
		{
			get { return longPressDelay; }
			set
			{
				// Updating the shared timer makes the new delay apply to every instance at once.
				longPressDelay = value;
				if (mouseLongPressTimer != null)
					mouseLongPressTimer.Interval = value;
			}
		}

		protected virtual void OnGesture(GestureEventArgs e)
		{
			if (Gesture != null)
				Gesture(this, e);
		}

		public MoveGestureType MoveGestureType
		{
			get { return moveGestureType; }
			set { moveGestureType = value; }
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);

			if (e.KeyCode == Keys.Escape && Capture)
				Capture = false;
		}

		protected virtual void OnMouseCaptureChanged(EventArgs e)
		{
			if (MouseCaptureChanged != null)
				MouseCaptureChanged(this, e);
		}

		void OnMouseLostCaptureTimerTick(object sender, EventArgs e)
		{
			// Once capture is gone, polling stops and LoseCapture raises the owner's
			// MouseCaptureChanged.
			if (!captureControl.Capture)
			{
				mouseLostCaptureTimer.Enabled = false;
				LoseCapture();
			}
		}

		void OnMouseLongPressTimerTick(object sender, EventArgs e)
		{
			mouseLongPressTimer.Enabled = false;

			// If the capture control has been changed somehow then we should forget it.
			if (captureControl != null &&
				captureControl.Capture &&
				captureControl.waitingForGesture)
			{
				// Runs on the first instance's handler, so the press point is transformed through
				// the capture owner's OnTransformTouchCoordinates explicitly.
				PointF location = captureControl.GetTransformedLocation(captureControl.dragStartPoint);
				// Clearing waitingForGesture consumes the press, so neither a later move nor the
				// release turns it into a pan, swipe or tap.
				captureControl.DetermineGestureRecipient(MapGestureType.LongPress, location, null).TouchLongPress(location);
				captureControl.waitingForGesture = false;
			}
		}

		public bool EnableGestures
		{
			get { return enableGestures; }
			set { enableGestures = value; }
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			// With the start point cleared, OnMouseMove stops tracking a drag after focus is lost.
			dragStartPoint = new Point(-1, -1);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);

			if (e.Button == MouseButtons.Left)
				Focus();

			if (e.Button == MouseButtons.Left && EnableGestures)
			{
				EnsureNoTouchRecipient();

				waitingForGesture = true;
				dragStartPoint = new Point(e.X, e.Y);
				dragLastPoint = dragStartPoint;
				if (movements == null)
					movements = new List<KeyValuePair<int, PointF>>();
				else
					movements.Clear();
			}

			// Capture is taken for any button. A long press still needs waitingForGesture, which
			// only a gesture-enabled left press sets.
			if (!Capture)
				Capture = true;

			if (Capture)
				SetCaptured(this);
		}

		void EnsureNoTouchRecipient()
		{
			if (touchRecipient != null)
				touchRecipient = null;
		}

		static void SetCaptured(GestureAwareControl control)
		{
			// Releasing the previous owner first raises its MouseCaptureChanged. Turning the
			// long-press timer off and then on restarts its countdown from this press.
			if (captureControl != null)
				LoseCapture();
			captureControl = control;
			mouseLostCaptureTimer.Enabled = true;
			mouseLongPressTimer.Enabled = false;
			mouseLongPressTimer.Enabled = true;
		}

		static void LoseCapture()
		{
			if (captureControl != null)
			{
				mouseLongPressTimer.Enabled = false;
				captureControl.OnMouseCaptureChanged(EventArgs.Empty);
				captureControl = null;
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			if ((e.Button == MouseButtons.Left) &&
				(dragStartPoint != new Point(-1, -1)))
			{
				if (waitingForGesture)
				{
					//	Determine if mouse has moved far enough to have left the tap rectangle
					RectangleF tapRect = new Rectangle(dragStartPoint.X, dragStartPoint.Y, 0, 0);
					// The tap rectangle reaches 0.15 inch each way; at 96 DPI that is 14.4 px.
					// Smaller moves still count as a tap or long press.
					tapRect = GraphicsExtensions.InflateRect(tapRect,
						(float)ScaledRendering.DotsPerInch * 0.15f,
						(float)ScaledRendering.DotsPerInch * 0.15f);

					if (!GraphicsExtensions.Contains(tapRect, e.X, e.Y))
					{
						// dragLastPoint still equals the start point here, so this delta is the
						// whole first movement. It is passed as data to DetermineGestureRecipient.
						PointF delta = new PointF(e.X - dragLastPoint.X, e.Y - dragLastPoint.Y);
						if (MoveGestureType == MoveGestureType.Pan)
						{
							touchRecipient = DetermineGestureRecipient(MapGestureType.Pan, GetTransformedLocation(dragStartPoint), delta);
							touchRecipient.TouchPanStarted(GetTransformedLocation(dragStartPoint));
						}
						else if (MoveGestureType == MoveGestureType.Flick)
						{
							// A flick gets no start call; the direction is tested below on this
							// move and on later ones.
							touchRecipient = DetermineGestureRecipient(MapGestureType.Swipe, GetTransformedLocation(dragStartPoint), delta);
						}
						waitingForGesture = false;
					}
				}

				if (touchRecipient != null)
				{
					if (MoveGestureType == MoveGestureType.Pan)
					{
						PointF delta = new PointF(
						e.X - dragLastPoint.X, e.Y - dragLastPoint.Y);
						// Each sample is stamped with the tick count so CalculateSpeed can keep
						// only recent ones.
						movements.Add(new KeyValuePair<int, PointF>(Environment.TickCount, delta));

						// Build a delta from previous.
						dragLastPoint = new Point(e.X, e.Y);

						// Build a delta from start.
						PointF totalDelta = new PointF(
							e.X - dragStartPoint.X, e.Y - dragStartPoint.Y);

						// totalDelta stays in untransformed control pixels, while the point is
						// passed through OnTransformTouchCoordinates.
						touchRecipient.TouchPanMoved(GetTransformedLocation(new PointF(e.X, e.Y)), totalDelta, 1);
					}
					else if (MoveGestureType == MoveGestureType.Flick)
					{
                        // A swipe needs one inch along an axis and at most half an inch across it.
                        // Example at 96 DPI, starting at (100,100): (120,0) has Y below 4 and X
                        // drift 20 ≤ 48, so it is Up.
                        float minDistance = ScaledRendering.DotsPerInch;
						// -1 stands for no direction found yet.
						SwipeDirection direction = (SwipeDirection)(-1);
						if (e.Y < dragStartPoint.Y - minDistance &&
							Math.Abs(e.X - dragStartPoint.X) <= minDistance / 2)
							direction = SwipeDirection.Up;
						else if (e.Y > dragStartPoint.Y + minDistance &&
							Math.Abs(e.X - dragStartPoint.X) <= minDistance / 2)
							direction = SwipeDirection.Down;
						else if (e.X < dragStartPoint.X - minDistance &&
							Math.Abs(e.Y - dragStartPoint.Y) <= minDistance / 2)
							direction = SwipeDirection.Left;
						else if (e.X > dragStartPoint.X + minDistance &&
							Math.Abs(e.Y - dragStartPoint.Y) <= minDistance / 2)
							direction = SwipeDirection.Right;

						if (direction != (SwipeDirection)(-1))
						{
							// Clearing the start point makes later moves ignored. The recipient is
							// taken into a local before capture is released, and the field is
							// cleared after the call.
							dragStartPoint = new Point(-1, -1);
							ITouchRecipient recipient = touchRecipient;
							Capture = false;
							recipient.TouchSwipe(direction);
							touchRecipient = null;
						}
					}
				}
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);

			if (EnableGestures)
			{
				// Only the capture owner ends a pan. captureControl is cleared directly here,
				// without raising MouseCaptureChanged.
				if (captureControl == this)
				{
					mouseLostCaptureTimer.Enabled = false;
					captureControl = null;
					Capture = false;
					FinishLongGestureIfNecessary(new PointF(e.X, e.Y));
				}

				if ((e.Button == MouseButtons.Left) &&
					waitingForGesture)
				{
					// Example: with a 500 ms double-click time, a tap at T and a release at T+300
					// gives a double tap. lastTap is not updated there, so another release within
					// the window from T also counts as a double tap.
					if (Environment.TickCount < lastTap + SystemInformation.DoubleClickTime)
					{
						ITouchRecipient recipient = DetermineGestureRecipient(MapGestureType.DoubleTap, GetTransformedLocation(dragStartPoint), null);
						recipient.TouchDoubleTap(GetTransformedLocation(dragStartPoint));
					}
					else
					{
						ITouchRecipient recipient = DetermineGestureRecipient(MapGestureType.Tap, GetTransformedLocation(dragStartPoint), null);
						recipient.TouchTap(GetTransformedLocation(dragStartPoint));
						lastTap = Environment.TickCount;
					}

					waitingForGesture = false;
				}

				dragStartPoint = new Point(-1, -1);
			}
		}

		void FinishLongGestureIfNecessary(PointF point)
		{
			if (touchRecipient != null)
			{
				PointF movement = new PointF(
					point.X - dragLastPoint.X, point.Y - dragLastPoint.Y);
				// The last segment is added so the velocity includes the final movement before
				// release.
				movements.Add(new KeyValuePair<int, PointF>(Environment.TickCount, movement));

				PointF velocity = CalculateSpeed(250);
				PointF totalDelta = new PointF(
					point.X - dragStartPoint.X, point.Y - dragStartPoint.Y);
				touchRecipient.TouchPanStopped(GetTransformedLocation(point), totalDelta, velocity, 1);
				touchRecipient = null;
			}
		}

		/// <summary>
		/// Sums the deltas of samples younger than the window and scales that sum up to the full
		/// window when the samples span less. The result is converted to pixels per second.
		/// Example: (30,0) over the last 100 ms with a 250 ms window is scaled ×2.5 to 75, then
		/// divided by 0.25 s, giving 300 px/s. It returns empty for no movement, or when only
		/// samples with dt 0 remain.
		/// </summary>
		PointF CalculateSpeed(int milliseconds)
		{
			int now = Environment.TickCount;
			PointF resultantMovement = new PointF(0, 0);
			int timeOfLastMovement = 0;
			for (int i = movements.Count - 1; i >= 0; i--)
			{
				KeyValuePair<int, PointF> point = movements[i];
				int dt = now - point.Key;
				if (dt >= milliseconds)
					break;
				resultantMovement.X += point.Value.X;
				resultantMovement.Y += point.Value.Y;
				timeOfLastMovement = dt;
			}

			if (resultantMovement.X == 0 && resultantMovement.Y == 0)
				return PointF.Empty;

			if (timeOfLastMovement == 0)
				return PointF.Empty;

			if (timeOfLastMovement < milliseconds)
			{
				resultantMovement.X *= ((float)milliseconds / timeOfLastMovement);
				resultantMovement.Y *= ((float)milliseconds / timeOfLastMovement);
			}
			float seconds = milliseconds / 1000f;
			return new PointF(resultantMovement.X / seconds, resultantMovement.Y / seconds);
		}

		public virtual ITouchRecipient DetermineGestureRecipient(MapGestureType type, PointF startPoint, object data)
		{
			// By default the control receives its own gestures.
			return this;
		}

		public event EventHandler<GestureEventArgs> Gesture;
		public event EventHandler MouseCaptureChanged;

		#region ITouchRecipient Members

		public virtual void TouchPanStarted(PointF startPoint)
		{
		}

		public virtual void TouchPanMoved(PointF currentPoint, PointF delta, int numberOfTouches)
		{
		}

		public virtual void TouchPanStopped(PointF finalPoint, PointF delta, PointF velocity, int numberOfTouches)
		{
		}

		public virtual void TouchPinchStarted(PointF startPoint)
		{
		}

		public virtual void TouchPinchMoved(float currentScale)
		{
		}

		public virtual void TouchPinchStopped(float finalScale)
		{
		}

		public virtual void TouchRotateStarted()
		{
		}

		public virtual void TouchRotateMoved(float currentRotation)
		{
		}

		public virtual void TouchRotateStopped(float finalRotation)
		{
		}

		public virtual void TouchTap(PointF point)
		{
		}

		public virtual void TouchDoubleTap(PointF point)
		{
		}

		public virtual void TouchLongPress(PointF point)
		{
		}

		public virtual void TouchDoubleLongPress(PointF p1, PointF p2)
		{
		}

		public virtual void TouchSwipe(SwipeDirection direction)
		{
			// By default a swipe is raised as the Gesture event carrying its direction.
			OnGesture(new GestureEventArgs(direction));
		}

		public virtual bool WouldLikeGesture(MapGestureType type, PointF location, object data)
		{
			return true;
		}

		#endregion
	}
}
