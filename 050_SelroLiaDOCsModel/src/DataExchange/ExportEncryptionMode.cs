/*
 * Sets export encryption to disabled, decrypted or encrypted.
 */
namespace SelroLia.DOCs.Model.DataExchange
{
    public enum ExportEncryptionMode
    {
        Disabled,
        Decrypted,
        Encrypted
    }
}
