/*
 * A popup dialog page without a navigation bar that routes the hardware back button to its view
 * model's button command instead of closing itself.
 */
using QuaraRia.Controls;
using QuaraRia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogMessageWithImage : CustomPopupPage
    {
        public DialogMessageWithImage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is DialogMessageViewModel context)
            {
                // Back is treated as a tap on "Button1", so the view model decides what closing
                // means.
                context.ButtonTappedCommand.Execute("Button1");
            }

            // Returning true marks the press handled, even without a DialogMessageViewModel, which
            // stops default back navigation.
            return true;
        }
    }
}
