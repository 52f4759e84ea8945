/*
 * Four key decryption options: certificate, asymmetric key, symmetric key or password.
 */
namespace SelroLia.DOCs.Database.Encryption
{
	public enum KeyDecryptionMechanism
	{
		CERTIFICATE,   

		ASYMMETRIC_KEY,  

		SYMMETRIC_KEY, 

		PASSWORD
	}
}
