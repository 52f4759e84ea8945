using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Diagnostics;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Exceptions
{
    /// <summary>
    /// Исключительная ситуация: Проверка подлинности Windows не поддерживается данной конфигурацией
    /// </summary>
    [System.Serializable]
    public class WindowsAuthorizationNotSupportedException : ServerErrorException
    {
        /// <summary>
        /// Создание нового экземпляра класса
        /// </summary>
        internal WindowsAuthorizationNotSupportedException()
            : base(Messages.WindowsAuthenticationNotSupportedException, FaultType.WindowsAuthorizationNotSupported)
        {

        }
    }
}
