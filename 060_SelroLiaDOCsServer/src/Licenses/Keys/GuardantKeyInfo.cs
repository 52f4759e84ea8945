/*
 * Logs in to a Guardant protection key through the grdlic API and reads which application licenses
 * it grants. Initialize tries each requested key id, locally when no servers are given and
 * otherwise against the listed servers. Each attempt probes the server feature ids from
 * LicenseIdExtensions.ServerLicenses until one login succeeds. It then reads the license id and
 * host from that feature's JSON info and asks the host for the full license list. Each recognised
 * feature becomes a FeatureInfo, and the list fills a LicenseKeyFeaturesManager and a
 * LicenseKeyInfo that the public getters delegate to. The logged-in feature is kept until Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using grdlic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.NLog.Extensions;
using static grdlic.GrdlicApi;

namespace SelroLia.DOCs.Server.Licenses.Keys
{
	/// <summary>
	/// The ILicenseKeyInfo members are usable only after Initialize has returned true, because
	/// until then the manager and key info fields are null.
	/// </summary>
	sealed class GuardantKeyInfo : ILicenseKeyInfo, IDisposable
    {
		/// <summary>
		/// Cast to int and written as "remoteMode" in both the login request and the license-info
		/// request.
		/// </summary>
		enum RemoteMode
		{
			Local = 1, // LOCAL_ONLY
			Remote = 2, // REMOTE_ALLOWED
			All = 3, // REMOTE_AND_LOCAL
		}

		/// <summary>
		/// Shared by every Feature.Login and GrdGetLicenseInfo call in this class.
		/// </summary>
		private static readonly VendorCodes _vendorCodes = new VendorCodes(0u, 0u, 0u);

		public ulong KeyId { get; private set; }
        /// <summary>
        /// Set only by a successful Initialize; GetLicenseCount, GetEvaluationTicks and
        /// ValidateLicense all delegate to it.
        /// </summary>
        private LicenseKeyFeaturesManager _features;
        private LicenseKeyInfo _keyInfo;
        /// <summary>
        /// The feature whose login succeeded; it stays logged in until Dispose calls Logout.
        /// </summary>
        private Feature _lockedFeature;

        /// <summary>
        /// Returns true only when a login succeeds, the feature info holds a license id, and the
        /// license host reports at least one recognised feature. After a successful login, every
        /// later failure logs the feature out before returning false. connectionTimeout reaches
        /// only the login request.
        /// </summary>
        public bool Initialize(long[] keys, string[] servers, int connectionTimeout)
        {
			RemoteMode remoteMode = default;
            var status = (Status?)null;
			Feature feature = null;
			var haspLicenseId = ProtectionKeyLicenseID.hliUndefined;

			// Status is not reset per key. With servers given, once one key logs in, the remote
			// branch is skipped for every remaining key and that key's result stays. Without
			// servers, the local attempt runs for every key, and the last key's outcome is what
			// remains.
			foreach (var userDefinedKeyId in keys)
			{
				// Пробуем подключиться без указанного сервера лицензий (ключа). Если есть локальный ключ, то используем его.
				if (servers == null || servers.Length == 0)
				{
					remoteMode = RemoteMode.Local;
					(status, feature, haspLicenseId) = LoginGuardantKey(userDefinedKeyId, remoteMode, Array.Empty<string>(), connectionTimeout);
				}

				// Пробуем подключиться к указанным серверам.
				if (status is null || status != Status.Success || feature is null)
				{
					// This also runs when an empty server array was given and the local login
					// failed; GetLoginRequest then leaves out controlCenter.
					remoteMode = RemoteMode.Remote;
					(status, feature, haspLicenseId) = LoginGuardantKey(userDefinedKeyId, remoteMode, servers, connectionTimeout);
				}
			}

			// An empty keys array leaves status null, so that case also ends here with false.
			if (status is null || status != Status.Success || feature is null)
            {
                return false;
            }

            // Получаем информацию о подключении
            string featureInfo;
            // featureInfo is a JSON text; licenseInfo.licenseId and lm.hostIp are read from it
            // below.
            status = feature.GetInfo(out featureInfo);

            if (status is null || status != Status.Success)
            {
                NLogHelper.Log.Warn("Guardant feature info not found. Status: " + status.Value.EnumToString());
                feature.Logout();
                return false;
            }

            var featureInfoNode = JsonNode.Parse(featureInfo);
            // The id is read as an int and reinterpreted as a uint, so a stored -1 becomes
            // 4294967295 rather than failing. A missing path yields null.
            var licenseId = (ulong?)(uint?)featureInfoNode["licenseInfo"]?["licenseId"]?.GetValue<int>();
            if (licenseId is null)
            {
                NLogHelper.Log.Warn("Guardant licenseId not found in response");
                feature.Logout();
                return false;
            }

            // Null when "lm" is absent; the value is then used as the only host in the feature
            // query.
            var licenseHostIp = featureInfoNode["lm"]?["hostIp"].GetValue<string>();
                        
            KeyId = licenseId.Value;

            // Queries with the mode of the attempt that succeeded and the host that answered it.
            var features = GetAvailableFeatures(licenseId.Value, remoteMode, licenseHostIp);
			if (features.IsNullOrEmpty())
			{
				feature.Logout();
				return false;
			}

            // haspLicenseId is the server feature id that logged in.
            _features = new LicenseKeyFeaturesManager(haspLicenseId, features);
            // HaspID takes the license id read back from the key, not the id passed in keys.
            _keyInfo = new LicenseKeyInfo { HaspID = KeyId, ServerAddress = licenseHostIp, SupportEndDate = _features.GetSupportEndDate() };
            _lockedFeature = feature;

            return true;
        }

		public int GetLicenseCount(ProtectionKeyLicenseID haspLicenseId)
		{
            return _features.GetLicenseCount(haspLicenseId);
		}

        public LicenseKeyInfo GetLicenseKeyInfo()
        {
            return _keyInfo;
        }

		public long GetEvaluationTicks()
		{
            return _features.GetEvaluationTicks();
		}

        public void ValidateLicense(IEnumerable<LicenseId> licenseIds)
        {
            _features.ValidateLicense(licenseIds);
        }

        /// <summary>
        /// Builds the login JSON by string interpolation. Example: key 5, Remote, servers ["a","b"]
        /// and timeout 3000 give licenseId 5 and remoteMode 2, plus a controlCenter whose hostName
        /// is ["a","b"], with broadcast search off and connectionTimeout 3000.
        /// </summary>
        private static string GetLoginRequest(ulong keyId, RemoteMode remoteMode, string[] servers, int connectionTimeout)
        {
            var request = new StringBuilder();
            request.AppendLine(
                $@"{{
    ""licenseId"": {keyId},
    ""remoteMode"": {(int)remoteMode}");
            
            // The leading comma continues the object because the first block ends without one.
            // Server names are wrapped in quotes as given, with no escaping.
            if (remoteMode == RemoteMode.Remote && servers.Length > 0)
            {
                request.AppendLine(
                    $@",""controlCenter"":
{{
    ""hostName"": [{String.Join(",", servers.Select(x => "\"" + x + "\""))}],
    ""broadcastSearch"": false,
    ""connectionTimeout"": {connectionTimeout}
}}");
            }

            request.AppendLine("}");

            return request.ToString();
        }

		/// <summary>
		/// Always includes controlCenter, with licenseHostIp as the only host; a null host
		/// interpolates as an empty string inside the quotes.
		/// </summary>
		private static string GetAvailableFeaturesRequest(ulong keyId, RemoteMode remoteMode, string licenseHostIp)
		{
			return
$@"{{
    ""licenseId"": {keyId},
    ""remoteMode"": {(int)remoteMode},
    ""controlCenter"":
    {{
       ""hostName"": [ ""{licenseHostIp}"" ],
       ""broadcastSearch"": false
    }}
}}";
		}

		/// <summary>
		/// Returns the first successful login as status, feature and the server id that succeeded.
		/// If none succeeds, it returns a null status, a null feature and the default id.
		/// </summary>
		private static (Status? status, Feature feature, ProtectionKeyLicenseID haspLicenseId) LoginGuardantKey
                                        (long userDefinedKeyId, RemoteMode remoteMode, string[] servers, int connectionTimeout)
        {
            var serverLicenses = LicenseIdExtensions.ServerLicenses;
            // The key id is cast to uint; in the default unchecked context only the low 32 bits
            // survive, so 4294967297 becomes 1.
            var loginRequest = GetLoginRequest((uint)userDefinedKeyId, remoteMode, servers, connectionTimeout);
            // ServerLicenses order decides which server id is used when the key holds several, and
            // a new Feature is created for each attempt.
            foreach (var haspLicenseId in serverLicenses)
            {
                var feature = new Feature((uint)haspLicenseId);
                var status = feature.Login(_vendorCodes, loginRequest);
                if (status == Status.Success)
                {
                    return (status, feature, haspLicenseId);
                }
            }
            return (null, null, default);
        }

		/// <summary>
		/// Collects every feature of every product of every license from the host. It returns null
		/// when the query fails or when no licenses or no features are found, so callers must
		/// handle null as well as an empty list.
		/// </summary>
		private static List<FeatureInfo> GetAvailableFeatures(ulong keyId, RemoteMode remoteMode, string licenseHostIp)
		{
			var request = GetAvailableFeaturesRequest(keyId, remoteMode, licenseHostIp);
			Status lastStatus;
			if ((lastStatus = GrdGetLicenseInfo(request, _vendorCodes, out var licenseInfoString)) != Status.Success)
			{
				NLogHelper.Log.Warn("Unable to parse AvailableFeaturesRequest: Guardant license info not found. Status: " + lastStatus.EnumToString());
				return null;
			}

			var licenseInfo = JsonNode.Parse(licenseInfoString);
			var licenses = licenseInfo["licenses"]?.AsArray();
			if (licenses.IsNullOrEmpty())
			{
				NLogHelper.Log.Warn("Unable to parse AvailableFeaturesRequest: licenses not found");
				return null;
			}

			// Walks licenses[].licenseInfo.products[].features[]; entries lacking either array are
			// skipped rather than failing.
			var features = licenses
                .Select(lic => lic["licenseInfo"]?["products"]?.AsArray())
                .Where(prodArr => prodArr != null)
                .SelectMany(prodArr => prodArr.ToArray())
                .Select(prod => prod["features"]?.AsArray())
                .Where(featArr => featArr != null)
                .SelectMany(featArr => featArr.ToArray())
                .ToArray();

            if (features.IsNullOrEmpty())
            {
                NLogHelper.Log.Warn("Unable to parse AvailableFeaturesRequest: features not found");
                return null;
            }

			var featureInfos = new List<FeatureInfo>();
            
            foreach (var feature in features)
            {
                // A missing number becomes 0, which the next check drops along with numbers the
                // enum does not define.
                ushort code = feature["number"]?.GetValue<ushort>() ?? 0;
                if (Enum.IsDefined(typeof(ProtectionKeyLicenseID), code) && code != 0)
                {
                    // A remoteMode of 1 counts as one line. Otherwise maxConcurrentResource is
                    // used, e.g. 25 gives 25 lines; if that is absent, 0 lines.
                    int lineCount = feature["remoteMode"]?.GetValue<int>() == 1
                        ? 1
                        : feature["maxConcurrentResource"]?.GetValue<int>() ?? 0;

                    var expirationDate = GetExpirationDate(feature);
                    featureInfos.Add(new FeatureInfo((ProtectionKeyLicenseID)code, lineCount, expirationDate));
                }
            }
            // Second pass: a feature numbered N+20000 carries the maintenance expiry for feature
            // N. For example, the entry numbered 20150 sets MaintenanceExpirationDate on feature
            // 150, and Find picks the first such FeatureInfo.
            foreach (var featureMaintanance in features)
            {
                ushort code = featureMaintanance["number"]?.GetValue<ushort>() ?? 0;
                ushort maintenanceFeatureId = code;
                var feature = featureInfos.Find(f => (ushort)f.Id + 20000 == maintenanceFeatureId);
                if (feature != null)
                {
                    feature.MaintenanceExpirationDate = GetExpirationDate(featureMaintanance);
                }
            }

            return featureInfos;
        }

        /// <summary>
        /// A missing or zero validUpToDate means no expiry, which is returned as DateTime.MaxValue.
        /// </summary>
        private static DateTime GetExpirationDate(JsonNode keyFeature)
        {
            // validUpToDate - "unix time" Epoch. Means seconds starting 1970.01.01 00:00 UTC
            var seconds = keyFeature["validUpToDate"]?.GetValue<long>() ?? 0;

            if (seconds == 0)
            {
                return DateTime.MaxValue;
            }

            // The result has DateTimeKind.Unspecified although the seconds count from the UTC
            // epoch; 86400 gives one day past the epoch start.
            return new DateTime(1970, 1, 1).AddSeconds(seconds);
        }

        /// <summary>
        /// Does nothing when Initialize never succeeded, since _lockedFeature is then null.
        /// </summary>
        public void Dispose()
        {
            _lockedFeature?.Logout();
        }
    }
}
