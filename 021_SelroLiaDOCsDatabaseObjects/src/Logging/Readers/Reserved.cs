namespace SelroLia.DOCs.DatabaseObjects.Logging.Readers
{
	/// <summary>
	/// Names of the reserved system columns that every reference and hierarchy table carries.
	/// </summary>
	internal static class Reserved
	{
		/// <summary>Object id (also the link id in a hierarchy table).</summary>
		public const string ID_FIELD = "s_ObjectID";

		/// <summary>Object guid.</summary>
		public const string GUID_FIELD = "s_Guid";

		/// <summary>Deleted flag: 0 for a live row.</summary>
		public const string DELETED_FIELD = "s_Deleted";

		/// <summary>Actual version flag: 1 for the last (actual) version of the row.</summary>
		public const string LAST_VERSION_FIELD = "s_ActualVersion";

		/// <summary>Parent object id held by a hierarchy (link) row.</summary>
		public const string RELATION_ID_FIELD = "s_ParentID";
	}
}
