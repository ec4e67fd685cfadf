using System;
using PelriVel.Services;

namespace PelriVel.SingleApp
{
    /// <summary>
    /// The app API service: its web server and the media and update upload servers.
    /// </summary>
    public interface IAppService : IService, IInitializable, IDisposable
    {
    }
}
