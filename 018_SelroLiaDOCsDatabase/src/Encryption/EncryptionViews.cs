/*
 * Numbers three key-store view kinds, from 0: symmetric keys, asymmetric keys, certificates.
 */
namespace SelroLia.DOCs.Database.Encryption
{

	public enum EncryptionViews
	{
		symmetric_keys = 0,
		asymmetric_keys = 1,
		certificates = 2,
	}
}
