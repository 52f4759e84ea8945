/*
 * Holds the feature records of a protection key and decides whether the server license and the
 * requested client licenses may be used. The constructor rejects a server license that has expired
 * or whose support ended before this build. ValidateLicense repeats those checks on each call and
 * then checks each requested license. A failure throws a fault that carries a numeric
 * ValidationResult code.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects;

using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.Server.Licenses.Keys;

internal sealed class LicenseKeyFeaturesManager
{
	/// <summary>
	/// The numeric values are sent as text in faults. When a license maps to several key features
	/// and none is Ok, the higher value wins.
	/// </summary>
	private enum ValidationResult
	{
		Ok = -1,
		LicenseNotFound = 0,
		LicenseExpired = 4,
		LicenseMaintenanceExpired = 5,
	}

	private readonly Dictionary<ProtectionKeyLicenseID, FeatureInfo> _features;

	private readonly ProtectionKeyLicenseID _serverLicense;

	public LicenseKeyFeaturesManager(ProtectionKeyLicenseID serverLicense, List<FeatureInfo> features)
	{
		_serverLicense = serverLicense;
		// ToDictionary throws on duplicate feature ids, and indexing by the server license below
		// throws when that feature is missing.
		_features = features.ToDictionary(f => f.Id);

		if (DateTime.Now > _features[_serverLicense].ExpirationDate)
			throw new InvalidOperationException(Strings.Texts.ServerLicenseExpirationError);

		// Support has to outlast the build: a build made after the maintenance expiration date is
		// rejected even while the license itself is still valid.
		if (ProductConfiguration.BuildTime > _features[_serverLicense].MaintenanceExpirationDate)
			throw new InvalidOperationException(Strings.Texts.SupportPeriodExpiredError);
	}

	/// <summary>
	/// The server license's maintenance expiration as ticks, the same date that GetSupportEndDate
	/// returns.
	/// </summary>
	public long GetEvaluationTicks() => _features[_serverLicense].MaintenanceExpirationDate.Ticks;


	public int GetLicenseCount(ProtectionKeyLicenseID haspLicenseId)
	{
		// An unknown license id counts as zero seats.
		if (!_features.TryGetValue(haspLicenseId, out FeatureInfo feature))
			return 0;

		return feature.Seats;
	}

	public DateTime GetSupportEndDate() => _features[_serverLicense].MaintenanceExpirationDate;

	public void ValidateLicense(IEnumerable<LicenseId> licenseIds)
	{
		if (DateTime.Now > _features[_serverLicense].ExpirationDate)
			throw Fault.Build(FaultType.DatabaseError,
				((int)ValidationResult.LicenseExpired).ToString(), _serverLicense.GetLicenseId());

		if (ProductConfiguration.BuildTime > _features[_serverLicense].MaintenanceExpirationDate)
			throw Fault.Build(FaultType.DatabaseError,
				((int)ValidationResult.LicenseMaintenanceExpired).ToString(), _serverLicense.GetLicenseId());

		// An empty sequence passes once the server license checks succeed; otherwise the first
		// failing license throws.
		foreach (LicenseId license in licenseIds)
		{
			ValidationResult result = ValidateLicenseInternal(license);

			if (result != ValidationResult.Ok)
				throw Fault.Build(FaultType.DatabaseError, ((int)result).ToString(), license);
		}
	}

	private ValidationResult ValidateLicenseInternal(LicenseId license)
	{
		ValidationResult[] results = license.GetProtectionKeyLicenseIds()
			.Select(ValidateLicense)
			.ToArray();

		// When a license maps to several key features, one Ok result is enough. Otherwise the
		// highest code is returned: results LicenseNotFound (0) and LicenseExpired (4) give
		// LicenseExpired. A license that maps to no key feature leaves the array empty, and Max
		// then throws InvalidOperationException.
		if (results.Length == 1)
			return results[0];

		if (results.Contains(ValidationResult.Ok))
			return ValidationResult.Ok;

		return results.Max(x => x);
	}

	private ValidationResult ValidateLicense(ProtectionKeyLicenseID requestedLicense)
	{
		if (!_features.TryGetValue(requestedLicense, out FeatureInfo featureInfo))
		{
			// A missing client feature is covered by the server license of the matching edition
			// and suffix: the administrator set by the Standard server, and the developer set by
			// the Professional server. Any other missing id falls back to the
			// hliDOCsServerProfessional18 feature, then to hliDOCsServerProfessional0. If the key
			// holds neither, featureInfo stays null.
			if (requestedLicense == ProtectionKeyLicenseID.hliDOCsSetAdministrator18 &&
				_serverLicense == ProtectionKeyLicenseID.hliDOCsServerStandard18)
				featureInfo = _features[_serverLicense];
			else if (requestedLicense == ProtectionKeyLicenseID.hliDOCsSetDeveloper18 &&
				_serverLicense == ProtectionKeyLicenseID.hliDOCsServerProfessional18)
				featureInfo = _features[_serverLicense];
			else if (requestedLicense == ProtectionKeyLicenseID.hliDOCsSetDeveloper0 &&
				_serverLicense == ProtectionKeyLicenseID.hliDOCsServerProfessional0)
				featureInfo = _features[_serverLicense];
			else if (requestedLicense == ProtectionKeyLicenseID.hliDOCsSetAdministrator0 &&
				_serverLicense == ProtectionKeyLicenseID.hliDOCsServerStandard0)
				featureInfo = _features[_serverLicense];
			else if (_features.TryGetValue(ProtectionKeyLicenseID.hliDOCsServerProfessional18, out featureInfo) == false)
				_features.TryGetValue(ProtectionKeyLicenseID.hliDOCsServerProfessional0, out featureInfo);

		}

		if (featureInfo == null)
			return ValidationResult.LicenseNotFound;

		// Expiry is checked against local time, while maintenance is compared with the product
		// build time rather than the current date.
		if (DateTime.Now > featureInfo.ExpirationDate)
			return ValidationResult.LicenseExpired;

		if (ProductConfiguration.BuildTime > featureInfo.MaintenanceExpirationDate)
			return ValidationResult.LicenseMaintenanceExpired;

		return ValidationResult.Ok;
	}
}
