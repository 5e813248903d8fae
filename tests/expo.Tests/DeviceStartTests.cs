/*
 * Launches the app and checks that the first screen is the login activity with its button. It also
 * checks that the container resolves each service interface to the class the app registered at
 * start-up. The theory then fills the name and pin fields through Device.Run and taps login. Tests
 * in the "app" collection never run at the same time as each other.
 */
using Android.Host;
using expo.Services;
using Unity;
using Xunit;

namespace expo.Tests
{
    /// <summary>The app as it starts on the device engine: job 1, and the login's checks of empty fields.</summary>
    [Collection("app")]
    public class DeviceStartTests
    {
        [Fact]
        public void StartRegistersTheServicesAndOpensLogin()
        {
            var screen = AppDriver.Launch();

            Assert.StartsWith("LoginActivity", screen);
            Assert.Contains("loginButton Button \"Login\"", screen);
            var services = ServiceContainer.Current;
            Assert.IsType<expo.Droid.Helpers.DeviceInfoService>(services.Resolve<IDeviceInfoService>());
            Assert.IsType<GenericDataService>(services.Resolve<IOnlineService>());
            Assert.IsType<CouchBaseDataService>(services.Resolve<IStorageService>());
            Assert.IsType<OrderSupport>(services.Resolve<IOrderSupport>());
        }

        [Theory]
        [InlineData("", "1111", "Empty Login")]
        [InlineData("corner", "", "Empty Pin")]
        public void EmptyNameOrPinShowsTheBannerWithoutAskingTheServer(string name, string pin, string banner)
        {
            AppDriver.Launch();
            // With an empty name the command ends in a space with nothing after it, so the field
            // is left empty.
            Device.Run("type userName " + name);
            Device.Run("type pin " + pin);

            // The tap returns no text. A 300 ms wait lets the banner appear before the screen is
            // read, and the absence of "progress" shows that no request was started.
            Assert.Equal("", Device.Run("tap loginButton"));
            var screen = Device.Run("wait 300") + Device.Run("screen");

            Assert.StartsWith("LoginActivity", screen);
            Assert.Contains($"textEroor TextView \"{banner}\"", screen);
            Assert.DoesNotContain("progress", screen);
        }
    }
}
