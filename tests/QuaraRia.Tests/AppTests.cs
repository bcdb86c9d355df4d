using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using QuaraRia.Common.Utils;
using QuaraRia.Interfaces;
using QuaraRia.Services;
using QuaraRia.Views;
using QuaraRia.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace QuaraRia.Tests
{
    /// <summary>
    /// The app put together: its registrations, resources and pages; and the pieces added to make it whole (the API
    /// service's interface, the time limit on a task).
    /// </summary>
    public class AppTests
    {
        /// <summary>
        /// The app with its container at hand.
        /// </summary>
        private sealed class TestApp : App
        {
            /// <summary>
            /// Lets the test ask the app's container for any type.
            /// </summary>
            public object Resolve(Type type) => Container.Resolve(type);
        }

        #region The app

        [Fact]
        public void EveryPageIsMadeWithItsXamlAndTheAppsResourcesAndHasItsViewModel()
        {
            // Set before the app is built, so its data goes to a new, empty folder.
            Environment.SetEnvironmentVariable("QUARARIA_APPDATA", Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName);
            var app = new TestApp();
            Assert.IsType<LoadingPage>(((NavigationPage)app.MainPage).RootPage);

            // The view models not found by name (Views.X: ViewModels.XViewModel, or XModel when X ends in View);
            // PopupNoInternet is made by the app itself and has none; MainPage's tabs have theirs.
            var named = new Dictionary<Type, Type>
            {
                [typeof(SelectZoneMulti)] = typeof(SelectZoneViewModel),
                [typeof(SelectScheduleMulti)] = typeof(SelectScheduleViewModel),
                [typeof(DialogMessageWithImage)] = typeof(DialogMessageViewModel),
                [typeof(DialogMessageNoImage)] = typeof(DialogMessageViewModel),
                [typeof(DialogMessageNoImageBig)] = typeof(DialogMessageViewModel),
                [typeof(DialogScheduleWeeklyView)] = typeof(DialogScheduleWeeklyViewViewModel),
            };
            // Every concrete page type in the Views namespace.
            var pages = typeof(App).Assembly.GetTypes().Where(t => t.Namespace == "QuaraRia.Views" && typeof(Page).IsAssignableFrom(t) && !t.IsAbstract);
            foreach (var type in pages)
            {
                var page = (Page)app.Resolve(type);
                // The naming rule: SettingsPage gives SettingsPageViewModel, and
                // DialogScheduleWeeklyView would give DialogScheduleWeeklyViewModel, which is why
                // that page is in the map above.
                var viewModel = named.TryGetValue(type, out var pair) ? pair
                    : type.Assembly.GetType("QuaraRia.ViewModels." + type.Name + (type.Name.EndsWith("View") ? "Model" : "ViewModel"));
                Assert.True(viewModel != null || page is MainPage || page is PopupNoInternet, type.Name);
                Assert.True(viewModel == null || app.Resolve(viewModel) != null, type.Name);
            }
        }

        #endregion

        #region Added pieces

        [Fact]
        public async Task ATaskGivesItsResultInTimeAndFailsWhenLate()
        {
            Assert.True(await Task.FromResult(true).TimeoutAfter(TimeSpan.FromSeconds(1)));
            // A 1000 ms task under a 10 ms limit must fail with TimeoutException.
            await Assert.ThrowsAsync<TimeoutException>(() => Task.Delay(1000).ContinueWith(_ => true).TimeoutAfter(TimeSpan.FromMilliseconds(10)));
        }

        #endregion
    }
}
