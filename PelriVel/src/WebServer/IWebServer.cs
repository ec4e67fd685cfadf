/*
 * Initialisable, disposable service that exposes an endpoint string and raises RequestReceived
 * with a WebRequest.
 */
using System;
using PelriVel.Services;

namespace PelriVel.WebServer
{
    public interface IWebServer : IService, IInitializable, IDisposable
    {
        string EndPoint { get; }

        event EventHandler<WebRequest> RequestReceived;
    }
}
