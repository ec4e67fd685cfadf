using Newtonsoft.Json;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;

namespace PelriVel
{
    /// <summary>
    /// Nullable members are unknown when null; the error checks treat unknown as no error.
    /// </summary>
    [Equals]
    public class WallChildDeviceStatus : IEquatable<WallChildDeviceStatus>
    {
        private const int _minCorrectEngineSpeed = 400;
        private const int _maxCorrectEngineSpeed = 1000;

        public string SerialNumber { get; }
        public string BootloaderVersion { get; }
        public int? EngineSpeed { get; }
        public int? Temperature { get; }
        public IReadOnlyList<CoreHardwareErrorCode> EragonErrors { get; }
        public IReadOnlyList<CorePicStatusCode> PicErrors { get; }

        public bool IsComputerOk { get; }
        public bool IsStatorOk { get; }
        public bool IsEngineOk { get; }
        public bool IsPowerOk { get; }
        public bool IsSyncOk { get; }
        public bool? IsSyncLicenseOk { get; }
        public bool? IsDemoLicenseOk { get; }
        public bool? IsSubscriptionLicenseOk { get; }

        public DeviceMode? DeviceMode { get; }

        [JsonConstructor]
        public WallChildDeviceStatus(
            string serialNumber,
            string bootloaderVersion,
            IReadOnlyList<CoreHardwareErrorCode> eragonErrors,
            IReadOnlyList<CorePicStatusCode> picErrors,
            bool isComputerOk,
            bool isStatorOk,
            bool isEngineOk,
            bool isPowerOk,
            bool isSyncOk,
            DeviceMode? deviceMode,
            bool? isSyncLicenseOk,
            bool? isDemoLicenseOk,
            bool? isSubscriptionLicenseOk,
            int? engineSpeed,
            int? temperature)
        {
            SerialNumber = serialNumber;
            BootloaderVersion = bootloaderVersion;
            EragonErrors = eragonErrors;
            PicErrors = picErrors;

            IsComputerOk = isComputerOk;
            IsStatorOk = isStatorOk;
            IsEngineOk = isEngineOk;
            IsPowerOk = isPowerOk;
            IsSyncOk = isSyncOk;
            DeviceMode = deviceMode;
            IsSyncLicenseOk = isSyncLicenseOk;
            IsDemoLicenseOk = isDemoLicenseOk;
            IsSubscriptionLicenseOk = isSubscriptionLicenseOk;
            EngineSpeed = engineSpeed;
            Temperature = temperature;
        }

        /// <summary>
        /// A new device starts with no errors, every subsystem OK, Crm mode, all licences OK, and
        /// no speed or temperature reading.
        /// </summary>
        public WallChildDeviceStatus(string serialNumber, string bootloaderVersion)
            : this(
                  serialNumber,
                  bootloaderVersion,
                  Array.Empty<CoreHardwareErrorCode>(),
                  Array.Empty<CorePicStatusCode>(),
                  true,
                  true,
                  true,
                  true,
                  true,
                  PelriVel.DeviceMode.Crm,
                  true,
                  true,
                  true,
                  null,
                  null)

        { }

        /// <summary>
        /// A null argument keeps the current value, so With cannot set a nullable field back to
        /// null.
        /// </summary>
        public WallChildDeviceStatus With(
            string? newSerialNumber = null,
            string? newBootloaderVersion = null,
            IReadOnlyList<CoreHardwareErrorCode>? newEragonErrors = null,
            IReadOnlyList<CorePicStatusCode>? newPicErrors = null,
            bool? newIsComputerOk = null,
            bool? newIsStatorOk = null,
            bool? newIsEngineOk = null,
            bool? newIsPowerOk = null,
            bool? newIsSyncOk = null,
            DeviceMode? newDeviceMode = null,
            bool? newIsSyncLicenseOk = null,
            bool? newIsDemoLicenseOk = null,
            bool? newIsSubscriptionLicenseOk = null,
            int? newEngineSpeed = null,
            int? newTemperature = null)
        {
            return new WallChildDeviceStatus(
                newSerialNumber ?? SerialNumber,
                newBootloaderVersion ?? BootloaderVersion,
                newEragonErrors ?? EragonErrors,
                newPicErrors ?? PicErrors,
                newIsComputerOk ?? IsComputerOk,
                newIsStatorOk ?? IsStatorOk,
                newIsEngineOk ?? IsEngineOk,
                newIsPowerOk ?? IsPowerOk,
                newIsSyncOk ?? IsSyncOk,
                newDeviceMode ?? DeviceMode,
                newIsSyncLicenseOk ?? IsSyncLicenseOk,
                newIsDemoLicenseOk ?? IsDemoLicenseOk,
                newIsSubscriptionLicenseOk ?? IsSubscriptionLicenseOk,
                newEngineSpeed ?? EngineSpeed,
                newTemperature ?? Temperature);
        }

