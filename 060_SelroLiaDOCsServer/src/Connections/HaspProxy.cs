/*
 * Wraps one HASP session for the server. A session is opened by a classic login (program number)
 * or an LDK login (feature id plus an XML scope), either local or remote. Read, GetKeyId and
 * GetHaspInfo need a successful login, because every failed login sets _hasp to null. GetFeatures
 * uses the static Hasp.GetInfo and needs no session. Remote logins and remote reads retry up to
 * remoteRetryCount times. Logout, Dispose and the finalizer all end the session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Aladdin.HASP;

namespace SelroLia.DOCs.Server.Connections
{
	#region Class HaspProxy

	internal sealed class HaspProxy : IDisposable
	{
		#region Constants

		/// <summary>
		/// Used for remote logins and for reads after LoginRemote. Local logins try once.
		/// </summary>
		private const int remoteRetryCount = 10;

		#endregion

		#region Construction

		public HaspProxy()
		{
		}

		/// <summary>
		/// A non-zero id is inserted into both LDK scopes as a hasp id element, which limits login
		/// to that key.
		/// </summary>
		public HaspProxy(long userDefinedKeyId)
		{
			_userDefinedKeyId = userDefinedKeyId;
		}

		/// <summary>
		/// Ends the session if Dispose was never called.
		/// </summary>
		~HaspProxy()
		{
			Logout();
		}

		#endregion

		#region Fields

		/// <summary>
		/// Set only by LoginRemote. LDK logins leave it unchanged, and Read uses it to pick the
		/// retry count.
		/// </summary>
		private bool _remote;
		private Hasp _hasp;
		private long _userDefinedKeyId; //Идентификатор ключа, который можно задать при создании экземпляра класса

		#endregion

		#region Dispose

		public void Dispose()
		{
			Logout();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Closes any previous session first. NotRemote with IgnoreTS limits the search to local
		/// keys. stateName gets the status text for diagnostics.
		/// </summary>
		internal bool LoginLocal(string vendorCode, out string stateName)
		{
			Logout();

			HaspFeature feature = HaspFeature.ProgNumDefault;
			feature.SetOptions(FeatureOptions.NotRemote | FeatureOptions.IgnoreTS, 0);
			_hasp = new Hasp(feature);
			HaspStatus status = _hasp.Login(vendorCode);

			stateName = status.ToString();
			if (status == HaspStatus.StatusOk)
			{
				_remote = false;

				return true;
			}
			else
			{
				_hasp = null;

				return false;
			}
		}

		/// <summary>
		/// NotLocal limits the login to network license managers. stateName holds the status from
		/// the last attempt.
		/// </summary>
		internal bool LoginRemote(string vendorCode, int number, out string stateName)
		{
			stateName = string.Empty;

			HaspFeature feature = HaspFeature.FromProgNum(number);
			feature.SetOptions(FeatureOptions.NotLocal | FeatureOptions.IgnoreTS, 0);
			_hasp = new Hasp(feature);

			for (int i = 0; i < remoteRetryCount; i++)
			{
				HaspStatus status = _hasp.Login(vendorCode);

				stateName = status.ToString();
				if (status == HaspStatus.StatusOk)
				{
					_remote = true;

					return true;
				}
			}

			_hasp = null;

			return false;
		}

		/// <summary>
		/// Reads length bytes from offset in the license or main memory file. It returns null if
		/// every attempt fails.
		/// </summary>
		internal byte[] Read(bool licenseMemory, int offset, int length)
		{
			HaspFileId returnId = licenseMemory ? HaspFileId.License : HaspFileId.Main;
			HaspFileId fileId = returnId;

			HaspFile file = _hasp.GetFile(fileId);

			byte[] result = new byte[length];
			file.FilePos = offset;
			for (int i = 0; i < (_remote ? remoteRetryCount : 1); i++)
			{
				HaspStatus status = file.Read(result, 0, length);
				if (status == HaspStatus.StatusOk)
				{
					return result;
				}
			}

			return null;
		}

		/// <summary>
		/// Safe to call repeatedly, since it does nothing once _hasp is null.
		/// </summary>
		internal void Logout()
		{
			if (_hasp != null)
			{
				_hasp.Logout();
				_hasp = null;
				_remote = false;
			}
		}

		/// <summary>
		/// Parses the keyinfo XML for the haspid and address elements. It still returns true if
		/// either is absent, leaving 0 or null. A non-numeric haspid throws from ulong.Parse.
		/// </summary>
		internal bool GetHaspInfo(out string serverAddress, out ulong haspId)
		{
			serverAddress = null;
			haspId = 0;

			string keyInfo;
			if (!GetKeyInfo(out keyInfo))
			{
				return false;
			}

			using (MemoryStream stream = new MemoryStream(Encoding.Default.GetBytes(keyInfo)))
			using (XmlTextReader reader = new XmlTextReader(stream))
			{
				// Clearing XmlResolver stops the reader from resolving external entities or DTDs.
				reader.XmlResolver = null;
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						if (reader.Name == "haspid")
						{
							haspId = ulong.Parse(reader.ReadElementContentAsString());
						}
						else if (reader.Name == "address")
						{
							serverAddress = reader.ReadElementContentAsString();
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Builds the scope from an optional hasp id, the localhost license manager and an optional
		/// HL or SL type filter; other key types add no filter. For id 123 with HL it yields
		/// &lt;haspscope&gt;&lt;hasp id="123"/&gt;&lt;license_manager hostname="localhost"
		/// &gt;&lt;hasp type="HASP-HL"/&gt;&lt;/license_manager&gt;&lt;/haspscope&gt;.
		/// </summary>
		internal bool LoginLocalLdk(string vendorCode, int featureId, HaspKeyType haspType, out string stateName)
		{
			string scope = @"<?xml version=""1.0"" encoding=""UTF-8"" ?><haspscope>";
			if (_userDefinedKeyId != 0)
			{
				scope += string.Format(@"<hasp id=""{0}""/>", _userDefinedKeyId);
			}

			scope += @"<license_manager hostname=""localhost"" >";
			if (haspType == HaspKeyType.HL)
			{
				scope += @"<hasp type=""HASP-HL""/>";
			}
			else if (haspType == HaspKeyType.SL)
			{
				scope += @"<hasp type=""HASP-SL""/>";
			}
			scope += @"</license_manager></haspscope>";

			return LoginInternalLdk(vendorCode, featureId, scope, 1, out stateName);
		}

		/// <summary>
		/// Differs from the local scope only by the hostname "~localhost", the missing type filter
		/// and up to remoteRetryCount attempts.
		/// </summary>
		internal bool LoginRemoteLdk(string vendorCode, int featureId, out string stateName)
		{
			string scope = @"<?xml version=""1.0"" encoding=""UTF-8"" ?><haspscope>";
			if (_userDefinedKeyId != 0)
			{
				scope += string.Format(@"<hasp id=""{0}""/>", _userDefinedKeyId);
			}

			scope += @"<license_manager hostname=""~localhost""></license_manager></haspscope>";

			return LoginInternalLdk(vendorCode, featureId, scope, remoteRetryCount, out stateName);
		}

		/// <summary>
		/// Reads hasp_info/hasp/id from the current session. Any missing element, parse error or
		/// session failure returns false with id 0.
		/// </summary>
		internal bool GetKeyId(out ulong id)
		{
			id = 0;

			string format = @"<?xml version=""1.0"" encoding=""UTF-8"" ?><haspformat root=""hasp_info"">    <hasp>        <element name=""id"" />     </hasp></haspformat>";

			String sessionInfo = null;

			if (GetSessionInfo(format, out sessionInfo))
			{
				try
				{
					XDocument doc = XDocument.Parse(sessionInfo);

					if (doc.Root.Name == @"hasp_info")
					{
						var xml = doc.Root
							.Get(e => e.Element(@"hasp"))
							.Get(e => e.Element(@"id"));

						if (xml != null)
						{
							return ulong.TryParse(xml.Value, out id);
						}
					}
				}
				catch
				{
				}
			}

			return false;
		}

		/// <summary>
		/// Works in two passes over the same features. The first pass keeps each feature whose id
		/// is a defined, non-zero HASPLicenseID. The second pass treats a feature with id N + 20000
		/// as the maintenance expiry of feature N. Any exception, such as a missing attribute or an
		/// id above 65535 failing UInt16.Parse, returns false, and features keeps whatever was
		/// added before.
		/// </summary>
		internal bool GetFeatures(UInt64 keyId, String vendorCode, out List<FeatureInfo> features)
		{
			string scope = string.Format(
				@"<?xml version=""1.0"" encoding=""UTF-8"" ?><haspscope> <hasp id=""{0}"" /></haspscope>", keyId);

			string format =
@"<haspformat root=""hasp_info""> <feature> <attribute name=""id"" /> <attribute name=""locked"" /> <attribute name=""expired"" /> <attribute name=""disabled"" /> <attribute name=""usable"" /> <element name=""concurrency""/> <element name=""license""/> </feature></haspformat>";

			features = new List<FeatureInfo>();

			String info = String.Empty;
			if (!GetInfo(scope, format, vendorCode, ref info))
			{
				return false;
			}

			try
			{
				XDocument doc = XDocument.Parse(info);

				if (doc.Root.Name != @"hasp_info")
				{
					return false;
				}

				foreach (XElement featureElement in doc.Root.Elements("feature"))
				{
					UInt16 id = UInt16.Parse(
						featureElement
						.Attribute("id")
						.Value
						);

					if (!Enum.IsDefined(typeof(HASPLicenseID), id) || id == 0)
					{
						continue;
					}

					var concurrencyElement = featureElement
						.Get(e => e.Element("concurrency"))
						.Get(e => e.Element("seats"));

					// "unlimited" is counted as 1000 seats. Any other value must parse as an int.
					int seats = concurrencyElement.Value == "unlimited" ? 1000 : int.Parse(concurrencyElement.Value);

					DateTime expDate = GetExpirationDate(featureElement);
					features.Add(new FeatureInfo((HASPLicenseID)id, seats, expDate));
				}

				//Определяем дату окончания лицензии на обнолвения (она помечена как id + 20000)
				foreach (XElement featureElement in doc.Root.Elements("feature"))
				{
					UInt16 maintenanceFeatureId = UInt16.Parse(
						featureElement
						.Attribute("id")
						.Value);

					FeatureInfo ft = features.Find((FeatureInfo f) => { return ((UInt16)f.Id + 20000) == maintenanceFeatureId; });
					if (ft != null)
					{
						ft.MaintenanceExpirationDate = GetExpirationDate(featureElement);
					}
				}

				return true;
			}
			catch
			{
			}

			return false;
		}

		/// <summary>
		/// Replaces _hasp and tries to log in retryCount times. stateName keeps the last status,
		/// and on failure _hasp becomes null.
		/// </summary>
		private bool LoginInternalLdk(string vendorCode, int featureId, string scope, int retryCount, out string stateName)
		{
			stateName = String.Empty;

			HaspFeature feature = HaspFeature.FromFeature(featureId);

			_hasp = new Hasp(feature);

			for (int i = 0; i < retryCount; i++)
			{
				HaspStatus status = _hasp.Login(vendorCode, scope);

				stateName = status.ToString();
				if (status == HaspStatus.StatusOk)
				{
					return true;
				}
			}

			_hasp = null;

			return false;
		}

		private bool GetSessionInfo(string format, out string result)
		{
			result = string.Empty;

			return _hasp.GetSessionInfo(format, ref result) == HaspStatus.StatusOk;
		}

		/// <summary>
		/// Static library call, so it works without a logged-in session.
		/// </summary>
		private bool GetInfo(string scope, string format, string vendorCode, ref string info)
		{
			info = string.Empty;

			return Hasp.GetInfo(scope, format, vendorCode, ref info) == HaspStatus.StatusOk;
		}

		private bool GetKeyInfo(out string info)
		{
			info = null;

			return _hasp.GetSessionInfo(@"<haspformat format=""keyinfo""/>", ref info) == HaspStatus.StatusOk;
		}

		/// <summary>
		/// Returns DateTime.MaxValue for perpetual licenses and Unix seconds from 1970-01-01 for
		/// expiration licenses, so exp_date 86400 gives 1970-01-02. A missing license element or an
		/// unknown type gives MinValue, and a missing license_type throws, which GetFeatures
		/// catches.
		/// </summary>
		private static DateTime GetExpirationDate(XElement featureElement)
		{
			XElement licenseElement = featureElement.Element("license");
			if (licenseElement == null)
			{
				return DateTime.MinValue;
			}

			if (licenseElement.Element(@"license_type").Value == "perpetual")
			{
				return DateTime.MaxValue;
			}
			else if (licenseElement.Element(@"license_type").Value == "expiration")
			{
				return new DateTime(1970, 1, 1).AddSeconds(Int32.Parse(licenseElement.Element(@"exp_date").Value));
			}

			return DateTime.MinValue;
		}

		#endregion
	}

	#endregion
}
