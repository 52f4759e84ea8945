/*
 * Counts and hands out product licenses that are backed by a HASP protection key. Initialize must
 * run first. It reads a key id from the registry and builds the IHaspInfo. When LDK initialization
 * fails and no key id was configured, it falls back to a legacy key object. Acquire creates one
 * ProductUsage per LicenseId on first request, sized from the key's counts, and locks it for a
 * host. Release unlocks what Acquire returned. Every use of _products, and the swap of _haspInfo,
 * happens under a lock on _products.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.Server.Connections.HaspInfo;
using SelroLia.DOCs.Server.DatabaseObjects;

namespace SelroLia.DOCs.Server.Connections
{
	#region Class ConnectionManager

	internal static class ConnectionManager
	{
		#region Constants

		private const string _sharedSettingsKey = @"SOFTWARE\Top Systems\Shared Settings";

		#endregion

		#region Fields

		/// <summary>
		/// One ProductUsage per license, created on first Acquire and kept for the process
		/// lifetime. Its seat limit is fixed at creation, so later changes on the key are not
		/// reflected.
		/// </summary>
		private static readonly Dictionary<LicenseId, ProductUsage> _products = new Dictionary<LicenseId, ProductUsage>();
		private static IHaspInfo _haspInfo;

		#endregion

		#region Methods

		internal static void Initialize()
		{
			// The registry is read outside the lock; only the IHaspInfo construction is
			// serialized.
			long keyId = ReadKeyIdFromRegistry();

			lock (_products)
			{
				_haspInfo = new LdkHaspInfo();
				if (!_haspInfo.Initialize(keyId))
				{
					// With a non-zero key id, a failed LDK initialization leaves the LDK object in
					// place and no fallback is tried.
					if (keyId == 0)
					{
						// На случай, если локальный HASP-ключ в компьютере не установлен, но сервер работает через подключение по сети, то тогда мы должны создать объект для работы с "легаси" ключами
						_haspInfo = new LegacyHaspInfo();
						_haspInfo.Initialize(0);
					}
				}
			}

			// The key id is only written to the system log when a key was actually found.
			if (_haspInfo.KeyId != 0)
			{
				try
				{
					// The Info level is enabled on the systemLog target just for this message, and
					// the finally block turns it off again even if logging throws.
					NLogHelper.SetEventLogTargetSource("systemLog", ApplicationServerService.Config.ServiceName);
					NLogHelper.EnableLogLevel("systemLog", global::NLog.LogLevel.Info);

					ApplicationServerService.NLog.Warn($"При запуске сервера '{ApplicationServerService.Config.ServiceName}' задействован ключ защиты ID {_haspInfo.KeyId}");
				}
				finally
				{
					NLogHelper.DisableLogLevel("systemLog", global::NLog.LogLevel.Info);
				}
			}
		}

		/// <summary>
		/// Sums the license's own count with the bundles that include it. For example, 2 Developer
		/// sets, 1 ServerProfessional and 3 AllInclusive give 6 seats for PluginDevelopmentKit.
		/// </summary>
		private static int GetLicenseCount(LicenseId licenseId)
		{
			HASPLicenseID haspLicenseId = licenseId.GetHASPLicenseId();

			int count = _haspInfo.GetLicenseCount(haspLicenseId);

			if (haspLicenseId == HASPLicenseID.hliDOCsSetDeveloper15)
			{
				count += _haspInfo.GetLicenseCount(HASPLicenseID.hliDOCsServerProfessional15);
			}
			else if (haspLicenseId == HASPLicenseID.hliDOCsSetAdministrator15)
			{
				count += _haspInfo.GetLicenseCount(HASPLicenseID.hliDOCsServerStandard15);
			}

			count += _haspInfo.GetLicenseCount(HASPLicenseID.hliDOCsSetAllInclusive15);

			return count;
		}

		/// <summary>
		/// All-or-nothing. ValidateLicense may throw before anything is locked. A failed Lock
		/// throws NoProductLicense, and the catch unlocks every product already locked for this
		/// host before rethrowing. A license listed twice is locked twice and appears twice in the
		/// result, so Release unlocks it twice.
		/// </summary>
		public static List<IProductUsage> Acquire(Int32 hostId, ICollection<LicenseId> licenseIds)
		{
			lock (_products)
			{
				List<IProductUsage> products = new List<IProductUsage>(licenseIds.Count);

				try
				{
					ulong keyId = 0;

					_haspInfo.ValidateLicense(licenseIds);
					keyId = _haspInfo.KeyId;

					foreach (LicenseId licenseId in licenseIds)
					{
						if (!_products.TryGetValue(licenseId, out ProductUsage product))
						{
							_products.Add(licenseId, product = new ProductUsage(licenseId, GetLicenseCount(licenseId), keyId));
						}

						if (!product.Lock(hostId))
						{
							throw Fault.Build(FaultType.NoProductLicense, 1);
						}

						products.Add(product);
					}
				}
				catch
				{
					foreach (ProductUsage product in products)
					{
						product.Unlock(hostId);
					}

					throw;
				}

				return products;
			}
		}

		/// <summary>
		/// Accepts null. Each item is cast to ProductUsage, so the list must come from Acquire.
		/// </summary>
		public static void Release(Int32 hostId, List<IProductUsage> products)
		{
			lock (_products)
			{
				if (products != null)
				{
					foreach (ProductUsage product in products)
					{
						product.Unlock(hostId);
					}
				}
			}
		}

		/// <summary>
		/// Covers every LicenseId except None. Licenses not yet acquired report the key count as
		/// both total and accessible. Licenses with zero total are left out.
		/// </summary>
		internal static List<AvailableProductLicense> GetAvailableProductLicenses()
		{
			lock (_products)
			{
				List<AvailableProductLicense> infos = new List<AvailableProductLicense>(_products.Count);

				foreach (LicenseId licenseId in Enum.GetValues(typeof(LicenseId)))
				{
					if (licenseId == LicenseId.None)
					{
						continue;
					}

					AvailableProductLicense info = new AvailableProductLicense();
					info.LicenseId = licenseId;

					if (_products.TryGetValue(licenseId, out ProductUsage productUsage))
					{
						info.TotalCount = productUsage.MaxCount;
						info.AccessibleCount = productUsage.GetAccessibleCount();
					}
					else
					{
						info.TotalCount = info.AccessibleCount = GetLicenseCount(licenseId);
					}

					if (info.TotalCount > 0)
					{
						infos.Add(info);
					}
				}

				return infos;
			}
		}

		/// <summary>
		/// Both pass-throughs need Initialize to have run, since _haspInfo is set only there.
		/// </summary>
		internal static LicenseKeyInfo GetLicenseKeyInfo()
		{
			return _haspInfo.GetLicenseKeyInfo();
		}

		internal static long GetEvalutionTicks()
		{
			return _haspInfo.GetEvalutionTicks();
		}

		/// <summary>
		/// Tries the product key under HKLM first, then the shared settings key in HKCU 32-bit,
		/// HKCU 64-bit, HKLM 32-bit and HKLM 64-bit. The first non-zero id wins. Errors count as 0.
		/// </summary>
		private static long ReadKeyIdFromRegistry()
		{
			long keyId = 0;
			try
			{
				using (RegistryKey settingsKey = Registry.LocalMachine.OpenSubKey(ProductConfiguration.LocalMachineRegistryKey, false))
				{
					if (settingsKey != null)
					{
						keyId = ReadKeyId(settingsKey);
					}
				}
			}
			catch { }
			if (keyId == 0)
			{
				keyId = ReadFromSharedSettings(RegistryHive.CurrentUser, RegistryView.Registry32);
			}
			if (keyId == 0)
			{
				keyId = ReadFromSharedSettings(RegistryHive.CurrentUser, RegistryView.Registry64);
			}
			if (keyId == 0)
			{
				keyId = ReadFromSharedSettings(RegistryHive.LocalMachine, RegistryView.Registry32);
			}
			if (keyId == 0)
			{
				keyId = ReadFromSharedSettings(RegistryHive.LocalMachine, RegistryView.Registry64);
			}

			return keyId;
		}

		/// <summary>
		/// Returns 0 when the key is missing or any registry error occurs.
		/// </summary>
		private static long ReadFromSharedSettings(RegistryHive hive, RegistryView view)
		{
			try
			{
				using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view))
				using (RegistryKey settingsKey = baseKey.OpenSubKey(_sharedSettingsKey, false))
				{
					if (settingsKey != null)
					{
						return ReadKeyId(settingsKey);
					}
				}
			}
			catch { }

			return 0;
		}

		/// <summary>
		/// "KeyID" is preferred over "Key ID". The value must be stored as a 64-bit QWORD, because
		/// unboxing any other type to long throws, and the callers' catch blocks turn that into 0.
		/// </summary>
		private static long ReadKeyId(RegistryKey settingsKey)
		{
			object value = settingsKey.GetValue("KeyID") ?? settingsKey.GetValue("Key ID");

			return value == null ? 0 : (long)value;
		}

		#endregion
	}

	#endregion
}
