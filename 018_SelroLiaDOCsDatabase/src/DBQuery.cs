using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Encryption;
using SelroLia.DOCs.Database.Interfaces;

namespace SelroLia.DOCs.Database
{
	/// <summary>
	/// Тип выполнения запроса
	/// </summary>
	public enum ExecuteType
	{
		/// <summary>
		/// NonQuery, Reader and Scalar are the three ways a built query can be run.
		/// </summary>
		NonQuery,

		Reader,

		Scalar,
	}

    /// <summary>
    /// Read side of encrypted queries; Authenticator is the value that goes with encrypted field
    /// reads.
    /// </summary>
    public interface ICryptoReadQuery : IEncryption
    {
        string Authenticator { get; set; }
    }

    /// <summary>
    /// Adds a way to render a field's value as SQL text for writes to encrypted fields.
    /// </summary>
    public interface ICryptoWriteQuery : ICryptoReadQuery, IEncryption
    {
        string GetFieldValueSql(string fieldName, object value);
    }

    /// <summary>
    /// Maps each field name to the key name used to encrypt it.
    /// </summary>
    public interface ICryptoQuery : ICryptoReadQuery, IEncryption
    {
        string GetFieldKeyName(string fieldName);
        void SetFieldKeyName(string fieldName, string keyName);
        void ProcessFieldValue(ParameterInfo field, object value);
    }

    /// <summary>
    /// For queries whose field values depend on an identity that is only known after an insert.
    /// </summary>
    public interface IIdentityDependentQuery
    {
        void SetFieldValue(string fieldName, object id);
    }

    /// <summary>
    /// Событие в конструкторе SelectQueryBuilder
    /// </summary>
    public delegate void QueryBuilderEvent(QueryExecuteEventArgs e);
    /// <summary>
    /// Событие в SelectQueryBuilder о начале обработки запроса
    /// </summary>
    public delegate void QueryBuilderTimeEvent(QueryExecuteEventArgs e);
    /// <summary>
    /// Событие в SelectQueryBuilder о возникновении исключения
    /// </summary>
    public delegate void QueryBuilderErrorEvent(QueryExecuteEventArgs e);
}
