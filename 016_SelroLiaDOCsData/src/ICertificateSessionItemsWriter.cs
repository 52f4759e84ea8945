using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Data
{
    /// <summary>
    /// Both methods must be safe to call when the data provider keeps no certificate data in the
    /// session.
    /// </summary>
    public interface ICertificateSessionItemsWriter : ICertificateSessionItems
    {
        /// <summary>
        /// Необходимо очистить информацию, если поставщик данных поддерживает
        /// хранение данных о сертификатах шифрования в сессии.
        /// </summary>
        void ClearCertificateItems();

        /// <summary>
        /// Необходимо добавить информацию, если поставщик данных поддерживает
        /// хранение данных о сертификатах шифрования в сессии.
        /// </summary>
        void AddCertificateItem(CertificateSessionItem item);
    }
}
