/*
 * Holds one credential's ids, its reference table name and an error flag as settable properties,
 * with no logic of its own.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.AccessRights.CredentialAccessRightsManager
{
	internal class CredentialInfo
	{
		public int CredentialTargetId { get; set; }
		public int CredentialOwnerId { get; set; }
		public int UserId { get; set; }
		public int ReferenceId { get; set; }
		public string ReferenceTableName { get; set; }
		public int ObjectId { get; set; }
		public int AccessGroupId { get; set; }
		public int AccessRightPK { get; set; }
		public bool HasError { get; set; }
	}
}
