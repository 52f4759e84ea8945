namespace SelroLia.DOCs.Model.DataExchange
{
    /// <summary>
    /// Import counterpart of ExportEncryptionMode, with the same three members in the same order.
    /// </summary>
    public enum ImportEncryptionMode
    {
        Disabled,
        Decrypted,
        Encrypted
    }
}
