// Stand-in for the Windows account directory (System.DirectoryServices.AccountManagement): the
// kinds of account store the callers name.
namespace System.DirectoryServices.AccountManagement
{
	public enum ContextType
	{
		Machine = 0,
		Domain = 1,
	}

	public enum IdentityType
	{
		SamAccountName = 0,
	}

	public enum GroupScope
	{
		Local = 0,
	}
}
