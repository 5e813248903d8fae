/*
 * Drives the running app through AppDriver and Device command strings and asserts on the text dump
 * of the screen. The dump names the activity first, then each view as its id, type and quoted
 * text. Some tests stop the shared ExpoServer or move its event end, and restore it in finally
 * blocks, because the other tests in the "app" collection use the same server and stored user.
 * Services resolved from ServiceContainer.Current let a test read the stored user or call the
 * server directly to confirm what the screens did.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Host;
using expo.Models;
using expo.Services;
using expo.Utility;
using Unity;
using Xunit;

namespace expo.Tests
{
    /// <summary>
    /// Jobs 2-6, 17 and 18 as a person does them on the device: log in (online, offline, refused),
    /// terms, help, the PDF links, the drawer and the alerts that send the user back to login.
    /// </summary>
    [Collection("app")]
    public class LoginJobsTests
    {
        /// <summary>
        /// Both help routes wait for this exact text, so it must match what the server sends.
        /// </summary>
        const string HelpText = "Log in with your user name and pin.";

        /// <summary>
        /// Resolves from the container that the app filled when it launched.
        /// </summary>
        static T Resolve<T>() => ServiceContainer.Current.Resolve<T>();

        [Theory]
        [InlineData("corner", "1111", "tap loginButton", "txt_suppliersAZ TextView \"Suppliers A-Z\"")]
        [InlineData("acme", "1234", "done pin", "txt_supplierMessage TextView \"Welcome Acme Foods\"")]
        public async Task GoodLoginOpensTheRolesDashboardStoresTheUserAndDownloadsTheData(string name, string pin, string submit, string expect)
        {
            AppDriver.Launch();
            var store = Resolve<IStorageService>();
            // The stored user is cleared first, so an offline path cannot let this login through,
            // and the device-updated check at the end proves the server was reached.
            store.SaveToLocalStorage<User>(Constants.CurrentUserKey, null);
            // There are two ways to submit: tapping the login button, or the done action on the
            // pin field. Each role lands on a different dashboard text.
            AppDriver.Run("type userName " + name, "type pin " + pin, submit);
            // WaitFor returns the screen once the expected text appears, so the assertions below
            // read that screen.
            var screen = Device.WaitFor(expect);

            Assert.StartsWith("DashboardActivity", screen);
            Assert.Contains(expect, screen);
            Assert.Contains("headerLabel TextView \"Spring Trade Show\"", Device.WaitFor("Spring Trade Show"));
            var online = Resolve<IOnlineService>();
            Assert.Equal(name, online.CurrentUser?.UserName);
            // The server marks the device updated once suppliers, retailers and offers are stored.
            var updated = false;
            // Polls every 100 ms for up to 10 s, because the data download is still running after
            // the dashboard is shown.
            for (var end = DateTime.UtcNow.AddSeconds(10); !updated && DateTime.UtcNow < end; Thread.Sleep(100))
                updated = await online.isDeviceUptoDate(store.GetDeviceId());
            Assert.True(updated);
        }

        [Theory]
        [InlineData("corner", "1112", false, "Invalid user name or pin")]
        [InlineData("newleaf", "5555", false, "User not active")]
        [InlineData("corner", "1111", true, "Event is closed now")]
        [InlineData("corner", "99999999999", false, "Failed to log in")] // past an int: never sent
        public void RefusedLoginShowsTheServersReasonInTheBanner(string name, string pin, bool eventOver, string banner)
        {
            AppDriver.Launch();
            // An event end one minute in the past makes the server refuse an otherwise good login,
            // giving the closed-event reason.
            if (eventOver) ExpoServer.Current.EventEnd = DateTime.UtcNow.AddMinutes(-1);
            // Login waits until the textEroor view appears, so the returned screen already holds
            // the banner.
            var screen = AppDriver.Login(name, pin, "textEroor");

            Assert.StartsWith("LoginActivity", screen);
            Assert.Contains($"textEroor TextView \"{banner}\"", screen);
        }

        [Fact]
        public void OfflineLoginLetsInTheStoredUserOnlyWithItsPin()
        {
            AppDriver.Launch();
            AppDriver.Login("corner", "1111", "headerLabel");
            AppDriver.Run("tap nav_burgerIcon", "menu nav_logout");
            // The server is stopped before logout is confirmed, so the login screen opens with no
            // server at all. The finally block restarts it for later tests.
            ExpoServer.Current.Stop();
            try
            {
                AppDriver.Run("button Yes");
                var login = Device.WaitFor("LoginActivity");
                Assert.StartsWith("LoginActivity", login);
                Assert.DoesNotContain("PdfButton", login); // no links without the server

                // Offline, a wrong pin gets the generic banner, while the right pin for the stored
                // user still opens the dashboard.
                Assert.Contains("textEroor TextView \"Failed to log in\"", AppDriver.Login("corner", "1112", "Failed to log in"));
                var screen = AppDriver.Login("corner", "1111", "Spring Trade Show");
                Assert.StartsWith("DashboardActivity", screen);
                Assert.Contains("headerLabel TextView \"Spring Trade Show\"", screen);
            }
            finally
            {
                ExpoServer.Start(TestSetup.ServerUrl, false);
            }
        }

        [Fact]
        public async Task TermsRejectGoesBackToLoginAcceptIsRecordedAndOpensTheDashboard()
        {
            AppDriver.Launch();
            // This user has not accepted the terms, so login opens the terms screen instead of the
            // dashboard. The match is on the start of the web view's text.
            var terms = AppDriver.Login("village", "2222", "termsOfUse WebView \"Terms and conditions Orders placed");
            Assert.StartsWith("TermsAndConditionsActivity", terms);

            AppDriver.Run("tap rejectedTerms");
            Assert.StartsWith("LoginActivity", Device.WaitFor("LoginActivity"));
            // Rejecting records nothing, so logging in again shows the terms once more.
            Assert.StartsWith("TermsAndConditionsActivity", AppDriver.Login("village", "2222", "termsOfUse WebView \"Terms and"));

            AppDriver.Run("tap acceptedTerms");
            Assert.StartsWith("DashboardActivity", Device.WaitFor("DashboardActivity"));
            // Calling the service directly after accepting shows that the server now answers Valid
            // for this user instead of the terms message.
            var again = await Resolve<IOnlineService>().Login("village", 2222, Resolve<IStorageService>().GetDeviceId());
            Assert.Equal(ValidationMessage.Valid, again.Messages.Single());
        }

        [Fact]
        public void HelpShowsTheServersTextFromLoginAndFromTheDrawer()
        {
            AppDriver.Launch();
            AppDriver.Run("tap helpButton");
            // Help can be opened from the login screen, before anyone has logged in.
            var help = AppDriver.Ready(HelpText);
            Assert.StartsWith("HelpActivity", help);
            Assert.Contains(HelpText, help);

            // Home returns to login, so the drawer route can then be tried after a real login.
            AppDriver.Run("tap home");
            AppDriver.Login("corner", "1111", "headerLabel");
            AppDriver.Run("tap nav_burgerIcon", "menu nav_help");
            help = Device.WaitFor(HelpText);
            Assert.StartsWith("HelpActivity", help);
            Assert.Contains(HelpText, help);
        }

        [Fact]
        public void PdfButtonsShowAndOpenTheServersLinks()
        {
            AppDriver.Launch();
            // The PDF buttons appear only once the server's links arrive, so the test waits for
            // one of them.
            var screen = Device.WaitFor("prizesPdfButton");

            Assert.Contains("welcomePdfButton Button \"Welcome\"", screen);
            Assert.Contains("prizesPdfButton Button \"Prizes\"", screen);
            // The tap returns the device's record of the link it opened, so the exact link from
            // the server can be compared.
            Assert.Equal("opened https://expo.example/docs/welcome.pdf", AppDriver.Run("tap welcomePdfButton"));
            Assert.Equal("opened https://expo.example/docs/prizes.pdf", AppDriver.Run("tap prizesPdfButton"));
        }

        [Theory]
        [InlineData("corner", "1111", "nav_dashboard nav_az nav_zone nav_unsentorders nav_sentorders nav_deliveredorders nav_unsendingorders nav_help nav_logout")]
        [InlineData("acme", "1234", "nav_dashboard nav_unsentorders nav_sentorders nav_deliveredorders nav_unsendingorders nav_help nav_logout")]
        [InlineData("groupmart", "9999", "nav_dashboard nav_mystores nav_unsendingorders nav_help nav_logout")]
        public void DrawerShowsItemsByRoleEachOpensItsScreenAndLogoutAsks(string name, string pin, string items)
        {
            // Maps each drawer item to the activity it opens. Logout and nav_unsendingorders have
            // no entry, so the loop below skips them.
            var screens = new System.Collections.Generic.Dictionary<string, string>
            {
                ["nav_dashboard"] = "DashboardActivity", ["nav_az"] = "SuppliersAZActivity", ["nav_zone"] = "SupplierByZoneActivity",
                ["nav_mystores"] = "MyStoresActivity", ["nav_unsentorders"] = "MyOrdersActivity", ["nav_sentorders"] = "MyOrdersActivity",
                ["nav_deliveredorders"] = "MyOrdersActivity", ["nav_help"] = "HelpActivity"
            };
            AppDriver.Launch();
            AppDriver.Login(name, pin, "headerLabel");
            // Drawer items are the screen lines that start with two spaces and "nav_", and the
            // first word of each is its id. The ids are joined in screen order, so for groupmart
            // the result must be exactly "nav_dashboard nav_mystores nav_unsendingorders nav_help
            // nav_logout".
            var drawer = AppDriver.Run("tap nav_burgerIcon", "screen").Split('\n').Where(l => l.StartsWith("  nav_")).Select(l => l.Trim().Split(' ')[0]);
            Assert.Equal(items, string.Join(" ", drawer));

            // Back closes the drawer, so each item below is opened from a closed drawer.
            AppDriver.Run("back");
            // For the acme row this visits the dashboard, the three order lists and help, and each
            // must return to the dashboard on back.
            foreach (var item in items.Split(' ').Where(screens.ContainsKey))
            {
                AppDriver.Run("tap nav_burgerIcon", "menu " + item);
                Assert.StartsWith(screens[item], AppDriver.Ready(screens[item]));
                AppDriver.Run("back");
                Assert.StartsWith("DashboardActivity", AppDriver.Ready("DashboardActivity"));
            }

            AppDriver.Run("tap nav_burgerIcon", "menu nav_logout");
            // Answering No must keep the session; the later Yes ends it.
            Assert.Contains("dialog \"Logout\" \"This will end your session. Proceed ? \" [Yes] [No]", Device.Run("screen"));
            AppDriver.Run("button No");
            Assert.StartsWith("DashboardActivity", Device.Run("screen"));
            AppDriver.Run("tap nav_burgerIcon", "menu nav_logout", "button Yes");
            Assert.StartsWith("LoginActivity", Device.WaitFor("LoginActivity"));
        }

        [Theory]
        [InlineData(false, "Device is now online. Please log in.")]
        [InlineData(true, "Tradeshow is over. You will be redirected to login")]
        public void UnauthorisedAnswerOrEventOverShowsAnAlertWhoseOkReturnsToLogin(bool eventOver, string title)
        {
            AppDriver.Launch();
            // The event ends 3 s from now, which leaves time for the login itself to be let in.
            if (eventOver) ExpoServer.Current.EventEnd = DateTime.UtcNow.AddSeconds(3);
            AppDriver.Login("corner", "1111", "headerLabel");
            try
            {
                // Sleeps until the event end plus 300 ms, clamped at zero in case the login
                // already took longer than that.
                if (eventOver) Thread.Sleep(Math.Max(0, (int)(ExpoServer.Current.EventEnd - DateTime.UtcNow).TotalMilliseconds) + 300);
                else GenericDataService.handler = null; // the sign-in cookie is gone: the server answers 401
                // Reopening the dashboard makes a server call, and that call is what raises the
                // alert.
                AppDriver.Run("tap nav_burgerIcon", "menu nav_dashboard");
                Assert.Contains($"dialog \"{title}\" [OK]", Device.WaitFor("dialog"));

                AppDriver.Run("button OK");
                Assert.StartsWith("LoginActivity", Device.WaitFor("LoginActivity"));
            }
            finally
            {
                // Removes the stored user so that later tests cannot log in offline with it.
                Resolve<IStorageService>().SaveToLocalStorage<User>(Constants.CurrentUserKey, null);
            }
        }
    }
}
