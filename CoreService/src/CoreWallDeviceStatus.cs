/*
 * Decodes one wall device's raw status, read from JSON through the attributed constructor, into a
 * WallChildDeviceStatus. The lowest four Status bits give the health flags, ErrPIC is filtered
 * into sdcard errors, and ErrEragon is split into critical errors and status words carrying mode,
 * license, sync, engine speed and temperature. The name-only constructor leaves Status at 0 and
 * both lists empty, which convert to all-false flags and no errors.
 */
namespace CoreService
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using PelriVel;
	using Newtonsoft.Json;

	internal class CoreWallDeviceStatus
	{
		public string Name { get; }

		public int Status { get; }

		public string VersionPIC { get; }

		public IReadOnlyList<CoreHardwareErrorCode> ErrEragon { get; }

		public IReadOnlyList<CorePicStatusCode> ErrPIC { get; }

		[JsonConstructor]
		public CoreWallDeviceStatus(string name, int status, string versionPIC,
			IEnumerable<CoreHardwareErrorCode> errEragon, IEnumerable<CorePicStatusCode> errPIC)
		{
			Name = name;
			Status = status;
			VersionPIC = versionPIC;
			ErrEragon = errEragon?.ToList() ?? new List<CoreHardwareErrorCode>() ;
			ErrPIC = errPIC?.ToList() ?? new List<CorePicStatusCode>() ;
		}

		public CoreWallDeviceStatus(string name)
		{
			Name = name;
			VersionPIC = "";
			ErrEragon = Array.Empty<CoreHardwareErrorCode>();
			ErrPIC = Array.Empty<CorePicStatusCode>();
		}

		public WallChildDeviceStatus ToWallDeviceStatus()
		{
			var bitArray = new BitArray(new [] { Status });
			var isScreenWorking = bitArray.Get(0);
			var isPowered = bitArray.Get(1);
			var isEngineWorking = bitArray.Get(2);
			var areSpritesOk = bitArray.Get(3);
			DeviceMode? deviceMode = null;
			var isSyncOk = false;
			bool? isSyncLicenseOk = null;
			bool? isDemoLicenseOk = null;
			bool? isSubscriptionLicenseOk = null;
			int? engineSpeed = null;
			int? temperature = null;

			var sdcardErrors = ErrPIC
				.Where(c =>
				{
					// Remove sdcard format and sdcard not mounted codes
					var byteArray = BitConverter.GetBytes((int) c);
					// Byte index 1 is the second byte BitConverter produces from the code; a code
					// is dropped when that byte is 3 or 2.
					return byteArray[1] != 0b0011 && byteArray[1] != 0b0010;
				})
				.ToList();

			var criticalErrors = ErrEragon
				.Where(c =>
				{
					var bits = new BitArray(new [] { (int) c });
					const int modeMask = 0b1111;
					// Codes with bits 12 to 15 all clear are kept as critical errors; every other
					// code is consumed here and dropped.
					var isReserved = !bits.Get(15) && !bits.Get(14) && !bits.Get(13) && !bits.Get(12);
					if (isReserved)
					{
						return true;
					}

					// Bits 15 and 14 pick the word kind; the outer variables are written inside
					// this lambda and are complete once ToList runs, and with several words of one
					// kind the last wins. For example 0x4000 plus 700 yields engineSpeed 700.
					var isMostSignificantBit = bits.Get(15) && !bits.Get(14);
					var isLeastSignificantBit = !bits.Get(15) && bits.Get(14);
					var isBothMostSignificantBit = bits.Get(15) && bits.Get(14);
					if (isMostSignificantBit)
					{
						deviceMode = (DeviceMode) ((int) c & modeMask);
						isSubscriptionLicenseOk = bits.Get(4);
						isDemoLicenseOk = bits.Get(5);
						isSyncLicenseOk = bits.Get(6);
						isSyncOk = bits.Get(7);
					}
					else if (isLeastSignificantBit)
					{
						engineSpeed = (int) c & 1023;
					}
					else if (isBothMostSignificantBit)
					{
						temperature = (int) c & 1023;
					}
					return false;
				})
				.ToList();

			return new WallChildDeviceStatus(
				Name,
				VersionPIC,
				criticalErrors,
				sdcardErrors,
				isScreenWorking,
				isPowered,
				isEngineWorking,
				areSpritesOk,
				isSyncOk,
				deviceMode,
				isSyncLicenseOk,
				isDemoLicenseOk,
				isSubscriptionLicenseOk,
				engineSpeed,
				temperature);
		}
	}
}
