/*
 * Layout that hosts one child and raises OnRefresh when the user pulls down far enough while the
 * child is at its top. OnInterceptTouchEvent passes events to OnTouchEvent only when the child
 * cannot scroll up. OnTouchEvent returns false, so gestures are watched but not consumed. The
 * trigger distance is computed lazily in EnsureTarget once the parent has a height.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using static Android.Views.ViewGroup;
using Android.Runtime;
using Java.Lang;

namespace Lantano.Maintenance.Droid
{
    [Register("lantano.maintenance.droid.MySwipeRefreshLayout")]
    public class MySwipeRefreshLayout : ViewGroup
    {
        /// <summary>
        /// Raised with the child view as sender when a pull ends past the trigger distance.
        /// </summary>
        public event EventHandler OnRefresh;

        View target;
        /// <summary>
        /// Copy of the Down event that anchors the drag distance. Up and Cancel recycle and clear
        /// it, and Move events are ignored while it is null.
        /// </summary>
        MotionEvent touchDownEvent;
        readonly int touchSlop;
        float prevY;
        bool refreshPending;
        /// <summary>
        /// -1 marks the value as not yet computed; EnsureTarget fills it once the parent has a
        /// height.
        /// </summary>
        float distanceToTriggerSync = -1;

        const float MAX_SWIPE_DISTANCE_FACTOR = .6f;
        const int REFRESH_TRIGGER_DISTANCE = 240;

        /// <summary>
        /// This constructor leaves touchSlop at 0, so any downward movement passes the slop check.
        /// </summary>
        public MySwipeRefreshLayout(Context context) : base(context)
        {
        }

        public MySwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.touchSlop = ViewConfiguration.Get(context).ScaledTouchSlop;
            SetWillNotDraw(false);
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            var width = MeasuredWidth;
            var height = MeasuredHeight;
            if (ChildCount == 0)
                return;
            var child = GetChildAt(0);
            var childLeft = PaddingLeft;
            var childTop = PaddingTop;
            var childWidth = width - PaddingLeft - PaddingRight;
            var childHeight = height - PaddingTop - PaddingBottom;
            child.Layout(childLeft, childTop, childLeft + childWidth, childTop + childHeight);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            // In the layout designer's edit mode, extra children are allowed instead of throwing.
            if (ChildCount > 1 && !IsInEditMode)
                throw new IllegalStateException("SwipeRefreshLayout can host only one direct child");

            if (ChildCount > 0)
            {
                GetChildAt(0).Measure(
                    MeasureSpec.MakeMeasureSpec(MeasuredWidth - PaddingLeft - PaddingRight, MeasureSpecMode.Exactly),
                    MeasureSpec.MakeMeasureSpec(MeasuredHeight - PaddingTop - PaddingBottom, MeasureSpecMode.Exactly));
            }
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            EnsureTarget();

            //check if intercept or dont
            if (Enabled && !CanChildScrollUp())
                OnTouchEvent(ev);

            // The base result is returned, so events are only observed here and normally still
            // reach the child.
            return base.OnInterceptTouchEvent(ev);
        }

        /// <summary>
        /// Left empty so a child cannot stop this layout from seeing later events in
        /// OnInterceptTouchEvent.
        /// </summary>
        public override void RequestDisallowInterceptTouchEvent(bool b)
        {
        }

        public override bool OnTouchEvent(MotionEvent ev)
        {
            var action = ev.Action;
            switch (action)
            {
                case MotionEventActions.Down:

                    touchDownEvent = MotionEvent.Obtain(ev);
                    prevY = touchDownEvent.GetY();

                    break;

                case MotionEventActions.Move:

                    if (touchDownEvent == null)
                        break;

                    float eventY = ev.GetY();
                    float yDiff = eventY - touchDownEvent.GetY();
                    // Only downward drags beyond the slop count; while the trigger distance is
                    // still -1, any such drag sets the refresh pending. Otherwise, a drag of 300
                    // px against a trigger of 240 sets it pending, and moving back up while the
                    // child's top is within the slop clears it.
                    if (yDiff > touchSlop)
                    {
                        if (yDiff > distanceToTriggerSync)
                            refreshPending = true;
                        else if (prevY > eventY && target.Top < touchSlop)
                            refreshPending = false;

                        prevY = ev.GetY();
                    }

                    break;

                case MotionEventActions.Cancel:
                case MotionEventActions.Up:

                    // Only Up starts a pending refresh; Cancel just releases the saved Down event.
                    if (action == MotionEventActions.Up && refreshPending)
                        StartRefresh();

                    if (touchDownEvent != null)
                    {
                        touchDownEvent.Recycle();
                        touchDownEvent = null;
                    }

                    break;
            }

            return false;
        }

        void StartRefresh()
        {
            refreshPending = false;

            if (OnRefresh != null)
                OnRefresh(target, System.EventArgs.Empty);
        }

        void EnsureTarget()
        {
            // Don't bother getting the parent height if the parent hasn't been laid out yet.
            if (target == null)
            {
                if (ChildCount > 1 && !IsInEditMode)
                    throw new IllegalStateException("SwipeRefreshLayout can host only one direct child");

                // The first child is cached on the first touch and reused afterwards.
                target = GetChildAt(0);
            }
            if (distanceToTriggerSync == -1)
            {
                if (Parent != null && ((View)Parent).Height > 0)
                {
                    var metrics = Resources.DisplayMetrics;
                    // The trigger is the smaller of 60% of the parent's height and 240 dp in
                    // pixels, truncated. For example, a 1000 px parent at density 2 gives min(600,
                    // 480) = 480.
                    distanceToTriggerSync = (int)System.Math.Min(((View)Parent).Height * MAX_SWIPE_DISTANCE_FACTOR, REFRESH_TRIGGER_DISTANCE * metrics.Density);
                }
            }
        }

        bool CanChildScrollUp()
        {
            // Before API 14, list views count as scrolled when the first row is hidden or cut off
            // above the padding, and other views count as scrolled when their scroll offset is
            // positive.
            if (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.IceCreamSandwich)
            {
                if (target is AbsListView absView)
                {
                    return absView.ChildCount > 0 && (absView.FirstVisiblePosition > 0 || absView.GetChildAt(0).Top < absView.PaddingTop);
                }
                else
                {
                    return target.ScrollY > 0;
                }
            }
            else
            {
                // -1 asks whether the child can still scroll toward its top.
                return target.CanScrollVertically(-1);
            }
        }
    }
}
