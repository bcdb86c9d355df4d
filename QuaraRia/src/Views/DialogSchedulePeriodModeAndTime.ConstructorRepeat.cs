/*
 * Gives the popup page a parameterless constructor that only loads its XAML layout.
 */
using QuaraRia.Controls;
using QuaraRia.Models;
using Prism.Events;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogSchedulePeriodModeAndTime : CustomPopupPage
    {
        public DialogSchedulePeriodModeAndTime()
        {
            // Named XAML elements stay null until this call builds them.
            InitializeComponent();
        }
    }
}
