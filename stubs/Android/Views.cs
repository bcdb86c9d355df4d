// Stand-in for Mono.Android's Android.Views, Android.Views.Accessibility, Android.AccessibilityServices and
// Android.Widget. The accessibility manager is the phone's TalkBack (AndroidSim.Phone.TalkBack) and speaks on the
// phone's output; views are here for the head's renderers to compile against and draw nothing.
using System;
using System.Collections.Generic;
using Android.AccessibilityServices;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views.Accessibility;
using AndroidSim;

namespace Android.AccessibilityServices
{
    public enum FeedbackFlags
    {
        AllMask = -1
    }

    public sealed class AccessibilityServiceInfo : Java.Lang.Object
    {
    }
}

namespace Android.Views.Accessibility
{
    public sealed class AccessibilityManager : Java.Lang.Object
    {
        internal AccessibilityManager()
        {
        }

        public bool IsEnabled
        {
            get { return Phone.TalkBack; }
        }

        public bool IsTouchExplorationEnabled
        {
            get { return Phone.TalkBack; }
        }

        /// <summary>
        /// The enabled services giving any of the feedback types: TalkBack when it is on.
        /// </summary>
        public IList<AccessibilityServiceInfo> GetEnabledAccessibilityServiceList(FeedbackFlags feedbackTypeFlags)
        {
            // The flags are ignored in this stub; Android lists only the services giving any of
            // those feedback types.
            var services = new List<AccessibilityServiceInfo>();
            if (Phone.TalkBack)
            {
                services.Add(new AccessibilityServiceInfo());
            }
            return services;
        }

        /// <summary>
        /// TalkBack speaks the event's text. As on Android, sending while accessibility is off throws on the main
        /// thread and is only logged on another.
        /// </summary>
        public void SendAccessibilityEvent(AccessibilityEvent e)
        {
            if (!IsEnabled)
            {
                if (Phone.OnMainThread)
                {
                    throw new InvalidOperationException("Accessibility off. Did you forget to check that?");
                }
                Log.Debug("AccessibilityManager", "AccessibilityEvent sent with accessibility disabled");
                return;
            }
            Phone.Show("talkback", string.Join(" ", e.Text));
        }
    }

    public enum EventTypes
    {
        WindowStateChanged = 32,
        Announcement = 16384
    }

    public sealed class AccessibilityEvent : Java.Lang.Object
    {
        private AccessibilityEvent()
        {
        }

        public static AccessibilityEvent Obtain()
        {
            return new AccessibilityEvent();
        }

        public EventTypes EventType { get; set; }

        public IList<Java.Lang.ICharSequence> Text { get; } = new List<Java.Lang.ICharSequence>();
    }

    public sealed class AccessibilityNodeInfo : Java.Lang.Object
    {
        private readonly List<AccessibilityAction> _actions = new List<AccessibilityAction>();

        public bool Clickable { get; set; }

        public void AddAction(AccessibilityAction action)
        {
            _actions.Add(action);
        }

        public bool RemoveAction(AccessibilityAction action)
        {
            return _actions.RemoveAll(a => a.Id == action.Id) > 0;
        }

        public sealed class AccessibilityAction : Java.Lang.Object
        {
            public static readonly AccessibilityAction ActionClick = new AccessibilityAction(16, null);

            /// <summary>
            /// The label is dropped in this stub; Android keeps it as the action's label.
            /// </summary>
            public AccessibilityAction(int actionId, string label)
            {
                Id = actionId;
            }

            public int Id { get; }
        }
    }
}

namespace Android.Views
{
    public enum ImportantForAccessibility
    {
        Yes = 1,
        No = 2
    }

    public class View : Java.Lang.Object
    {
        private AccessibilityDelegate _accessibilityDelegate;

        public View(Context context)
        {
        }

        public ImportantForAccessibility ImportantForAccessibility { get; set; }

        public string ContentDescription { get; set; }

        public Drawable Background { get; set; }

        public void SetBackground(Drawable background)
        {
            Background = background;
        }

        public void SetAccessibilityDelegate(AccessibilityDelegate accessibilityDelegate)
        {
            _accessibilityDelegate = accessibilityDelegate;
        }

        public AccessibilityDelegate GetAccessibilityDelegate()
        {
            return _accessibilityDelegate;
        }

        /// <summary>
        /// Always false in this stub; Android passes the event to the view's touch handling and
        /// returns whether it was consumed.
        /// </summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            return false;
        }

        /// <summary>
        /// Empty in this stub; Android builds the event and sends it through the accessibility
        /// manager when accessibility is on.
        /// </summary>
        public void SendAccessibilityEvent(EventTypes eventType)
        {
        }

        public class AccessibilityDelegate : Java.Lang.Object
        {
            public virtual void OnInitializeAccessibilityNodeInfo(View host, AccessibilityNodeInfo info)
            {
            }
        }

        public class LayoutChangeEventArgs : EventArgs
        {
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context)
            : base(context)
        {
        }

        public event EventHandler<ChildViewAddedEventArgs> ChildViewAdded;

        /// <summary>
        /// Always zero, as nothing in this stub adds a child; on Android it counts the views added.
        /// </summary>
        public int ChildCount
        {
            get { return _children.Count; }
        }

        public View GetChildAt(int index)
        {
            return _children[index];
        }

        public virtual void OnViewAdded(View child)
        {
            ChildViewAdded?.Invoke(this, new ChildViewAddedEventArgs(child));
        }

        public class ChildViewAddedEventArgs : EventArgs
        {
            public ChildViewAddedEventArgs(View child)
            {
                Child = child;
            }

            public View Child { get; }
        }
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
    }

    public interface IMenu
    {
        IMenuItem GetItem(int index);
    }

    public interface IMenuItem
    {
        int ItemId { get; }
    }
}

namespace Android.Widget
{
    public class FrameLayout : Android.Views.ViewGroup
    {
        public FrameLayout(Context context)
            : base(context)
        {
        }
    }

    public class TextView : Android.Views.View
    {
        public TextView(Context context)
            : base(context)
        {
        }

        public string Text { get; set; }

        /// <summary>
        /// Ignored in this stub; Android changes the text size.
        /// </summary>
        public void SetTextSize(ComplexUnitType unit, float size)
        {
        }
    }
}
