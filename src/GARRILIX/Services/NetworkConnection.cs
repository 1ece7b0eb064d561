using System.Net.NetworkInformation;
using Cyrotor.Services;

namespace GARRILIX.Services
{
    /// <summary>
    /// Whether the device has a network interface up, as the platform reports it.
    /// </summary>
    public class NetworkConnection : INetworkConnection
    {
        public bool IsConnected { get; private set; }

        public void CheckNetworkConnection()
        {
            IsConnected = NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
