/*
 * Immutable snapshot of a wall device's health: identity, bootloader version, optional engine
 * speed and temperature, two error-code lists, per-subsystem ok flags, three license flags and a
 * device mode. It can be built from JSON, from a WallChildDeviceStatus, or as an all-clear status
 * for a serial number. The Has methods turn these fields into individual error checks, several of
 * them suppressed while power is not ok, and AreAnyErrors combines them. Equality and hashing
 * cover every field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace PelriVel.SingleApp
{
    public class WallDeviceStatus : IEquatable<WallDeviceStatus>
    {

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
        public bool IsSyncLicenseOk { get; }
        public bool IsDemoLicenseOk { get; }
        public bool IsSubscriptionLicenseOk { get; }
        public DeviceMode DeviceMode { get; }

        /// <summary>
        /// Used by Newtonsoft.Json for deserialization, which matches parameters to JSON properties
        /// by name; each value is stored as given.
        /// </summary>
        [JsonConstructor]
        public WallDeviceStatus(string serialNumber, string bootloaderVersion, IReadOnlyList<CoreHardwareErrorCode> eragonErrors, IReadOnlyList<CorePicStatusCode> picErrors, bool isComputerOk, bool isStatorOk, bool isEngineOk, bool isPowerOk, bool isSyncOk, DeviceMode deviceMode, bool isSyncLicenseOk, bool isDemoLicenseOk, bool isSubscriptionLicenseOk, int? engineSpeed, int? temperature)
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
        /// All-clear status: empty error lists, every ok and license flag true, Crm mode, and no
        /// engine speed or temperature, so AreAnyErrors returns false.
        /// </summary>
        public WallDeviceStatus(string serialNumber, string bootloaderVersion):this(serialNumber, bootloaderVersion, Array.Empty<CoreHardwareErrorCode>(), Array.Empty<CorePicStatusCode>(), true, true, true, true, true, DeviceMode.Crm, true, true, true, null, null)
        {

        }

        public static WallDeviceStatus FromWallChildDeviceStatus(WallChildDeviceStatus status)
        {
            if (status == null) throw new ArgumentNullException(nameof(status));
            // Nullable fields from the child status collapse. A missing device mode becomes the
            // enum's default value, and a missing license flag becomes false, so an unreported
            // license counts as failed once power is ok.
            return new WallDeviceStatus(status.SerialNumber, status.BootloaderVersion, status.EragonErrors, status.PicErrors, status.IsComputerOk, status.IsStatorOk, status.IsEngineOk, status.IsPowerOk, status.IsSyncOk, status.DeviceMode.GetValueOrDefault(), status.IsSyncLicenseOk ?? false, status.IsDemoLicenseOk ?? false, status.IsSubscriptionLicenseOk ?? false, status.EngineSpeed, status.Temperature);
        }

        public bool IsInBootMode() => PicErrors.Any(e => e == CorePicStatusCode.BootloaderMode);

        /// <summary>
        /// Returns false whenever the stator is not ok, whatever the lists hold. Otherwise it is
        /// true when either list has an entry; one PIC code and no Eragon codes gives 0 + 1 &gt; 0.
        /// </summary>
        public bool HasHardwareErrors()
        {
            if (!IsStatorOk)
            {
                return false;
            }
            return EragonErrors.Count + PicErrors.Count > 0;
        }

        /// <summary>
        /// While power is not ok, the sync check reports no error; the three license checks below
        /// follow the same rule.
        /// </summary>
        public bool HasSyncError()
        {
            if (!IsPowerOk)
            {
                return false;
            }

            return !IsSyncOk;
        }

        public bool HasSyncLicenseError()
        {
            if (!IsPowerOk)
            {
                return false;
            }

            return !IsSyncLicenseOk;
        }

        public bool HasSubscriptionLicenseError()
        {
            if (!IsPowerOk)
            {
                return false;
            }

            return !IsSubscriptionLicenseOk;
        }

        public bool HasDemoLicenseError()
        {
            if (!IsPowerOk)
            {
                return false;
            }

            return !IsDemoLicenseOk;
        }

        /// <summary>
        /// The valid range is 400 to 1000 inclusive: 399 or 1001 is an error, 400 and 1000 are not,
        /// and a missing speed never is.
        /// </summary>
        public bool HasEngineSpeedError()
        {
            if (EngineSpeed == null)
            {
                return false;
            }

            return EngineSpeed < 400 || EngineSpeed > 1000;
        }

        public bool IsAlarmErrorMaster() => PicErrors.Any(e => e == CorePicStatusCode.AlarmErrorMaster);

        /// <summary>
        /// Checks, in order, boot mode, hardware errors, stator, sync, sync license, subscription
        /// license and engine speed, stopping at the first hit. The separate stator check catches
        /// the case that HasHardwareErrors ignores. The demo license, alarm master, computer and
        /// engine flags are not consulted.
        /// </summary>
        public bool AreAnyErrors()
        {
            if (IsInBootMode()) { return true; }
            if (HasHardwareErrors()) { return true; }
            if (!IsStatorOk) { return true; }
            if (HasSyncError()) { return true; }
            if (HasSyncLicenseError()) { return true; }
            if (HasSubscriptionLicenseError()) { return true; }
            if (HasEngineSpeedError()) { return true; }
            return false;
        }

        public virtual bool Equals(WallDeviceStatus other)
        {
            if (ReferenceEquals(null, other)) { return false; }
            if (ReferenceEquals(this, other)) { return true; }

            // Equal only when every field matches: strings and nullable ints by value, both lists
            // through ListEquals, and the flags one by one.
            return SerialNumber == other.SerialNumber
                && BootloaderVersion == other.BootloaderVersion
                && Nullable.Equals(EngineSpeed, other.EngineSpeed)
                && Nullable.Equals(Temperature, other.Temperature)
                && ListEquals(EragonErrors, other.EragonErrors)
                && ListEquals(PicErrors, other.PicErrors)
                && IsComputerOk == other.IsComputerOk
                && IsStatorOk == other.IsStatorOk
                && IsEngineOk == other.IsEngineOk
                && IsPowerOk == other.IsPowerOk
                && IsSyncOk == other.IsSyncOk
                && IsSyncLicenseOk == other.IsSyncLicenseOk
                && IsDemoLicenseOk == other.IsDemoLicenseOk
                && IsSubscriptionLicenseOk == other.IsSubscriptionLicenseOk
                && DeviceMode.Equals(other.DeviceMode);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) { return false; }
            if (ReferenceEquals(this, obj)) { return true; }
            return obj.GetType() == GetType() && Equals((WallDeviceStatus)obj);
        }

        public override int GetHashCode()
        {
            // Folds every field that Equals compares into a chain of multiplying by 397 and XOR,
            // using 0 for a null string or missing number, so equal statuses hash alike.
            var hashCode = SerialNumber?.GetHashCode() ?? 0;
            hashCode = hashCode * 397 ^ (BootloaderVersion?.GetHashCode() ?? 0);
            hashCode = hashCode * 397 ^ (EngineSpeed?.GetHashCode() ?? 0);
            hashCode = hashCode * 397 ^ (Temperature?.GetHashCode() ?? 0);
            hashCode = CombineListHash(hashCode, EragonErrors);
            hashCode = CombineListHash(hashCode, PicErrors);
            hashCode = hashCode * 397 ^ IsComputerOk.GetHashCode();
            hashCode = hashCode * 397 ^ IsStatorOk.GetHashCode();
            hashCode = hashCode * 397 ^ IsEngineOk.GetHashCode();
            hashCode = hashCode * 397 ^ IsPowerOk.GetHashCode();
            hashCode = hashCode * 397 ^ IsSyncOk.GetHashCode();
            hashCode = hashCode * 397 ^ IsSyncLicenseOk.GetHashCode();
            hashCode = hashCode * 397 ^ IsDemoLicenseOk.GetHashCode();
            hashCode = hashCode * 397 ^ IsSubscriptionLicenseOk.GetHashCode();
            hashCode = hashCode * 397 ^ DeviceMode.GetHashCode();
            return hashCode;
        }

        private static bool ListEquals<T>(IReadOnlyList<T> left, IReadOnlyList<T> right)
        {
            // Two null lists are equal, a null list never equals a non-null one, and otherwise
            // items are compared pairwise in order.
            if (left == null || right == null)
            {
                return left == null && right == null;
            }
            return left.SequenceEqual(right);
        }

        private static int CombineListHash<T>(int hashCode, IReadOnlyList<T> items)
        {
            if (items == null)
            {
                // A null list leaves the hash unchanged, the same as an empty list.
                return hashCode;
            }
            foreach (var item in items)
            {
                // Folds in each item's default hash in order, matching the order-sensitive
                // ListEquals.
                hashCode = hashCode * 397 ^ EqualityComparer<T>.Default.GetHashCode(item);
            }
            return hashCode;
        }
    }
}