        public bool IsInBootMode() => PicErrors.Any(e => e == CorePicStatusCode.BootloaderMode);

        public bool HasHardwareErrors()
        {
            // A failed stator returns false here; AreAnyErrors reports it through its own check.
            if (!IsStatorOk)
            {
                return false;
            }

            return EragonErrors.Count + PicErrors.Count > 0;
        }

        public bool HasSyncError()
        {
            // Sync is only judged while power is OK; without power, a lost sync is not counted as
            // an error.
            if (!IsPowerOk)
            {
                return false;
            }

            return !IsSyncOk;
        }

        public bool HasSyncLicenseError()
        {
            // A null licence flag means unknown and is not counted as an error, nor is anything
            // while power is off.
            if (!IsPowerOk || !IsSyncLicenseOk.HasValue)
            {
                return false;
            }

            return !IsSyncLicenseOk.Value;
        }

        public bool HasSubscriptionLicenseError()
        {
            if (!IsPowerOk || !IsSubscriptionLicenseOk.HasValue)
            {
                return false;
            }

            return !IsSubscriptionLicenseOk.Value;
        }

        public bool HasDemoLicenseError()
        {
            if (!IsPowerOk || !IsDemoLicenseOk.HasValue)
            {
                return false;
            }

            return !IsDemoLicenseOk.Value;
        }

        /// <summary>
        /// Speeds from 400 to 1000 inclusive pass: 399 and 1001 are errors, and a missing reading
        /// is not.
        /// </summary>
        public bool HasEngineSpeedError()
        {
            if (!EngineSpeed.HasValue)
            {
                return false;
            }

            return EngineSpeed < _minCorrectEngineSpeed
                || EngineSpeed > _maxCorrectEngineSpeed;
        }

        public bool IsEmergencyStopMaster()
        {
            return PicErrors.Any(e => e == CorePicStatusCode.AlarmErrorMaster);
        }

        /// <summary>
        /// The demo licence and emergency stop are not part of this check.
        /// </summary>
        public bool AreAnyErrors()
        {
            if (IsInBootMode())
            {
                return true;
            }
            if (HasHardwareErrors())
            {
                return true;
            }
            if (!IsStatorOk)
            {
                return true;
            }
            if (HasSyncError())
            {
                return true;
            }
            if (HasSyncLicenseError())
            {
                return true;
            }
            if (HasSubscriptionLicenseError())
            {
                return true;
            }
            if (HasEngineSpeedError())
            {
                return true;
            }

            return false;
        }

