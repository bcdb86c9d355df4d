/*
 * Blocks the hardware back button from leaving this page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    public partial class AddEditApplianceBLE : ContentPage
    {
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, which suppresses the default back
            // navigation.
            return true;
        }
    }
}
