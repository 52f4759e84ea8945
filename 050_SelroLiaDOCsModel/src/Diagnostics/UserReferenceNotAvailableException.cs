using System;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Diagnostics
{
    /// <summary>
    /// Указывает, что справочник пользователей недоступен.
    /// </summary>
    [Serializable]
    public class UserReferenceNotAvailableException : Exception
    {
        /// <summary>
        /// Инициализация нового экземпляра класса.
        /// </summary>
        public UserReferenceNotAvailableException()
            : base(Messages.UserReferenceNotAvailableError)
        {

        }
    }
}