        public WallChildDeviceStatus Update(WallChildDeviceStatus newStatus)
        {
            if (newStatus == null)
            {
                throw new ArgumentNullException(nameof(newStatus));
            }

            // Only updates for the same device can be merged; a different serial number throws.
            if (SerialNumber != newStatus.SerialNumber)
            {
                throw new ArgumentException($"Serial number should be the same for status update");
            }

            // If computer is off but monitoring body is powered 
            if (!newStatus.IsComputerOk && newStatus.IsPowerOk)
            {
                // The computer reports sync, so while it is off the last known sync state is kept.
                newStatus = newStatus.With(newIsSyncOk: IsSyncOk);
            }

            // Computer is ok but stator is not
            if (newStatus.IsComputerOk && !newStatus.IsStatorOk)
            {
                // The other checks exit early when the stator or power is bad, so these flags are
                // forced to OK; this branch also skips every later rule.
                return newStatus.With(newIsStatorOk: true, newIsEngineOk: true, newIsPowerOk: true);
            }

            // Everything is off: keep last known mode and licenses
            if (!newStatus.IsComputerOk && !newStatus.IsStatorOk)
            {
                // Nothing can report mode or licences while everything is off, so the fresh
                // unknown values are replaced with the last known ones.
                return newStatus.With(
                    newDeviceMode: DeviceMode,
                    newIsSyncLicenseOk: IsSyncLicenseOk,
                    newIsDemoLicenseOk: IsDemoLicenseOk,
                    newIsSubscriptionLicenseOk: IsSubscriptionLicenseOk);
            }

            return newStatus;
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        static bool EqualsInternal(WallChildDeviceStatus left, WallChildDeviceStatus right)
        {
            if (!Equals(left.SerialNumber, right.SerialNumber)) return false;
            if (!Equals(left.BootloaderVersion, right.BootloaderVersion)) return false;
            if (!Equals(left.EngineSpeed, right.EngineSpeed)) return false;
            if (!Equals(left.Temperature, right.Temperature)) return false;
            if (left.EragonErrors == null
                    ? right.EragonErrors != null
                    : right.EragonErrors == null || !left.EragonErrors.SequenceEqual(right.EragonErrors)) return false;
            if (left.PicErrors == null
                    ? right.PicErrors != null
                    : right.PicErrors == null || !left.PicErrors.SequenceEqual(right.PicErrors)) return false;
            if (!Equals(left.IsComputerOk, right.IsComputerOk)) return false;
            if (!Equals(left.IsStatorOk, right.IsStatorOk)) return false;
            if (!Equals(left.IsEngineOk, right.IsEngineOk)) return false;
            if (!Equals(left.IsPowerOk, right.IsPowerOk)) return false;
            if (!Equals(left.IsSyncOk, right.IsSyncOk)) return false;
            if (!Equals(left.IsSyncLicenseOk, right.IsSyncLicenseOk)) return false;
            if (!Equals(left.IsDemoLicenseOk, right.IsDemoLicenseOk)) return false;
            if (!Equals(left.IsSubscriptionLicenseOk, right.IsSubscriptionLicenseOk)) return false;
            if (!Equals(left.DeviceMode, right.DeviceMode)) return false;
            return true;
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public bool Equals(WallChildDeviceStatus other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return EqualsInternal(this, other);
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.GetType() == GetType() && EqualsInternal(this, (WallChildDeviceStatus)obj);
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 0;
                hash = (hash * 397) ^ (SerialNumber?.GetHashCode() ?? 0);
                hash = (hash * 397) ^ (BootloaderVersion?.GetHashCode() ?? 0);
                hash = (hash * 397) ^ (EngineSpeed?.GetHashCode() ?? 0);
                hash = (hash * 397) ^ (Temperature?.GetHashCode() ?? 0);
                if (EragonErrors != null)
                {
                    foreach (var item in EragonErrors)
                    {
                        hash = (hash * 397) ^ item.GetHashCode();
                    }
                }
                if (PicErrors != null)
                {
                    foreach (var item in PicErrors)
                    {
                        hash = (hash * 397) ^ item.GetHashCode();
                    }
                }
                hash = (hash * 397) ^ this.IsComputerOk.GetHashCode();
                hash = (hash * 397) ^ this.IsStatorOk.GetHashCode();
                hash = (hash * 397) ^ this.IsEngineOk.GetHashCode();
                hash = (hash * 397) ^ this.IsPowerOk.GetHashCode();
                hash = (hash * 397) ^ this.IsSyncOk.GetHashCode();
                hash = (hash * 397) ^ (IsSyncLicenseOk?.GetHashCode() ?? 0);
                hash = (hash * 397) ^ (IsDemoLicenseOk?.GetHashCode() ?? 0);
                hash = (hash * 397) ^ (IsSubscriptionLicenseOk?.GetHashCode() ?? 0);
                hash = (hash * 397) ^ (DeviceMode?.GetHashCode() ?? 0);
                return hash;
            }
        }
    }
}
