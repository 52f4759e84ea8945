using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Diagnostics;
using SelroLia.DOCs.Resources.Strings;
using System;

namespace SelroLia.DOCs.Model.Exceptions
{
    /// <summary>
    /// Исключительная ситуация: Каталог справочника не найден
    /// </summary>
    [Serializable]
    internal sealed class ReferenceCatalogFolderNotFoundException : ServerErrorException
    {
        /// <summary>
        /// Создание нового экземпляра класса 
        /// </summary>
        internal ReferenceCatalogFolderNotFoundException()
            : base(string.Format(Messages.ReferenceCatalogFolderNotFoundExceptionMessage, string.Empty, string.Empty).Trim(), FaultType.ReferenceCatalogFolderNotFound)
        {
        }

        /// <summary>
        /// Создание нового экземпляра класса с указанным сообщением исключения
        /// </summary>
        /// <param name="message">Сообщение исключения</param>
        internal ReferenceCatalogFolderNotFoundException(string message)
            : base(string.Format(Messages.ReferenceCatalogFolderNotFoundExceptionMessage, Environment.NewLine, message).Trim(), FaultType.ReferenceCatalogFolderNotFound)
        {
        }
    }
}
