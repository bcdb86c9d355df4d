// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init and FormsAppCompatActivity, the activity that hosts a Forms
// application. It makes the application current, turns the activity's lifecycle into the application's (start,
// sleep, resume) and hands the back key to the current page first.
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Forms
{
    /// <summary>
    /// Sets Forms up for an Android activity.
    /// </summary>
    public static class Forms
    {
        /// <summary>
        /// Called by the activity before LoadApplication. Device.RuntimePlatform is "Android" in this stand-in already,
        /// and with nothing drawn there are no renderers to register, so nothing is left to set up.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// An activity showing a Forms application: OnStart after OnCreate starts it, OnStop puts it to sleep and OnStart
    /// after OnRestart resumes it, as Xamarin.Forms does.
    /// </summary>
    public class FormsAppCompatActivity : Activity
    {
        #region Fields

        private Application _application;
        private bool _restarting;

        #endregion

        /// <summary>
        /// The layout of the top tab bar (a TabLayout).
        /// </summary>
        public static int TabLayoutResource { get; set; }

        /// <summary>
        /// The layout of the navigation bar (a Toolbar).
        /// </summary>
        public static int ToolbarResource { get; set; }

        /// <summary>
        /// Makes the application the current one, shown by this activity.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            // This stub draws nothing and only stores the application and makes it current;
            // Xamarin.Forms also renders its main page in the activity.
            _application = application ?? throw new ArgumentNullException(nameof(application));
            Application.Current = application;
        }

        #region Lifecycle

        protected override void OnRestart()
        {
            base.OnRestart();
            _restarting = true;
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (_restarting)
            {
                _application?.SendResume();
            }
            else
            {
                _application?.SendStart();
            }
            _restarting = false;
        }

        protected override void OnStop()
        {
            base.OnStop();
            _application?.SendSleep();
        }

        /// <summary>
        /// The back key goes to the current page (the top modal page, else the main page); when the page does not
        /// handle it, the activity finishes.
        /// </summary>
        public override void OnBackPressed()
        {
            var page = _application?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? _application?.MainPage;
            if (page != null && page.SendBackButtonPressed())
            {
                return;
            }
            base.OnBackPressed();
        }

        #endregion
    }
}
