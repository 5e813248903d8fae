using System;
using System.Linq;
using Android.Host;
using expo.Services;
using Xunit;

namespace expo.Tests
{
    /// <summary>
    /// Drives the app on the device engine as a person does, against a freshly seeded server
    /// stand-in. Launch is a cold start: the app's broadcast listeners from an earlier launch in
    /// this test process are dropped, as a new process would not have them.
    /// </summary>
    public static class AppDriver
    {
        public static string Launch()
        {
            TestSetup.EnsureServer();
            ExpoServer.Current.Stop();
            ExpoServer.Start(TestSetup.ServerUrl, false);
            GenericDataService.handler = null;
            MessageHub.Current.Unsubscribe();
            Device.Start(typeof(expo.Droid.LoginActivity).Assembly);
            return Device.WaitFor("LoginActivity");
        }

        /// <summary>Types the name and pin, taps Login and waits for the screen to show the text.</summary>
        public static string Login(string name, string pin, string expect)
        {
            Run("type userName " + name, "type pin " + pin, "tap loginButton");
            return Ready(expect);
        }

        /// <summary>Waits until the screen shows the text with no progress dialog over it.</summary>
        public static string Ready(string text)
        {
            var screen = Device.WaitFor(text, 15000);
            for (var end = DateTime.UtcNow.AddSeconds(15); screen.Contains("\nprogress ") && DateTime.UtcNow < end; screen = Device.Run("screen"))
                Device.Run("wait 50");
            Assert.Contains(text, screen);
            Assert.DoesNotContain("\nprogress ", screen);
            return screen;
        }

        /// <summary>Runs the steps with the server stand-in stopped, then starts it again.</summary>
        public static void Offline(Action steps)
        {
            ExpoServer.Current.Stop();
            try { steps(); }
            finally { ExpoServer.Start(TestSetup.ServerUrl, false); }
        }

        /// <summary>Runs the commands in turn and returns all they printed.</summary>
        public static string Run(params string[] commands) => string.Join("\n", commands.Select(Device.Run));
    }
}
