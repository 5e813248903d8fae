// Stand-in for Xam.Plugin.Connectivity (not served here): IsConnected reads the machine's network state.
using System.Net.NetworkInformation;

namespace Plugin.Connectivity
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }

    public static class CrossConnectivity
    {
        class NetworkConnectivity : IConnectivity
        {
            public bool IsConnected => NetworkInterface.GetIsNetworkAvailable();
        }

        public static IConnectivity Current { get; } = new NetworkConnectivity();
    }
}
