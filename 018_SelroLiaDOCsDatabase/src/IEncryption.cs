namespace SelroLia.DOCs.Database
{
    /// <summary>
    /// Поддержка шифрования
    /// </summary>
    public interface IEncryption
    {
        /// <summary>
        /// Whether this object may emit encryption-aware SQL.
        /// </summary>
        bool EncryptionSupported { get; set; }
    }
}
