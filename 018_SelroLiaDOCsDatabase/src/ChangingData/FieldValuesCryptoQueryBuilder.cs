/*
 * Records which certificate key name protects each encrypted field set through a ParameterInfo.
 * SetFieldValue stores the value through the base builder, then ProcessFieldValue resolves the key
 * name from the field's certificate GUID and saves it for GetFieldKeyName. While
 * EncryptionSupported keeps its default of false, every method here does nothing or returns an
 * empty string.
 */
using System.Collections.Generic;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Database.ChangingData
{
	public abstract class FieldValuesCryptoQueryBuilder : FieldValuesQueryBuilder, ICryptoQuery, ICryptoReadQuery, IEncryption
	{
		public abstract string Authenticator { get; set; }

		/// <summary>
		/// Keyed by the column name from Field(field); a later encrypted value for the same column
		/// overwrites its key name.
		/// </summary>
		private Dictionary<string, string> _keys = new();

		protected FieldValuesCryptoQueryBuilder(string table, DatabaseGateway database)
			: base(table, database)
		{
		}
		public virtual bool EncryptionSupported
		{
			get
			{
				return false;
			}
			set
			{
			}
		}
		public virtual string GetFieldKeyName(string fieldName)
		{
			if (!EncryptionSupported)
			{
				return string.Empty;
			}

			if (string.IsNullOrWhiteSpace(fieldName) || _keys == null || _keys.Count == 0)
			{
				return string.Empty;
			}

			if (!_keys.TryGetValue(fieldName, out string keyName))
			{
				return string.Empty;
			}

			return keyName;
		}
		public virtual void SetFieldKeyName(string fieldName, string keyName)
		{
			if (!EncryptionSupported)
			{
				return;
			}

			if (string.IsNullOrWhiteSpace(fieldName) || string.IsNullOrWhiteSpace(keyName))
			{
				return;
			}

			_keys[fieldName] = keyName;
		}
		public virtual void ProcessFieldValue(ParameterInfo field, object value)
		{
			if (!EncryptionSupported)
			{
				return;
			}

			if (field == null)
			{
				return;
			}
			if (field.Encrypted)
			{
				SetFieldKeyName(Field(field), DatabaseGatewayCertificates.GetCertificateKeyName(field.CertificateGuid, Database));
			}
		}
		public override FieldValuesQueryBuilder SetFieldValue(ParameterInfo field, object value)
		{
			base.SetFieldValue(field, value);
			// Runs after the base call, so the value is stored even when no key name is recorded.
			ProcessFieldValue(field, value);
			return this;
		}
	}
}
