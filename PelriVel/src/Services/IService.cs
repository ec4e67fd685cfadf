/*
 * Defines service lifecycle states and a named initializable service. The service starts
 * asynchronously, stops, reports its running state and raises InitializeEvent.
 */
using System;
using System.Threading.Tasks;

namespace PelriVel.Services
{
    public enum ServiceState
    {
        Created,
        Initialized,
        Running,
        Stopped
    }

    public interface IService : IInitializable
    {
        string Name { get; }

        bool IsRunning { get; }

        ServiceState State { get; }

        Task Start();

        void Stop();

        event EventHandler InitializeEvent;
    }
}
