// Stand-in for Xamarin.Forms.Platform.Android's renderer and effect types: the base classes the head's renderers and
// effect derive from, and ColorExtensions. Nothing is drawn here, so no renderer is ever created; the renderer types
// are the shapes the head compiles against.
using System;
using System.ComponentModel;
using Android.Content;
using Android.Widget;
using AColor = Android.Graphics.Color;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    /// <summary>
    /// The native view group that shows a Forms element.
    /// </summary>
    public class VisualElementRenderer<TElement> : AViewGroup where TElement : VisualElement
    {
        public VisualElementRenderer(Context context)
            : base(context)
        {
        }

        public TElement Element { get; private set; }

        public AViewGroup ViewGroup
        {
            get { return this; }
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected virtual void OnLayout(bool changed, int l, int t, int r, int b)
        {
        }
    }

    /// <summary>
    /// A renderer whose element is shown by one native control.
    /// </summary>
    public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        public ViewRenderer(Context context)
            : base(context)
        {
        }

        public TNativeView Control { get; private set; }
    }

    public class LabelRenderer : ViewRenderer<Label, TextView>
    {
        public LabelRenderer(Context context)
            : base(context)
        {
        }
    }

    public class PageRenderer : VisualElementRenderer<Page>
    {
        public PageRenderer(Context context)
            : base(context)
        {
        }
    }

    /// <summary>
    /// An effect on a native control and its container.
    /// </summary>
    public abstract class PlatformEffect : PlatformEffect<AViewGroup, AView>
    {
    }

    public static class ColorExtensions
    {
        /// <summary>
        /// The Android ARGB colour of a Forms colour (components 0..1).
        /// </summary>
        public static AColor ToAndroid(this Color self)
        {
            return new AColor((Channel(self.A) << 24) | (Channel(self.R) << 16) | (Channel(self.G) << 8) | Channel(self.B));
        }

        private static int Channel(double value)
        {
            return (int)Math.Round(Math.Max(0, Math.Min(1, value)) * 255);
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    public class TabbedPageRenderer : VisualElementRenderer<TabbedPage>
    {
        public TabbedPageRenderer(Context context)
            : base(context)
        {
        }
    }
}
