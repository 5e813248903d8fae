using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace expo.Tests
{
    /// <summary>
    /// Points the app at a server stand-in on a free loopback port and the device data at a fresh
    /// folder, before anything reads Constants; starts that server once for the whole run.
    /// </summary>
    public static class TestSetup
    {
        public static int Port;
        public static string DataFolder;
        static object server;

        [ModuleInitializer]
        internal static void Init()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            DataFolder = Path.Combine(Path.GetTempPath(), "expo-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("EXPO_API_URL", "http://127.0.0.1:" + Port + "/api/");
            Environment.SetEnvironmentVariable("EXPO_DEVICE_DATA", DataFolder);
        }

        public static string ServerUrl => "http://127.0.0.1:" + Port;

        public static void EnsureServer()
        {
            lock (typeof(TestSetup))
            {
                if (server == null) server = ExpoServer.Start(ServerUrl, false);
            }
        }
    }
}
