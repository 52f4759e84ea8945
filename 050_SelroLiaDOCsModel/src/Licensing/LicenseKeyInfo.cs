using System;

namespace SelroLia.DOCs.Model.Licensing
{
    /// <summary>
    /// Описывает информацию об аппаратном ключе защиты.
    /// </summary>
    public class LicenseKeyInfo
    {
        /// <summary>
        /// Read-only view over the data object. Each property reads it on every access, so nothing
        /// here is copied or cached.
        /// </summary>
        private Data.LicenseKeyInfo _data;

        internal LicenseKeyInfo(Data.LicenseKeyInfo data)
        {
            _data = data;
        }

        /// <summary>
        /// Уникальный идентификатор ключа защиты.
        /// </summary>
        public ulong HaspID => _data.HaspID;

        /// <summary>
        /// Адрес сервера обновления программного ключа защиты.
        /// </summary>
        public string ServerAddress => _data.ServerAddress;

        /// <summary>
        /// Дата окончания срока действия пользовательской лицензии.
        /// </summary>
        public DateTime SupportEndDate => _data.SupportEndDate;

        /// <summary>
        /// Возвращает конечную дату ознакомительной лицензии для машины.
        /// </summary>
        public DateTime OperationTestingEndDate => _data.OperationTestingEndDate;
    }
}
