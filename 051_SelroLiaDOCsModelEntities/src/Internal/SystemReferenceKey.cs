/*
 * Names four system references with fixed integer values.
 */
namespace SelroLia.DOCs.Model.Entities.Internal
{
	internal enum SystemReferenceKey
	{
		ClientViews = 0,
		Users = 1,
		Credentials = 2,
		MasterDataServers = 3
	}
}
