/*
 * Records hardware errors reported by the core service. The constructor subscribes to core events,
 * and each HardwareError event goes to HandleError, which casts the message code and records it.
 * Codes that count as ray errors also record a RayError built from the message value. Both lists
 * are immutable arrays that are replaced under a lock, so readers get a consistent snapshot
 * without locking.
 */
using PelriVel;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace CoreService
{
    public class HardwareErrorManager : IHardwareErrorManager
    {
        private ImmutableArray<CoreHardwareErrorCode> _hardwareErrors = ImmutableArray<CoreHardwareErrorCode>.Empty;
        private ImmutableArray<RayError> _rayErrors = ImmutableArray<RayError>.Empty;

        private readonly ICoreService _coreService;
        private readonly object _lockObject = new object();

        public IReadOnlyList<CoreHardwareErrorCode> HardwareErrors => _hardwareErrors;
        public IReadOnlyList<RayError> RayErrors => _rayErrors;

        public HardwareErrorManager(ICoreService coreService)
        {
            _coreService = coreService ?? throw new ArgumentNullException(nameof(coreService));
            _coreService.CoreEvent += OnCoreEvent;
        }

        private void OnCoreEvent(object sender, CoreEventArgs e)
        {
            if (e.EventType != CoreEventType.HardwareError)
            {
                return;
            }

            HandleError(e.Message);
        }

        public void HandleError(CoreMessage error)
        {
            var errorCode = (CoreHardwareErrorCode)error.Code;
            Logger.Warn($"Set hardware error: {errorCode}");

            lock (_lockObject)
            {
                if (RayError.IsRayError(errorCode))
                {
                    // int.Parse throws if the value is not numeric. That exception leaves
                    // HandleError before the hardware error list is updated, and the lock is
                    // released.
                    var rayError = new RayError(errorCode, int.Parse(error.Value));
                    UpdateError(ref _rayErrors, rayError);
                }
                UpdateError(ref _hardwareErrors, errorCode);
            }
        }

        /// <summary>
        /// Taking the array by ref lets one helper reassign either field. An element that compares
        /// equal replaces the stored one at its first index, keeping its position. Otherwise the
        /// element is appended, so equal entries never accumulate.
        /// </summary>
        private void UpdateError<T>(ref ImmutableArray<T> array, T error)
        {
            if(array.Contains(error))
            {
                var index = array.IndexOf(error);
                array = array.SetItem(index, error);
                return;
            }

            array = array.Add(error);
        }
    }
}
