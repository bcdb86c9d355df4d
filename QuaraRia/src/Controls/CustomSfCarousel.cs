using Syncfusion.SfCarousel.XForms;
using Xamarin.Forms;

namespace QuaraRia.Controls
{
    /// <summary>
    /// Carousel whose items the screen reader can read and select (see the Android renderer).
    /// </summary>
    public class CustomSfCarousel : SfCarousel
    {
        #region Bindable properties

        /// <summary>
        /// Defaults to true, so the screen reader reads carousels unless this is turned off.
        /// </summary>
        public static readonly BindableProperty DoVoiceOverProperty = BindableProperty.Create(nameof(DoVoiceOver), typeof(bool), typeof(CustomSfCarousel), true);
        /// <summary>
        /// The default must be a short. BindableProperty.Create throws when the default's type
        /// differs from the property's, and a plain 0 is an int.
        /// </summary>
        public static readonly BindableProperty FirstValueProperty = BindableProperty.Create(nameof(FirstValue), typeof(short), typeof(CustomSfCarousel), (short)0);
        /// <summary>
        /// Both instructions default to empty, so the screen reader has nothing to add until they
        /// are set.
        /// </summary>
        public static readonly BindableProperty SelectAccessibilityAndroidInstructionProperty = BindableProperty.Create(nameof(SelectAccessibilityAndroidInstruction), typeof(string), typeof(CustomSfCarousel), string.Empty);
        public static readonly BindableProperty SelectedAccessibilityAndroidInstructionProperty = BindableProperty.Create(nameof(SelectedAccessibilityAndroidInstruction), typeof(string), typeof(CustomSfCarousel), string.Empty);

        #endregion

        #region Properties

        /// <summary>Whether the screen reader reads the items.</summary>
        public bool DoVoiceOver
        {
            get => (bool)GetValue(DoVoiceOverProperty);
            set => SetValue(DoVoiceOverProperty, value);
        }

        /// <summary>The value selected when the carousel is shown.</summary>
        public short FirstValue
        {
            get => (short)GetValue(FirstValueProperty);
            set => SetValue(FirstValueProperty, value);
        }

        /// <summary>What the screen reader says an item not selected does when activated.</summary>
        public string SelectAccessibilityAndroidInstruction
        {
            get => (string)GetValue(SelectAccessibilityAndroidInstructionProperty);
            set => SetValue(SelectAccessibilityAndroidInstructionProperty, value);
        }

        /// <summary>What the screen reader says of the selected item.</summary>
        public string SelectedAccessibilityAndroidInstruction
        {
            get => (string)GetValue(SelectedAccessibilityAndroidInstructionProperty);
            set => SetValue(SelectedAccessibilityAndroidInstructionProperty, value);
        }

        #endregion
    }
}
