using QuaraRia.Tests.Phone;
using Xunit;

namespace QuaraRia.Tests
{
    /// <summary>
    /// The app's start, through the phone: the launcher starts SplashScreenActivity, MainActivity loads the app.
    /// </summary>
    [Collection("Phone")]
    public class StartTests
    {
        [Fact]
        public void WithNoCachedUserTheAppOpensOnTheSignInPage()
        {
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                // Cuts the screen at its first "page: " so only the page line is tested; with no
                // such line, Substring(-1) throws.
                Assert.StartsWith("page: LoginSignup", phone.Screen.Substring(phone.Screen.IndexOf("page: ")));
                Assert.Contains("label: SIGN IN", phone.Screen);
            }
        }
    }
}
