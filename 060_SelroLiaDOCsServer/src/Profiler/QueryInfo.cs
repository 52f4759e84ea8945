/*
 * Carries one SQL command's text, timeout and start and end times as a serializable data contract,
 * and reports whether the text appears to handle secret material. IsSecret is worked out lazily
 * from Text and ServerType and cached in a nullable field. Setting either of those properties
 * clears the cache, so the next read computes it again. For SQL Server the text is matched against
 * a set of keyword patterns; PostgreSQL and Oracle text is never flagged, and any other server
 * type throws.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Profiler;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.Server.Profiler
{
	[Serializable]
	[DataContract]
	public class QueryInfo : IQueryInfo
	{
		#region Properties
		string _text;

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual string Text 
		{
			get { return _text; }
			set
			{
				// Clears the cached result so IsSecret is recomputed for the new text.
				_isSecret = null;
				_text = value;
			}
		}

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual int CommandTimeout { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual DateTime StartTime { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual DateTime EndTime { get; set; }

		public override string ToString()
		{
			return Text;
		}
		#endregion

		#region IQueryInfo
		public bool IsEmpty
		{
			// Null, empty and whitespace-only text all count as empty.
			get { return string.IsNullOrWhiteSpace(Text); }
		}

		/// <summary>
		/// Null means not yet computed for the current Text and ServerType.
		/// </summary>
		bool? _isSecret;

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual bool IsSecret
		{ 
			get
			{
				// An unsupported ServerType makes this read throw ArgumentOutOfRangeException.
				if (_isSecret == null) _isSecret = IsQuerySecret(Text, ServerType);
				return _isSecret.Value;
			}
			// A stored value stands until Text or ServerType is next set.
			protected internal set { _isSecret = value; }
		}

		DatabaseServerType _serverType;

		[DataMember(Order = 6, EmitDefaultValue = false)]
		public virtual DatabaseServerType ServerType
		{
			get { return _serverType; }
			protected internal set
			{
				_isSecret = null;
				_serverType = value;
			}
		}

		/// <summary>
		/// Each pattern needs a non-word character before the keyword, a word boundary after it and
		/// then one character other than ']', so a bracketed name such as [PASSWORD] does not match,
		/// a longer word that starts with the keyword does not match, and the keyword cannot be the
		/// last character of the text.
		/// </summary>
		private static readonly Dictionary<string, Regex> mssqlEncryptionFunctions = new Dictionary<string, Regex>
		{	
			{ "SYMMETRIC", new Regex(@"\WSYMMETRIC\b[^]]", RegexOptions.IgnoreCase | RegexOptions.Compiled) },
			{ "ASYMMETRIC", new Regex(@"\WASYMMETRIC\b[^]]", RegexOptions.IgnoreCase | RegexOptions.Compiled) },
			{ "ENCRYPTION", new Regex (@"\WENCRYPTION\b[^]]", RegexOptions.IgnoreCase | RegexOptions.Compiled) },
			{ "DECRYPTION", new Regex(@"\WDECRYPTION\b[^]]", RegexOptions.IgnoreCase | RegexOptions.Compiled) },
			{ "CERTIFICATE", new Regex(@"\WCERTIFICATE\b[^]]", RegexOptions.IgnoreCase | RegexOptions.Compiled) },
			{ "PASSWORD", new Regex(@"\WPASSWORD\b[^]]", RegexOptions.IgnoreCase | RegexOptions.Compiled) },
			{ "SYMMETRIC_KEYS", new Regex(@"\WSYMMETRIC_KEYS\b[^]]", RegexOptions.IgnoreCase | RegexOptions.Compiled) },
			{ "ASYMMETRIC_KEYS", new Regex(@"\WASYMMETRIC_KEYS\b[^]]", RegexOptions.IgnoreCase | RegexOptions.Compiled) },
			{ "GetOpenedSymmetricKeys", new Regex(@"\WGetOpenedSymmetricKeys\b[^]]", RegexOptions.IgnoreCase | RegexOptions.Compiled) },
			{ "OpenCertificate", new Regex(@"\WOpenCertificate\b[^]]", RegexOptions.IgnoreCase | RegexOptions.Compiled) },
			{ "ApplyCertificates", new Regex(@"\WApplyCertificates\b[^]]", RegexOptions.IgnoreCase | RegexOptions.Compiled) },
			{ "OpenSymmetricKey", new Regex(@"\WOpenSymmetricKey\b[^]]", RegexOptions.IgnoreCase | RegexOptions.Compiled) },
			{ "CloseSymmetricKey", new Regex(@"\WCloseSymmetricKey\b[^]]", RegexOptions.IgnoreCase | RegexOptions.Compiled) },
			{ "OpenCloseSymmetricKey", new Regex(@"\WOpenCloseSymmetricKey\b[^]]", RegexOptions.IgnoreCase | RegexOptions.Compiled) },
			{ "AlterAsymmetricKey", new Regex(@"\WAlterAsymmetricKey\b[^]]", RegexOptions.IgnoreCase | RegexOptions.Compiled) },
			{ "CreateKeysPair", new Regex(@"\WCreateKeysPair\b[^]]", RegexOptions.IgnoreCase | RegexOptions.Compiled) },
			{ "DropKeysPair", new Regex(@"\WDropKeysPair\b[^]]", RegexOptions.IgnoreCase | RegexOptions.Compiled) },
			{ "CertificatePassword", new Regex(@"\WCertificatePassword\b[^]]", RegexOptions.IgnoreCase | RegexOptions.Compiled) },
		};

		/// <summary>
		/// Возвращает TRUE если строка SQL содержит потенциально секретные параметры.
		/// </summary>
		public static bool IsQuerySecret(string sql, DatabaseServerType serverType)
		{
			// Checked before the server type, so null or empty text returns false even for a type
			// that would otherwise throw.
			if (string.IsNullOrEmpty(sql)) return false;

			switch (serverType)
			{
				case DatabaseServerType.SqlServer:
					return QueryUseEncryptionFunctions(sql, mssqlEncryptionFunctions);

				case DatabaseServerType.PostgreSql:
					return false;

				case DatabaseServerType.Oracle:
					return false;

				default:
					throw new ArgumentOutOfRangeException(string.Format("serverType = {0}", serverType));
			}
		}

		/// <summary>
		/// Возвращает TRUE если строка SQL содержит заданые функции.
		/// </summary>
		static bool QueryUseEncryptionFunctions(string sql, Dictionary<string, Regex> secretParameters)
		{
			// Stops at the first match, so the order of the dictionary does not change the result.
			foreach (var pair in secretParameters)
			{
				var word = pair.Key;
				var regex = pair.Value;

				// The case-insensitive IndexOf is a cheap filter before the regex runs. For
				// example, "SELECT [PASSWORD] FROM t" passes IndexOf but fails the regex because
				// ']' follows the keyword, while "OPEN SYMMETRIC KEY k" matches. "ASYMMETRIC" does
				// not match the SYMMETRIC pattern, since 'A' is a word character, but it is caught
				// by its own ASYMMETRIC entry.
				if ((sql.IndexOf(word, StringComparison.InvariantCultureIgnoreCase) != -1) && (regex.IsMatch(sql)))
					return true;
			}
			return false;
		}
		#endregion
	}
}
