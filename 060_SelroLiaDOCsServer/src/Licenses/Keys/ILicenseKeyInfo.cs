/*
 * Disposable key-reader contract: Initialize takes key ids, server names and a timeout and returns
 * a bool; the other members report license counts, key info and evaluation ticks.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Server.Licenses.Keys
{
	interface ILicenseKeyInfo : IDisposable
	{
		ulong KeyId { get; }

		bool Initialize(long[] keys, string[] servers, int connectionTimeout);
		int GetLicenseCount(ProtectionKeyLicenseID haspLicenseId);

		LicenseKeyInfo GetLicenseKeyInfo();
		long GetEvaluationTicks();
		void ValidateLicense(IEnumerable<LicenseId> licenseIds);
	}
}
