/*
 * Android renderer for BottomTabbedPage, built on the AppCompat TabbedPageRenderer. On element
 * change it walks the native view tree to find the Material BottomNavigationView and keeps it in
 * bNav. It then adds or removes a badge on the tab at TabIndexForNotificationIcon to match
 * HasUnreadNotifications, both at that point and whenever the property changes later. It also
 * subscribes to tab reselection, so reselecting the first item pops a SitesPageNew back to its
 * root. On every layout it chooses, from the system font scale, whether all tabs or only the
 * selected tab show a label. Dispose unsubscribes and sets _disposed, which the badge code checks.
 */
using Android.Content;

using Google.Android.Material.BottomNavigation;
using Google.Android.Material.Navigation;

using QuaraRia.Common.Utils;
using QuaraRia.Controls;

using MobileControls.Common.Utils;

using System.Collections.Generic;
using System.Linq;
using FormsView = Xamarin.Forms.View;
using View = Android.Views.View;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ElementChangedEventArgs = Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.TabbedPage>;
using LayoutChangeEventArgs = Android.Views.View.LayoutChangeEventArgs;
using AndroidView = Android.Views.View;
using QuaraRia.Views;
using AndroidResource = Android.Resource;
using AResource = Android.Resource;
using System;
using Google.Android.Material.Badge;
using System.ComponentModel;
using Android.OS;
using Android.Content.Res;
using Android.Widget;
using Android.Views;
using Resource = QuaraRia.Droid.Resource;
using AView = Android.Views.View;
using Android.Graphics;
using Android.Util;
using Xamarin.Forms.Platform.Android.AppCompat;

[assembly: ExportRenderer(typeof(BottomTabbedPage), typeof(QuaraRia.Droid.Renderers.BottomNavTabPageRenderer))]

namespace QuaraRia.Droid.Renderers
{
    public class BottomNavTabPageRenderer : Xamarin.Forms.Platform.Android.AppCompat.TabbedPageRenderer
    {
        /// <summary>
        /// Set by Dispose; both badge paths and any repeated Dispose call check it.
        /// </summary>
        bool _disposed = false;

        public BottomNavTabPageRenderer(Context context) : base(context) { }

        /// <summary>
        /// Stays null when the tree holds no BottomNavigationView; if it holds more than one,
        /// SingleOrDefault throws and the outer catch logs the exception.
        /// </summary>
        BottomNavigationView bNav;

        protected override void OnElementChanged(ElementChangedEventArgs e)
        {
            base.OnElementChanged(e);
            try
            {
                if (e.NewElement != null)
                {
                    // Flattens every descendant of the renderer's ViewGroup, because the bottom
                    // bar is nested inside the base renderer's own layout.
                    List<AView> Children = GetAllChildViews(ViewGroup);
                    var navigationPageView = Children.SingleOrDefault(x => x is BottomNavigationView) as BottomNavigationView;
                    if (navigationPageView != null)
                    {
                        this.bNav = navigationPageView;
                    }

                    try
                    {
                        if (e.NewElement == null)
                        {
                            return;
                        }
                        var _tabbedPage = (BottomTabbedPage)e.NewElement;
                        if (_tabbedPage == null || bNav == null || _disposed)
                        {
                            return;
                        }
                        // GetItem takes a position in the menu, not an id; the badge calls need
                        // the item's ItemId. An index outside the menu throws, and the empty catch
                        // below swallows it.
                        var menuItem = bNav.Menu.GetItem(_tabbedPage.TabIndexForNotificationIcon);
                        if (_tabbedPage.HasUnreadNotifications)
                        {
                            // Creates a plain dot badge, or returns the existing one if it is
                            // already there, so repeated calls do not stack badges.
                            bNav.GetOrCreateBadge(menuItem.ItemId);
                        }
                        else
                        {
                            bNav.RemoveBadge(menuItem.ItemId);
                        }
                    }
                    catch
                    {
                        //Swalled -> No biggie
                    }
                }

                if (e.OldElement != null)
                {
                    if (bNav != null)
                    {
                        // Removing the handler from the old element before adding it for the new
                        // one keeps it attached once when the renderer is reused.
                        bNav.ItemReselected -= BottomNavigation_NavigationItemReselected;
                    }
                }
                if (e.NewElement != null)
                {
                    if (bNav != null)
                    {
                        bNav.ItemReselected += BottomNavigation_NavigationItemReselected;
                    }
                }                
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex, "OnElementChanged", "BottomTabRenderer");
            }
        }

