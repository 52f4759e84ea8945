using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.Database.Terms
{
	public partial class TermBlock
	{
		private bool EncryptionEnabled(ParameterInfo field)
			=> field?.Encrypted == true && Query is IEncryption encryption && encryption.EncryptionSupported && Query.Database != null;

		/// <summary>
		/// Для зашифрованного параметра заменяет имя столбца выражением расшифровки; иначе возвращает имя как есть.
		/// </summary>
		public string DecryptFieldName(string fieldName, ParameterInfo field)
		{
			if (!EncryptionEnabled(field))
				return fieldName;

			return Query.Database.GetDecryptionSelectFieldName(fieldName, null, field, (Query as SelectQueryBuilder)?.Authenticator, false);
		}

		/// <summary>
		/// Значение, сравниваемое с зашифрованным параметром: ссылка на столбец (строка) заменяется
		/// выражением расшифровки, прочие значения (экранированные литералы) остаются как есть.
		/// </summary>
		public object DecryptValue(ParameterInfo field, object value)
		{
			if (value is string columnName && EncryptionEnabled(field))
				return DecryptFieldName(columnName, field);

			return value;
		}
	}
}
