namespace QuaraRia.Views
{
    using System.Reactive.Linq;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Acr.UserDialogs;
    using Prism.Commands;

    using Common.Utils;
    using Common.Behaviors;

    using System.Runtime.CompilerServices;
    using QuaraRia.Common.Effects;

    /// <summary>
    /// Xaml code behind for AddApplianceToZone : ContentPage
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddApplianceToZone : ContentPage
    {
        /// <summary>
        /// Create an instance of AddApplianceToZone page
        /// </summary>
        public AddApplianceToZone()
        {
            // Builds the XAML-defined elements; this must run before any code uses them.
            InitializeComponent();
            
            //turn off nav bar
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the hardware back button never
            // pops this page.
            return true;
        }
    }
}
