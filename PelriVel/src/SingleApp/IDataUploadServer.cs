using System;
using PelriVel.Services;

namespace PelriVel.SingleApp
{
    /// <summary>
    /// A TCP server the app uploads media or update packages to.
    /// </summary>
    public interface IDataUploadServer : IService, IInitializable, IDisposable
    {
    }
}
