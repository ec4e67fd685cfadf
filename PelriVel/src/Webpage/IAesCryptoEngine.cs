/*
 * Disposable crypto engine that also exposes its AesConfig.
 */
using System;

namespace PelriVel.Webpage
{
    public interface IAesCryptoEngine : ICryptoEngine, IDisposable
    {
        AesConfig Config { get; }
    }
}
