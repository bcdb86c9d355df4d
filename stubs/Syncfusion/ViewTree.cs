// Stand-in for Syncfusion Essential Studio for Xamarin: how the controls put the views they show into the
// Xamarin.Forms element tree (the views become their children, so binding contexts flow down and a host sees them).
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion
{
    internal static class ViewTree
    {
        /// <summary>
        /// Makes the given views (nulls skipped) the owner's children, in order.
        /// </summary>
        public static void Show(Layout<View> owner, params View[] views)
        {
            owner.Children.Clear();
            foreach (var view in views.Where(v => v != null))
            {
                owner.Children.Add(view);
            }
        }
    }
}
