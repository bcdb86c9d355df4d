// Stand-in for FFImageLoading.Forms and FFImageLoading.Svg.Forms: CachedImage and SvgCachedImage as plain image
// views (a source, an aspect and the transformations to apply), and the string-to-ImageSource converter.
using System.Collections.Generic;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    /// <summary>
    /// An image view whose image comes through the image service's cache.
    /// </summary>
    public class CachedImage : View
    {
        #region Bindable properties

        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage));
        public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(CachedImage), Aspect.AspectFit);
        public static readonly BindableProperty TransformationsProperty = BindableProperty.Create(nameof(Transformations), typeof(List<ITransformation>), typeof(CachedImage),
            defaultValueCreator: b => new List<ITransformation>());

        #endregion

        #region Properties

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public Aspect Aspect
        {
            get => (Aspect)GetValue(AspectProperty);
            set => SetValue(AspectProperty, value);
        }

        public List<ITransformation> Transformations
        {
            get => (List<ITransformation>)GetValue(TransformationsProperty);
            set => SetValue(TransformationsProperty, value);
        }

        #endregion
    }

    /// <summary>
    /// Turns an image name (a file, a drawable or a resource:// path) into an image source.
    /// </summary>
    public class ImageSourceConverter
    {
        public object ConvertFromInvariantString(string value) => ImageSource.FromFile(value);
    }
}

namespace FFImageLoading.Svg.Forms
{
    /// <summary>
    /// A cached image whose source is an SVG drawing; DownsampleToViewSize renders it at the view's size.
    /// </summary>
    public class SvgCachedImage : FFImageLoading.Forms.CachedImage
    {
        public static readonly BindableProperty DownsampleToViewSizeProperty = BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(SvgCachedImage), false);

        public bool DownsampleToViewSize
        {
            get => (bool)GetValue(DownsampleToViewSizeProperty);
            set => SetValue(DownsampleToViewSizeProperty, value);
        }
    }
}
