/*
 * Loads the popup's XAML, then makes a new PinDialog, stored in _dialog, the page's content.
 */
using QuaraRia.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogOverride : CustomPopupPage
    {

        public DialogOverride()
        {
            InitializeComponent();
            _dialog = new PinDialog();
            // Runs after InitializeComponent, so it replaces any content the XAML set.
            Content = _dialog;
        }
    }
}
