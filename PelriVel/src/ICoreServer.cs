/*
 * Exposes an Address and Port, Start and Stop calls, the connected Client and an int-keyed request
 * handler, and raises CoreEvent.
 */
using System;
using System.Collections.Immutable;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PelriVel
{
    public interface ICoreServer : IDisposable
    {
        IPAddress Address { get; }

        int Port { get; }
        ICoreClient Client { get; }
        IRequestHandler<int, CoreMessage> RequestHandler { get; }

        void Start();

        void Stop();

        event EventHandler<CoreEventArgs> CoreEvent;
    }
}
