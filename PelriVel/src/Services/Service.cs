/*
 * Base for background services with a lifecycle of Created, Initialized, Running and Stopped.
 * Initialize must run once before Start or Stop. Start sets the state to Running and awaits
 * OnStart; unless RunInterval is TimeSpan.MaxValue, it then launches a thread-pool loop that calls
 * RunMethod and waits RunInterval between passes. Stop calls OnStop and moves the state to
 * Stopped, which ends the loop at its next check.
 */
using System;
using System.Threading.Tasks;

namespace PelriVel.Services
{
    public abstract class Service : IService, IInitializable
    {
        public string Name { get; }
        public TimeSpan RunInterval { get; protected set; }

        public bool IsRunning => State == ServiceState.Running;

        public ServiceState State { get; private set; }

        /// <summary>
        /// Generation counter: each Start that launches a loop takes a new number, and a loop keeps
        /// running only while its number is still current.
        /// </summary>
        private volatile int _cycle;

        protected Service(string name, TimeSpan runInterval)
        {
            Name = name;
            RunInterval = runInterval;
            State = ServiceState.Created;
        }

        public event EventHandler InitializeEvent;

        public virtual async Task Initialize()
        {
            if (State != ServiceState.Created)
            {
                throw new Exception("Service can be initialized only after creation");
            }
            // The state changes and InitializeEvent fires only after OnInitialize completes; if it
            // throws, the service stays Created.
            await OnInitialize().ConfigureAwait(false);
            State = ServiceState.Initialized;
            InitializeEvent?.Invoke(this, EventArgs.Empty);
        }
        protected virtual Task OnInitialize()
        {
            return Task.CompletedTask;
        }

        protected abstract Task RunMethod();

        protected virtual Task OnStart()
        {
            return Task.CompletedTask;
        }

        protected virtual void OnStop() { }

        protected virtual void OnError(Exception ex) { }

        public async Task Start()
        {
            if (State == ServiceState.Created)
            {
                throw new Exception("Service can't be started without initialization");
            }

            if (IsRunning)
            {
                return;
            }

            State = ServiceState.Running;

            await OnStart().ConfigureAwait(false);

            if (RunInterval == TimeSpan.MaxValue)
            {
                return;
            }

            // Start returns without awaiting the loop. After Stop and then Start, an old loop
            // still in its delay sees that its cycle number is no longer current and exits, so
            // only one loop survives.
            var cycle = ++_cycle;
            Task.Run(() => RunCycle(cycle));
        }

        private async Task RunCycle(int cycle)
        {
            while (IsRunning && cycle == _cycle)
            {
                // Exceptions from RunMethod go to OnError and are logged, and the loop carries on
                // with the next pass.
                try
                {
                    await RunMethod().ConfigureAwait(false);
                }
                catch (TimeoutException ex)
                {
                    OnError(ex);
                    Logger.Info($"{Name} service timeout error");
                }
                catch (Exception ex)
                {
                    OnError(ex);
                    Logger.Info(ex, $"{Name} service error");
                }

                await Task.Delay(RunInterval).ConfigureAwait(false);
            }
        }

        public void Stop()
        {
            if (State == ServiceState.Created)
            {
                throw new Exception("Service can't be started without initialization");
            }

            if (!IsRunning)
            {
                return;
            }

            OnStop();

            State = ServiceState.Stopped;
        }
    }
}
