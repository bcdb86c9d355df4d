// Stand-in for Syncfusion SfCarousel's Android half: the native carousel (Com.Syncfusion.Carousel) and its Forms
// renderer (Syncfusion.SfCarousel.XForms.Droid), the base of the head's carousel renderer. Nothing is drawn here, so
// no renderer is created; these are the shapes the head compiles against.
using Android.Content;
using Android.Views;
using Android.Widget;
using Xamarin.Forms.Platform.Android;

namespace Com.Syncfusion.Carousel
{
    /// <summary>
    /// The native carousel view.
    /// </summary>
    public class SfCarousel : FrameLayout
    {
        public SfCarousel(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// Only stored here; Syncfusion's native carousel moves to the item that is set.
        /// </summary>
        public int SelectedIndex { get; set; }
    }

    /// <summary>
    /// One item of the native carousel, holding the item's view.
    /// </summary>
    public class SfCarouselItem : FrameLayout
    {
        public SfCarouselItem(Context context)
            : base(context)
        {
        }

        public View ContentView { get; set; }
    }
}

namespace Syncfusion.SfCarousel.XForms.Droid
{
    public class SfCarouselRenderer : ViewRenderer<Syncfusion.SfCarousel.XForms.SfCarousel, Com.Syncfusion.Carousel.SfCarousel>
    {
        public SfCarouselRenderer(Context context)
            : base(context)
        {
        }
    }
}
