using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Предоставляет информацию о разрешении доступа.
	/// </summary>
	public class AllowedObjectInfo
	{
		/// <summary>
		/// Идентификатор объекта.
		/// </summary>
		public int ObjectId { get; set; }

		/// <summary>
		/// Пользователь, за которого действует полномочие.
		/// </summary>
		public int OnBehalfOf { get; set; }

		/// <summary>
		/// Идентификатор полномочия.
		/// </summary>
		public int CredentialId { get; set; }

		/// <summary>
		/// Является ли доступ разрешенным.
		/// </summary>
		public bool IsAllowed { get; set; }
		
		/// <summary>
		/// Names of the result fields, matching the property names, used when a query's columns are
		/// mapped onto this type.
		/// </summary>
		internal enum FieldNames
		{
			ObjectId,
			OnBehalfOf,
			CredentialId,
			IsAllowed,
		}

		public AllowedObjectInfo() { }

		/// <summary>
		/// Used for a yes/no answer with no object, principal or credential filled in.
		/// </summary>
		public AllowedObjectInfo(bool isAllowed) : this()
		{
			IsAllowed = isAllowed;
		}

		public AllowedObjectInfo(int objectId, int onBehalfOf, int credentialId, bool isAllowed)
		{
			ObjectId = objectId;
			OnBehalfOf = onBehalfOf;
			CredentialId = credentialId;
			IsAllowed = isAllowed;
		}

		/// <summary>
		/// Field-by-field copy; a null copy throws NullReferenceException.
		/// </summary>
		public AllowedObjectInfo(AllowedObjectInfo copy)
		{
			ObjectId = copy.ObjectId;
			OnBehalfOf = copy.OnBehalfOf;
			CredentialId = copy.CredentialId;
			IsAllowed = copy.IsAllowed;
		}
	}
}
