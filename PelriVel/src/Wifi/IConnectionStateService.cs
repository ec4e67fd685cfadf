/*
 * Reports network reachability. The cached value can be read at once, the current state is fetched
 * asynchronously, and an event announces changes. The service is also initializable.
 */
using System;
using System.Threading.Tasks;
using PelriVel.Services;

namespace PelriVel.Wifi
{
    public interface IConnectionStateService : IInitializable
    {
        NetworkConnectionState CachedConnectionState { get; }
        Task<NetworkConnectionState> GetCurrentConnectionState();
        event EventHandler<NetworkConnectionState> ConnectionStateChanged;
    }

    /// <summary>
    /// Ok is 0 and each failure uses a distinct code from 4002 upward, so a cast to int can be
    /// passed on as a status number.
    /// </summary>
    public enum NetworkConnectionState
    {
        Ok = 0,
        NoNetwork = 4002,
        NoPlatform = 4003,
        NoInternet = 4004
    }
}
