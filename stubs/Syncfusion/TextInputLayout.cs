// Stand-in for Syncfusion.Core.XForms (Syncfusion.XForms.TextInputLayout): SfTextInputLayout, the frame around an
// input view with optional leading and trailing views and an error state.
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    /// <summary>
    /// Shows its leading view, input view and trailing view side by side; HasError and ErrorColor mark bad input.
    /// </summary>
    [ContentProperty(nameof(InputView))]
    public class SfTextInputLayout : Layout<View>
    {
        #region Bindable properties

        public static readonly BindableProperty InputViewProperty = BindableProperty.Create(nameof(InputView), typeof(View), typeof(SfTextInputLayout),
            propertyChanged: (b, o, n) => ((SfTextInputLayout)b).ShowViews());
        public static readonly BindableProperty LeadingViewProperty = BindableProperty.Create(nameof(LeadingView), typeof(View), typeof(SfTextInputLayout),
            propertyChanged: (b, o, n) => ((SfTextInputLayout)b).ShowViews());
        public static readonly BindableProperty TrailingViewProperty = BindableProperty.Create(nameof(TrailingView), typeof(View), typeof(SfTextInputLayout),
            propertyChanged: (b, o, n) => ((SfTextInputLayout)b).ShowViews());
        /// <summary>
        /// HasError and ErrorColor are only stored in this stub, so marking bad input changes
        /// nothing on screen. Syncfusion's SfTextInputLayout draws its border and hint in
        /// ErrorColor while HasError is true.
        /// </summary>
        public static readonly BindableProperty HasErrorProperty = BindableProperty.Create(nameof(HasError), typeof(bool), typeof(SfTextInputLayout), false);
        public static readonly BindableProperty ErrorColorProperty = BindableProperty.Create(nameof(ErrorColor), typeof(Color), typeof(SfTextInputLayout), Color.Default);

        #endregion

        #region Properties

        public View InputView
        {
            get => (View)GetValue(InputViewProperty);
            set => SetValue(InputViewProperty, value);
        }

        public View LeadingView
        {
            get => (View)GetValue(LeadingViewProperty);
            set => SetValue(LeadingViewProperty, value);
        }

        public View TrailingView
        {
            get => (View)GetValue(TrailingViewProperty);
            set => SetValue(TrailingViewProperty, value);
        }

        public bool HasError
        {
            get => (bool)GetValue(HasErrorProperty);
            set => SetValue(HasErrorProperty, value);
        }

        public Color ErrorColor
        {
            get => (Color)GetValue(ErrorColorProperty);
            set => SetValue(ErrorColorProperty, value);
        }

        #endregion

        private void ShowViews() => ViewTree.Show(this, LeadingView, InputView, TrailingView);
    }
}
