/*
 * Represents a technological document set linked to a technological object, an output folder and a
 * computed file, and generates its technological-document children in sequence. Generate loads the
 * children sorted by the system Order parameter and numbers each document's pages to continue from
 * the previous ones. It collects failures along the way and finally stores the set's total page
 * count. Child documents read the folder and the object from here through their parent.
 */
using System;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Model.Technology.References.SetOfDocuments
{
    public class TechnologicalSet : SetOfDocumentsReferenceObject
    {
        public TechnologicalSet(SetOfDocumentsReference reference)
            : base(reference)
        {
        }

        #region Атрибуты

        /// <summary>
        /// Ссылка на файл вычисленного комплекта документов
        /// </summary>
        internal OneToOneLink FileLink
        {
            get
            {
                return Links.ToOne.Where(g => g.LinkGroup.Guid == RelationKeys.DocSetToFileLink).FirstOrDefault();
            }
        }

        /// <summary>
        /// Ссылка на папку выходного документа
        /// </summary>
        internal OneToOneLink FolderLink
        {
            get
            {
                return Links.ToOne.Where(g => g.LinkGroup.Guid == RelationKeys.DocSetToFolderLink).FirstOrDefault();
            }
        }

        /// <summary>
        /// Ссылка на технологический объект
        /// </summary>
        internal OneToOneLink TechnologicalObjectLink
        {
            get
            {
                return Links.ToOne.Where(g => g.LinkGroup.Guid == RelationKeys.DocSetToTechnologyLink).FirstOrDefault();
            }
        }
        #endregion

        #region Открытые свойства

        /// <summary>
        /// Файл вычисленного комплекта
        /// </summary>
        public ReferenceObject File
        {
            get { return FileLink == null ? null : FileLink.LinkedObject; }
            set
            {
                if (FileLink != null)
                    FileLink.SetLinkedObject(value);
            }
        }

        /// <summary>
        /// Папка выходного документа
        /// </summary>
        public FolderObject Folder
        {
            get { return FolderLink == null ? null : FolderLink.LinkedObject as FolderObject; }
            set
            {
                if (FolderLink != null)
                    FolderLink.SetLinkedObject(value);
            }
        }

        /// <summary>
        /// Технологический объект, для которого вычисляется комплект
        /// </summary>
        public ReferenceObject TechnologicalObject
        {
            get
            {
                return TechnologicalObjectLink == null ? null : TechnologicalObjectLink.LinkedObject;
            }
            set
            {
                if (TechnologicalObjectLink != null)
                    TechnologicalObjectLink.SetLinkedObject(value);
            }
        }
        #endregion

        public void Generate(bool onErrorThrowImmediately = false, Action<Document> onProgress = null)
        {
            var errors = new StringBuilder();

            int totalPageCount = 0;
            // The sort field is added to the shared reference load settings only for the reload
            // below and is removed in the finally block, so later loads of the reference are not
            // affected.
            LoadSettings.SortField sort = Reference.LoadSettings.AddSortField(Reference.ParameterGroup.SystemParameters.Find(SystemParameterType.Order), SortOrder.Ascending);
            try
            {
                // Reloaded under the temporary sort, so the children are enumerated in ascending
                // Order.
                Children.Reload();

                // Children of other classes, such as plain Documents, are skipped and add no
                // pages.
                foreach (var document in Children.OfType<TechnologicalDocument>())
                {
                    try
                    {
                        onProgress?.Invoke(document);
                        // Each document starts one page after the running total. With page counts
                        // 3, 0 and 2, the documents start at pages 1, 4 and 5, and the set total
                        // ends at 6, because a count of 0 or less still takes one page.
                        document.Generate(totalPageCount + 1);
                    }
                    catch (InvalidOperationException) { }
                    catch (Exception ex)
                    {
                        // A missing template or object (InvalidOperationException) is ignored by
                        // the catch above. Any other failure either rethrows at once or is
                        // recorded with the document's name.
                        if (onErrorThrowImmediately)
                            throw;

                        errors.AppendLine(string.Format("{0}: {1}", document, ex.Message));
                    }
                    // This also runs for documents that failed, using whatever PageCount they
                    // hold.
                    totalPageCount += document.PageCount > 0 ? (int)document.PageCount : 1;
                }
            }
            finally
            {
                Reference.LoadSettings.RemoveSortField(sort);
            }
            // The total is stored even when errors were collected, and only then is the aggregated
            // exception thrown.
            this.Modify(set =>
            {
                set.PageCount.Value = totalPageCount;
            }, true);


            if (errors.Length > 0)
                throw new InvalidOperationException(string.Format("При генерации комплекта \"{0}\" возникли ошибки:\r\n{1}", this, errors.ToString()));
        }
    }
}
