namespace SelroLia.DOCs.Database.Encryption
{
	#region Столбцы представлений системных хранилищ ключей
	/// <summary>
	/// Столбцы представлений системных хранилищ ключей
	/// </summary>
	public static class EncryptionViewFields
	{
		#region asymmetric_keys
		/// <summary>
		/// Столбцы представления system asymmetric keys
		/// </summary>
		public enum asymmetric_keys
		{
			/// <summary>
			/// Имя ключа
			/// </summary>
			name,

			/// <summary>
			/// Идентификатор ключа
			/// </summary>
			asymmetric_key_id,

			/// <summary>
			/// The members in both enums follow the column order of the key views; count stays last
			/// and equals the number of columns.
			/// </summary>
			algorithm,

			algorithm_desc,

			key_length,

			sid  ,

			string_sid ,
			/// <summary>
			/// Not a column; it gives the number of members above it.
			/// </summary>
			count,
		}
		#endregion asymmetric_keys

		#region symmetric_keys
		/// <summary>
		/// Столбцы представления sys.symmetric_keys
		/// </summary>
		public enum symmetric_keys
		{
			/// <summary>
			/// Имя ключа
			/// </summary>
			name,

			/// <summary>
			/// Идентификатор ключа
			/// </summary>
			symmetric_key_id,

			key_length,

			key_algorithm,

			algorithm_desc,

			create_date,

			modify_date,

			key_guid,
			/// <summary>
			/// Not a column; it gives the number of members above it.
			/// </summary>
			count,
		}
		#endregion symmetric_keys
	}
	#endregion Столбцы представлений системных хранилищ ключей
}
