using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Licensing;

namespace SelroLia.DOCs.Model.Diagnostics
{
    /// <summary>
    /// Представляет данные о пользователе, его соединении с сервером, а также лицензиях, которые он использует.
    /// </summary>
    public class ConnectionInfo : ClientView
    {
        private HashSet<LicenseId> _licenses;

        /// <summary>
        /// Создание экземпляра класса <see cref="ConnectionInfo"/>
        /// </summary>
        internal ConnectionInfo(ServerConnection connection, Data.ClientView source, int count, IEnumerable<LicenseId> licenses)
            : base(connection, source)
        {
            this.ConnectionCount = count;
            // Copies the licenses into a set, so duplicate IDs collapse and later changes to the
            // source do not apply. A null sequence throws here.
            this._licenses = new HashSet<LicenseId>(licenses);
        }

        /// <summary>
        /// Получает количество пользовательских соединений.
        /// </summary>
        public int ConnectionCount { get; private set; }

        /// <summary>
        /// Возвращает список заблокированных для клиента лицензий.
        /// </summary>
        /// <returns>Список заблокированных лицензий.</returns>
        public List<ModuleLicense> GetLockedLicenses()
        {
            return ModuleLicense.GetLicenses(_licenses).ToList();
        }

        /// <summary>
        /// Определяет, заблокирована ли данная лицензия для данного пользователя.
        /// Возвращает <see langword="true"/> в случае, если данная лицензия заблокирована для данного пользователя, в противном случае возвращает <see lanword="false"/>.
        /// </summary>
        /// <param name="license">Лицензия, которую проверяют на блокирование.</param>
        /// <returns>Возвращает <see langword="true"/> в случае, если данная лицензия заблокирована для данного пользователя, в противном случае возвращает <see lanword="false"/></returns>
        public bool IsLocked(ModuleLicense license)
        {
            // Checks only by LicenseId; a null license throws.
            return _licenses.Contains(license.LicenseId);
        }

        /// <summary>
        /// Возвращает представление в виде текста основной информации о данном пользователе и соединении.
        /// </summary>
        /// <returns>Представление в виде текста.</returns>
        public override string ToString()
        {
            // Appends the connection count to the base text; e.g. a count of 3 gives "<base>: 3".
            return string.Format("{0}: {1}", base.ToString(), ConnectionCount);
        }
    }
}