        /// <summary>
        /// A second call returns at once. The handler is detached before the bar is disposed. Any
        /// exception, including one from the base class, is swallowed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (_disposed)
                {
                    return;
                }

                if (disposing)
                {
                    if (bNav != null)
                    {
                        bNav.ItemReselected -= BottomNavigation_NavigationItemReselected;
                        bNav?.Dispose();
                    }
                }

                _disposed = true;
                base.Dispose(disposing);
            }
            catch
            {
                //Disposing a lot
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Queues the work on the UI thread so a property change raised on another thread can
            // still touch the native bar; the work runs after this method returns.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (e.PropertyName != BottomTabbedPage.HasUnreadNotificationsProperty.PropertyName)
                {
                    return;
                }
                try
                {
                    if (Element == null)
                    {
                        return;
                    }
                    var _tabbedPage = (BottomTabbedPage)Element;
                    // The _disposed check matters because the queued action can run after Dispose.
                    if (_tabbedPage == null || bNav == null || _disposed)
                    {
                        return;
                    }
                    var menuItem = bNav.Menu.GetItem(_tabbedPage.TabIndexForNotificationIcon);
                    if (_tabbedPage.HasUnreadNotifications)
                    {
                        bNav.GetOrCreateBadge(menuItem.ItemId);
                    }
                    else
                    {
                        bNav.RemoveBadge(menuItem.ItemId);
                    }
                }
                catch (System.Exception ex)
                {
                    Logger.LogException(ex, "SetBadgeOnAndroidBottomBar", "BottomTabRenderer");
                }
            });
        }

        /// <summary>
        /// Runs on every layout pass and walks the whole tree each time. At the default scale of
        /// 1.0, or at 1.1, every tab shows its label; at 1.15 or more, only the selected tab does.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            try
            {
                var fontscale = global::Android.Content.Res.Resources.System.Configuration.FontScale;                
                if (fontscale <= 1.1)
                {
                    var Children = GetAllChildViews(ViewGroup);
                    var navigationPageView = Children.SingleOrDefault(x => x is BottomNavigationView) as BottomNavigationView;
                    if (navigationPageView != null)
                    {
                        navigationPageView.LabelVisibilityMode = LabelVisibilityMode.LabelVisibilityLabeled;
                    }
                }
                else
                {
                    var Children = GetAllChildViews(ViewGroup);
                    var navigationPageView = Children.SingleOrDefault(x => x is BottomNavigationView) as BottomNavigationView;
                    if (navigationPageView != null)
                    {
                        navigationPageView.LabelVisibilityMode = LabelVisibilityMode.LabelVisibilitySelected;                                                
                    } 
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"Error setting ShiftMode: {ex}");
            }
        }

        /// <summary>
        /// Only the menu item with id 0 is handled, and only when the current page is a
        /// SitesPageNew; every other reselection does nothing.
        /// </summary>
        private void BottomNavigation_NavigationItemReselected(object sender, NavigationBarView.ItemReselectedEventArgs e)
        {
            try
            {
                var item = e.Item;

                if (item.ItemId == 0)
                {
                    if ((((Element as Xamarin.Forms.MultiPage<Xamarin.Forms.Page>)?.CurrentPage) is SitesPageNew))
                    {
                        ((((Element as Xamarin.Forms.MultiPage<Xamarin.Forms.Page>).CurrentPage) as SitesPageNew)).PopToRoot();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "BottomNavigation_NavigationItemReselected", "BottomTabRenderer");
            }
        }
        /// <summary>
        /// Recursive depth-first flattening in which each child comes before its descendants; the
        /// root itself is left out. A leaf returns a list holding itself, so it is added twice and
        /// Distinct removes the copy. For example, a group with leaf A and a subgroup B holding
        /// leaf C first gives [A, A, B, C], then [A, B, C].
        /// </summary>
        private List<View> GetAllChildViews(View view)
        {
            var viewGroup = view as ViewGroup;
            if (viewGroup == null)
            {
                var lst = new List<View>();
                lst.Add(view);
                return lst;
            }

            var result = new List<View>();
            for (int i = 0; i < viewGroup.ChildCount; i++)
            {
                var child = viewGroup.GetChildAt(i);

                var list = new List<View>();
                list.Add(child);
                list.AddRange(GetAllChildViews(child));

                result.AddRange(list);
            }
            return result.Distinct().ToList();
        }
    }
}
