/*
 * Describes one database query as a data-contract record (text, timeout, start and end times,
 * parameter and subquery counts, read and lifetime spans) and decides whether its text must be
 * treated as secret. IsSecret is computed lazily from Text and ServerType through IsQuerySecret
 * and then cached. Setting either of those inputs clears the cache, so the next read recomputes
 * it. For SQL Server the check scans the text for the encryption-related names in the static
 * table; the other handled server types skip the scan.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Profiler;
using SelroLia.DOCs.ServerResources;

namespace SelroLia.DOCs.Database.Profiler
{
	[Serializable]
	[DataContract]
	public class QueryInfo : IQueryInfo
	{
		/// <summary>
		/// Each key is a cheap substring prefilter; the regex then needs no word character
		/// before the name, a word end after it and no ']' after that, so bracketed names like [PASSWORD] do
		/// not match.
		/// </summary>
		private static readonly Dictionary<string, Regex> mssqlEncryptionFunctions = new Dictionary<string, Regex>
		{
			//https://msdn.microsoft.com/ru-ru/library/ms175093(v=sql.120).aspx
			{"SYMMETRIC", new Regex(@"(?<!\w)SYMMETRIC\b(?!\])", RegexOptions.IgnoreCase | RegexOptions.Compiled)},
			{"ASYMMETRIC", new Regex(@"(?<!\w)ASYMMETRIC\b(?!\])", RegexOptions.IgnoreCase | RegexOptions.Compiled)},
			{"ENCRYPTION", new Regex(@"(?<!\w)ENCRYPTION\b(?!\])", RegexOptions.IgnoreCase | RegexOptions.Compiled)},
			{"DECRYPTION", new Regex(@"(?<!\w)DECRYPTION\b(?!\])", RegexOptions.IgnoreCase | RegexOptions.Compiled)},
			{"CERTIFICATE", new Regex(@"(?<!\w)CERTIFICATE\b(?!\])", RegexOptions.IgnoreCase | RegexOptions.Compiled)},
			{"PASSWORD", new Regex(@"(?<!\w)PASSWORD\b(?!\])", RegexOptions.IgnoreCase | RegexOptions.Compiled)},
			{"SYMMETRIC_KEYS", new Regex(@"(?<!\w)SYMMETRIC_KEYS\b(?!\])", RegexOptions.IgnoreCase | RegexOptions.Compiled)},
			{"ASYMMETRIC_KEYS", new Regex(@"(?<!\w)ASYMMETRIC_KEYS\b(?!\])", RegexOptions.IgnoreCase | RegexOptions.Compiled)},
			{"GetOpenedSymmetricKeys", new Regex(@"(?<!\w)GetOpenedSymmetricKeys\b(?!\])", RegexOptions.IgnoreCase | RegexOptions.Compiled)},
			{"OpenCertificate", new Regex(@"(?<!\w)OpenCertificate\b(?!\])", RegexOptions.IgnoreCase | RegexOptions.Compiled)},
			{"ApplyCertificates", new Regex(@"(?<!\w)ApplyCertificates\b(?!\])", RegexOptions.IgnoreCase | RegexOptions.Compiled)},
			{"OpenSymmetricKey", new Regex(@"(?<!\w)OpenSymmetricKey\b(?!\])", RegexOptions.IgnoreCase | RegexOptions.Compiled)},
			{"CloseSymmetricKey", new Regex(@"(?<!\w)CloseSymmetricKey\b(?!\])", RegexOptions.IgnoreCase | RegexOptions.Compiled)},
			{"OpenCloseSymmetricKey", new Regex(@"(?<!\w)OpenCloseSymmetricKey\b(?!\])", RegexOptions.IgnoreCase | RegexOptions.Compiled)},
			{"AlterAsymmetricKey", new Regex(@"(?<!\w)AlterAsymmetricKey\b(?!\])", RegexOptions.IgnoreCase | RegexOptions.Compiled)},
			{"CreateKeysPair", new Regex(@"(?<!\w)CreateKeysPair\b(?!\])", RegexOptions.IgnoreCase | RegexOptions.Compiled)},
			{"DropKeysPair", new Regex(@"(?<!\w)DropKeysPair\b(?!\])", RegexOptions.IgnoreCase | RegexOptions.Compiled)},
			{"CertificatePassword", new Regex(@"(?<!\w)CertificatePassword\b(?!\])", RegexOptions.IgnoreCase | RegexOptions.Compiled)}
		};

        private string _text;

        /// <summary>
        /// Cached result of IsQuerySecret; null means it has not yet been computed for the current
        /// Text and ServerType.
        /// </summary>
        private bool? _isSecret;

		private DatabaseServerType _serverType;


		public QueryInfo()
		{
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual string Text
		{
			get => _text;
			set
			{
				// Clears the cached secrecy flag before storing the new text, so the next IsSecret
				// read recomputes it from this text.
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

		public bool IsEmpty => String.IsNullOrWhiteSpace(Text);

		[DataMember(Order = 5, EmitDefaultValue = false)]
        public virtual bool IsSecret
        {
            get
            {
                // The first read after a change computes and stores the flag. It can throw
                // ArgumentOutOfRangeException when Text is non-empty and ServerType is not one of
                // the three handled types.
                if (_isSecret == null)
                    _isSecret = IsQuerySecret(Text, ServerType);
                return (bool) _isSecret;
            }
            // A value set here lasts only until Text or ServerType is next set, since both setters
            // clear it.
            protected internal set { _isSecret = value; }
        }

		[DataMember(Order = 6, EmitDefaultValue = false)]
		public virtual DatabaseServerType ServerType
		{
			get => _serverType;
			protected internal set
			{
				_isSecret = null;
				_serverType = value;
			}
		}

		[DataMember(Order = 7, EmitDefaultValue = false)]
		public virtual int ParametersCount { get; set; }

		[DataMember(Order = 8, EmitDefaultValue = false)]
		public virtual int SubQueriesCount { get; set; }

		[DataMember(Order = 9, EmitDefaultValue = false)]
		public virtual TimeSpan ReadTimeSpan { get; set; }

		[DataMember(Order = 10, EmitDefaultValue = false)]
		public virtual TimeSpan LifeTimeSpan { get; set; }

		/// <summary>
		/// Проверяет, является ли запрос скрытым.
		/// </summary>
		public static bool IsQuerySecret(string sql, DatabaseServerType serverType)
		{
			// Null or empty text returns before the server-type switch, so it is never secret and
			// never throws for any server type.
			if (String.IsNullOrEmpty(sql))
				return false;
            switch (serverType)
            {
                case DatabaseServerType.SqlServer:
                    return QueryUseEncryptionFunctions(sql, mssqlEncryptionFunctions);
                case DatabaseServerType.Oracle:
                // Oracle and PostgreSQL text is never classed as secret here; only SQL Server text
                // is scanned.
                return false;
                case DatabaseServerType.PostgreSql:
                    return false;
                default:
                    // Any other enum value, including an undefined one cast from an integer, is
                    // rejected.
                    throw  new ArgumentOutOfRangeException($"{nameof(serverType)} = {serverType}");
            }
		}

        /// <summary>
        /// Returns true at the first key whose substring is present and whose regex also matches.
        /// The result does not depend on the order of the entries.
        /// </summary>
        private static bool QueryUseEncryptionFunctions(string sql, Dictionary<string, Regex> secretParameters)
        {
            foreach (KeyValuePair<string, Regex> parameter in secretParameters)
            {
                string functionName = parameter.Key;
                Regex reg = parameter.Value;
                if (sql.IndexOf(functionName, StringComparison.InvariantCultureIgnoreCase) == -1)
                    continue;
                // Example: in "EXEC CertificatePassword" the CERTIFICATE key passes the substring
                // test but its regex fails, because 'P' follows with no word end. The
                // CertificatePassword entry matches, so the result is true. In "SELECT
                // UserPassword" PASSWORD is found, but the preceding 'r' fails the look-behind, so
                // the result is false.
                if (reg.IsMatch(sql))
                    return true;
            }
            return false;
        }
	}
}
