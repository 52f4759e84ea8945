using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.Entities
{
	/// <summary>
	/// Ids of the system columns an entity reads from its mapping row that have no model parameter:
	/// the column name is the negated system field number, as the mappings key their columns
	/// ("-2" the object id, "-15" the parent id).
	/// </summary>
	internal static class ParameterId
	{
		public const int Master = -(int)SystemFields.s_MasterID;

		public const int Parent = -(int)SystemFields.s_ParentID;

		/// <summary>
		/// The version the server keeps for a file checked out by the current user.
		/// </summary>
		public const int ServerFileVersion = -(int)SystemFields.s_SourceVersion;
	}
}
