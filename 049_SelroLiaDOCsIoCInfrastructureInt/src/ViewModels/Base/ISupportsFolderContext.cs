using System;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    /// <summary>
    /// Предоставляет контекстную папку.
    /// </summary>
    public interface ISupportsFolderContext
    {
        /// <summary>
        /// Получает <see cref="Guid"/> контекстной папки.
        /// </summary>
        Guid GetFolderGuid();
    }
}
