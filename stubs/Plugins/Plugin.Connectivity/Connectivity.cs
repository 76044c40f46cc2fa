// Stand-in for Plugin.Connectivity (Xam.Plugin.Connectivity): whether this machine is connected (the network state
// that Xamarin.Essentials' Connectivity reports) and whether a host answers on a TCP port.
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;
using Xamarin.Essentials;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new NetworkState();

        sealed class NetworkState : IConnectivity
        {
            public bool IsConnected => Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.Local
                || Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.Internet;

            // The host may be given as an address ("http://server:5080/api/"): its host name is the one tried.
            public async Task<bool> IsRemoteReachable(string host, int port, int msTimeout)
            {
                if (Uri.TryCreate(host, UriKind.Absolute, out var uri) && !string.IsNullOrEmpty(uri.Host)) host = uri.Host;
                try
                {
                    using (var client = new TcpClient())
                    {
                        var connect = client.ConnectAsync(host, port);
                        if (await Task.WhenAny(connect, Task.Delay(msTimeout)).ConfigureAwait(false) != connect) return false;
                        await connect.ConfigureAwait(false);
                        return client.Connected;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
        Task<bool> IsRemoteReachable(string host, int port, int msTimeout);
    }
}
