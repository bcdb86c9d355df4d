using Xamarin.Forms;

namespace QuaraRia.Common.Effects
{
    /// <summary>
    /// Pads a layout away from the screen's notch and status bar (the platform effect "QuaraRia.SafeAreaPaddingEffect").
    /// </summary>
    public class SafeAreaPaddingEffect : RoutingEffect
    {
        /// <summary>
        /// The name must match the group and export name the platform effect registers. An
        /// unresolved routing effect leaves the layout unpadded.
        /// </summary>
        public SafeAreaPaddingEffect()
            : base("QuaraRia." + nameof(SafeAreaPaddingEffect))
        {
        }
    }

    /// <summary>
    /// Pads a layout away from the screen's bottom edge (the platform effect "QuaraRia.SafeAreaPaddingBottomEffect").
    /// </summary>
    public class SafeAreaPaddingBottomEffect : RoutingEffect
    {
        /// <summary>
        /// The same naming rule applies to the bottom effect.
        /// </summary>
        public SafeAreaPaddingBottomEffect()
            : base("QuaraRia." + nameof(SafeAreaPaddingBottomEffect))
        {
        }
    }
}
