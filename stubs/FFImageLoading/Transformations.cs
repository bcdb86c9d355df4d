// Stand-in for FFImageLoading.Transformations: the tint and flip transformations the app puts on its images,
// described by their settings (no pixels are changed, nothing is drawn).
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    public enum FlipType
    {
        Horizontal,
        Vertical
    }

    /// <summary>
    /// Base of the transformations.
    /// </summary>
    public abstract class TransformationBase : ITransformation
    {
    }

    /// <summary>
    /// Tints the image with a colour (#AARRGGBB or #RRGGBB); EnableSolidColor paints every visible pixel with it.
    /// </summary>
    public class TintTransformation : TransformationBase
    {
        public string HexColor { get; set; }

        public bool EnableSolidColor { get; set; }
    }

    /// <summary>
    /// Mirrors the image horizontally or vertically.
    /// </summary>
    public class FlipTransformation : TransformationBase
    {
        public FlipType FlipType { get; set; }
    }
}
