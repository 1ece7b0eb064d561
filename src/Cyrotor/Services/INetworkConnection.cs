/*
 * Reports whether a network connection is available, and offers a method to check it.
 */
namespace Cyrotor.Services
{
    public interface INetworkConnection
    {
        bool IsConnected { get; }
        void CheckNetworkConnection();
    }
}
