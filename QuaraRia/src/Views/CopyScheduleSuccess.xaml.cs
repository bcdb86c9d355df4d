/*
 * Shows a page built from its XAML with no navigation bar, and ignores the hardware back button,
 * so the user cannot leave it by pressing back.
 */
using QuaraRia.Common.Constants;
using QuaraRia.Common.Utils;
using FFImageLoading.Transformations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CopyScheduleSuccess : ContentPage
    {
        #region Constructor

        #region Public

        /// <summary>
        ///  CopyScheduleSuccess constructor
        /// </summary>
        public CopyScheduleSuccess()
        {
            InitializeComponent();
            // The bar is hidden only while this page is shown inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }

        #endregion

        #endregion

        #region Overridden Methods

        /// <summary>
        /// Returning true marks the back press as handled, so the page is not popped.
        /// </summary>
        protected override bool OnBackButtonPressed() => true;

        #endregion
    }
}
