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
        static string StartApp()
        {
            TestSetup.EnsureServer();
            Device.Start(typeof(expo.Droid.LoginActivity).Assembly);
            return Device.WaitFor("LoginActivity");
        }

        [Fact]
        public void StartRegistersTheServicesAndOpensLogin()
        {
            var screen = StartApp();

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
            StartApp();
            Device.Run("type userName " + name);
            Device.Run("type pin " + pin);

            Assert.Equal("", Device.Run("tap loginButton"));
            var screen = Device.Run("wait 300") + Device.Run("screen");

            Assert.StartsWith("LoginActivity", screen);
            Assert.Contains($"textEroor TextView \"{banner}\"", screen);
            Assert.DoesNotContain("progress", screen);
        }
    }
}
