// Stand-in for Google.Android.Material (Xamarin.Google.Android.Material): the bottom navigation view and its
// badges, for the head's tab renderer to compile against. Nothing is drawn.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Badge;

namespace Google.Android.Material.Badge
{
    public class BadgeDrawable : Drawable
    {
    }
}

namespace Google.Android.Material.Navigation
{
    public class NavigationBarView : FrameLayout
    {
        private readonly Dictionary<int, BadgeDrawable> _badges = new Dictionary<int, BadgeDrawable>();

        public NavigationBarView(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// Never raised in this stub; Material raises it when the selected item is tapped again.
        /// </summary>
        public event EventHandler<ItemReselectedEventArgs> ItemReselected;

        /// <summary>
        /// Never assigned, so null in this stub, unlike Material, where it is the view's menu.
        /// </summary>
        public IMenu Menu { get; }

        public int LabelVisibilityMode { get; set; }

        public BadgeDrawable GetOrCreateBadge(int menuItemId)
        {
            if (!_badges.TryGetValue(menuItemId, out var badge))
            {
                _badges[menuItemId] = badge = new BadgeDrawable();
            }
            return badge;
        }

        public void RemoveBadge(int menuItemId)
        {
            _badges.Remove(menuItemId);
        }

        public class ItemReselectedEventArgs : EventArgs
        {
            public ItemReselectedEventArgs(IMenuItem item)
            {
                Item = item;
            }

            public IMenuItem Item { get; }
        }
    }
}

namespace Google.Android.Material.BottomNavigation
{
    public class BottomNavigationView : Google.Android.Material.Navigation.NavigationBarView
    {
        public BottomNavigationView(Context context)
            : base(context)
        {
        }
    }

    public static class LabelVisibilityMode
    {
        public const int LabelVisibilitySelected = 0;
        public const int LabelVisibilityLabeled = 1;
    }
}
