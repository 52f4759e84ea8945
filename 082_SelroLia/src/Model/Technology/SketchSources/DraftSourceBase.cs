using System.Collections.Generic;
using SelroLia.DOCs.Model.FilePreview;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.Common.Services;
using SelroLia.Model.Technology.References.TechnologyElements;

namespace SelroLia.Model.Technology.SketchSources
{
    /// <summary>
    /// Представляет источник эскиза чертежа.
    /// </summary>
    public abstract class DraftSourceBase : ISketchDataProvider
    {
        /// <summary>
        /// При получении - возвращает строку для описания источника эскиза чертежа.
        /// </summary>
        public abstract string SourceNameForExpression { get; }

        /// <summary>
        /// При получении - возвращает провайдер связанных объектов функционально-технологического объекта.
        /// </summary>
        /// <param name="selectedReferenceObject">Функционально-технологический объект.</param>
        protected abstract IFilesLinksProvider GetFilesLinksProvider(TechnologyElement selectedReferenceObject);

        /// <summary>
        /// При получении и установке - получает и устанавливает файл - источник эскиза чертежа.
        /// </summary>
        public IFileObject CurrentSourceFile { get; set; }

        /// <summary>
        /// Получает коллекцию переменных, управляющих источником данных чертежа.
        /// </summary>
        public IReadOnlyList<IVariable> GetVariables()
        {
            // Without a chosen file there is nothing to read, so an empty list is returned instead
            // of opening a CAD document.
            if (CurrentSourceFile is null)
            {
                return System.Array.Empty<IVariable>();
            }

            // Variables are read through the connection of the file's own reference, so the file
            // must belong to a live reference.
            return CadDocumentDataProvider
                .Create(CurrentSourceFile.GetCoreObject().Reference.Connection, CurrentSourceFile)
                .GetVariables(CurrentSourceFile.LocalPath);
        }

        /// <summary>
        /// Получает все связанные файлы с активным объектом ТП.
        /// </summary>
        public IReadOnlyList<IFileObject> GetFiles(TechnologyElement selectedReferenceObject)
        {
            // Each subclass decides which ancestor of the selected element supplies the files;
            // null means this source does not apply to that element.
            var technologicalObject = GetFilesLinksProvider(selectedReferenceObject);

            if (technologicalObject != null)
            {
                return technologicalObject.GetAllLinkedFiles();
            }

            // A fresh empty list is returned, not null, so callers can enumerate the result
            // without checking.
            return new List<IFileObject>();
        }
    }
}
