/*
 * Reads licenses from a key through HaspProxy, where each license is a feature with its own seat
 * count, expiration date and maintenance date. Initialize logs in under one of the server license
 * ids, reads the key id, and loads every feature into a dictionary keyed by feature id. Every
 * other member except KeyId reads that dictionary or the proxy, so each needs a successful
 * Initialize first. Validation checks the server feature's dates, then each requested license,
 * which may be covered by a server or all-inclusive feature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.Server.Properties;

namespace SelroLia.DOCs.Server.Connections.HaspInfo
{
    using Resources = SelroLia.DOCs.Server.Properties.Resources;
    internal class LdkHaspInfo : IHaspInfo
    {
        private const string _vendorCodeLdk = "<LDK_VENDOR_CODE_PLACEHOLDER>";

        /// <summary>
        /// Set by Initialize, and disposed and cleared again when any login or read step fails.
        /// </summary>
        private HaspProxy _hasp;

        private ulong _keyId;

        /// <summary>
        /// Holds hliUndefined until a login succeeds, then the id of the server feature that logged
        /// in; all date checks read that feature.
        /// </summary>
        public HASPLicenseID ServerLicense { get; private set; }

        public ulong KeyId => _keyId;

        /// <summary>
        /// Filled only when key id and feature list were both read; duplicate feature ids would
        /// make ToDictionary throw ArgumentException.
        /// </summary>
        private Dictionary<HASPLicenseID, FeatureInfo> _features;

        public long GetEvalutionTicks()
        {
            // Returns the server feature's maintenance end, not a test-run end.
            return _features[ServerLicense].MaintenanceExpirationDate.Ticks;
        }

        public int GetLicenseCount(HASPLicenseID haspLicenseId)
        {
            FeatureInfo featureInfo;
            // A feature missing from the key counts as zero seats rather than an error.
            if (_features.TryGetValue(haspLicenseId, out featureInfo))
            {
                return featureInfo.Seats;
            }
            return 0;
        }

        public LicenseKeyInfo GetLicenseKeyInfo()
        {
            ulong keyId;
            string serverAddress;
            // Address and id come live from the proxy; the support end comes from the cached
            // server feature.
            _hasp.GetHaspInfo(out serverAddress, out keyId);
            return new LicenseKeyInfo
            {
                HaspID = keyId,
                ServerAddress = serverAddress,
                SupportEndDate = _features[ServerLicense].MaintenanceExpirationDate,
            };
        }

        public bool Initialize(long userDefinedKeyId)
        {
            _hasp = new HaspProxy(userDefinedKeyId);
            string errorMessage;
            bool loginResult = false;

            // Array order sets precedence within each login pass: the first id that logs in
            // becomes ServerLicense and the rest are not tried.
            HASPLicenseID[] serverLicenseIds = new HASPLicenseID[]
            {
                HASPLicenseID.hliDOCsServer15,
                HASPLicenseID.hliDOCsServerStandard15,
                HASPLicenseID.hliDOCsServerProfessional15
            };

            // логин HL-ключ, локально
            foreach (HASPLicenseID haspLicenseId in serverLicenseIds)
            {
                // The hardware key is tried first for all three ids; only if none logs in are the
                // software keys tried.
                loginResult = _hasp.LoginLocalLdk(_vendorCodeLdk, (ushort)haspLicenseId, HaspKeyType.HL, out errorMessage);
                if (loginResult)
                {
                    ServerLicense = haspLicenseId;
                    break;
                }
            }

            // логин SL-ключ, локально
            if (!loginResult)
            {
                foreach (HASPLicenseID haspLicenseId in serverLicenseIds)
                {
                    loginResult = _hasp.LoginLocalLdk(_vendorCodeLdk, (ushort)haspLicenseId, HaspKeyType.SL, out errorMessage);
                    if (loginResult)
                    {
                        ServerLicense = haspLicenseId;
                        break;
                    }
                }
            }

            // логин удалённо
            if (!loginResult && userDefinedKeyId == 0)
            {
                // The remote pass runs only when no particular key was requested, i.e.
                // userDefinedKeyId is 0.
                foreach (HASPLicenseID haspLicenseId in serverLicenseIds)
                {
                    loginResult = _hasp.LoginRemoteLdk(_vendorCodeLdk, (ushort)haspLicenseId, out errorMessage);
                    if (loginResult)
                    {
                        ServerLicense = haspLicenseId;
                        break;
                    }
                }
            }

            if (loginResult)
            {
                // loginResult is reused so that each later step runs only if every earlier one
                // succeeded.
                loginResult = _hasp.GetKeyId(out _keyId);
            }
            if (loginResult)
            {
                List<FeatureInfo> features;
                if (loginResult = _hasp.GetFeatures(_keyId, _vendorCodeLdk, out features))
                {
                    _features = features.ToDictionary(f => f.Id);
                }
            }
            if (!loginResult)
            {
                // Any failure before the dictionary is filled returns false, while date failures
                // below throw instead.
                _hasp.Dispose();
                _hasp = null;
                return false;
            }

            if (DateTime.Now > _features[ServerLicense].ExpirationDate)
            {
                throw new Exception(Resources.ServerLicenseExpirationError);
            }
            // Example: a build time newer than the server feature's maintenance end is rejected
            // even when the license itself has not expired.
            if (ProductConfiguration.BuildTime > _features[ServerLicense].MaintenanceExpirationDate)
            {
                throw new Exception(Resources.SupportPeriodExpiredError);
            }

            return true;
        }

        /// <summary>
        /// Server feature dates are checked before any requested id; the loop stops at the first
        /// failing id and throws a fault carrying the numeric result as a string and that id.
        /// </summary>
        public void ValidateLicense(IEnumerable<SelroLia.DOCs.Data.LicenseId> licenseIds)
        {
            if (DateTime.Now > _features[ServerLicense].ExpirationDate)
            {
                throw Fault.Build(FaultType.DatabaseError, ((int)ValidationResult.LicenseExpired).ToString(), ServerLicense.GetLicenseId());
            }
            if (ProductConfiguration.BuildTime > _features[ServerLicense].MaintenanceExpirationDate)
            {
                throw Fault.Build(FaultType.DatabaseError, ((int)ValidationResult.LicenseMaintenanceExpired).ToString(), ServerLicense.GetLicenseId());
            }

            foreach (var licenseId in licenseIds)
            {
                var result = ValidateLicenseInternal(licenseId);
                if (result != ValidationResult.Ok)
                {
                    throw Fault.Build(FaultType.DatabaseError, ((int)result).ToString(), licenseId);
                }
            }
        }

        private ValidationResult ValidateLicenseInternal(SelroLia.DOCs.Data.LicenseId license)
        {
            FeatureInfo featureInfo = null;

            HASPLicenseID haspLicenseId = license.GetHASPLicenseId();
            // A license absent from the key can be covered by another feature: the Administrator
            // set by a Standard server, the Developer set by a Professional server, and anything
            // else by the all-inclusive set.
            if (!_features.TryGetValue(haspLicenseId, out featureInfo))
            {
                // ищем лицензию сервера
                if (haspLicenseId == HASPLicenseID.hliDOCsSetAdministrator15 && ServerLicense == HASPLicenseID.hliDOCsServerStandard15)
                {
                    featureInfo = _features[ServerLicense];
                }
                else if (haspLicenseId == HASPLicenseID.hliDOCsSetDeveloper15 && ServerLicense == HASPLicenseID.hliDOCsServerProfessional15)
                {
                    featureInfo = _features[ServerLicense];
                }
                else
                {
                    // ищем старую лицензию DOCsSetAllInclusive
                    _features.TryGetValue(HASPLicenseID.hliDOCsSetAllInclusive15, out featureInfo);
                }
            }

            // Reached when neither the license nor its fallback feature exists on the key.
            if (featureInfo == null)
            {
                return ValidationResult.LicenseNotFound;
            }

            if (DateTime.Now > featureInfo.ExpirationDate)
            {
                return ValidationResult.LicenseExpired;
            }
            if (ProductConfiguration.BuildTime > featureInfo.MaintenanceExpirationDate)
            {
                return ValidationResult.LicenseMaintenanceExpired;
            }
            return ValidationResult.Ok;
        }

        /// <summary>
        /// Values are sent as fault codes via their integer text; Ok is -1 so it never matches a
        /// code.
        /// </summary>
        private enum ValidationResult
        {
            Ok = -1,
            LicenseNotFound = 0,
            LicenseExpired = 4,
            LicenseMaintenanceExpired = 5,
        }
    }
}
