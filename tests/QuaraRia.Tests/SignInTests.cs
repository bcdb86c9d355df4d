using QuaraRia.Tests.Phone;
using Xunit;

namespace QuaraRia.Tests
{
    /// <summary>
    /// Signing in through the sign-in stand-in (MSAL, the phone's browser), and the session that follows.
    /// </summary>
    [Collection("Phone")]
    public class SignInTests
    {
        [Fact]
        public void SigningInAcceptsTheTermsAndShowsTheSitesTabAndARestartKeepsTheSession()
        {
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                var screen = phone.SignIn();
                Assert.Contains("page: SitesPageNew", screen);
                Assert.Contains("tabs: [SitesPageNew]", screen);

                // A restart opens straight onto the Sites tab, with no new sign-in.
                screen = phone.Restart();
                Assert.Contains("page: SitesPageNew", screen);
            }
        }

        [Fact]
        public void AnExpiredSessionSignsTheUserOutWithTheSessionExpiredToast()
        {
            using (var phone = new PhoneSession())
            {
                // A one-minute token lifetime makes the token expire by the time the app restarts.
                using (new ApiServer(("B2C__AccessTokenLifetimeSeconds", "60")))
                {
                    phone.SignIn();
                }
                // A new sign-in service knows none of the old refresh tokens: the next short-lived token is refused.
                using (new ApiServer())
                {
                    var screen = phone.Restart();
                    // The phone's log is the failure message, to show why the toast was missing.
                    Assert.True(screen.Contains("[Toast top, 5 s] Your session has expired. Please sign in again."), phone.Log);
                    Assert.Contains("page: LoginSignup", screen);
                }
            }
        }
    }
}
