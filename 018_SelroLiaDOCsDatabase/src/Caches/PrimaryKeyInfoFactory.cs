/*
 * Turns the integer identity flag read from a catalog row into the matching key type.
 */
namespace SelroLia.DOCs.Database.Caches
{
	static class PrimaryKeyInfoFactory
	{
		public static PrimaryKeyInfo Build(string column, int isIdentity)
		{
			// Any positive value, such as 1, gives an identity key; 0 or a negative value gives a
			// plain one.
			return isIdentity > 0 ? 
				new IdentityPrimaryKeyInfo(column) : 
				new PrimaryKeyInfo(column);
		}
	}
}
