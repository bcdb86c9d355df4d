/*
 * Hides the page's navigation bar and filters the site-name entry so that only ASCII letters and
 * spaces remain.
 */
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEditSite
    {

        public AddEditSite()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
        }

        void TxtSiteName_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                string newValue = e.NewTextValue;
                // An empty string also fails this match. Setting Text below raises TextChanged
                // again, but the cleaned value then matches, so "Ab1 c" settles as "Ab c".
                bool regxMatch = Regex.IsMatch(newValue, "^[a-zA-Z ]+$", RegexOptions.CultureInvariant);

                if (!regxMatch)
                {
                    (sender as Entry).Text = Regex.Replace(newValue, "[^a-zA-Z ]", string.Empty);
                }
            }
            catch { }
        }
    }
}
