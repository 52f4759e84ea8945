/*
 * Models a document entry in a document set. Its generation template and its generated file are
 * each reached through a one-to-one link, found by link-group key among the object's to-one links.
 * The public properties read through those links and return null when a link is absent, and their
 * setters do nothing in that case. Switching off manual page counting resets the page count to 1.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Reporting;

namespace SelroLia.Model.Technology.References.SetOfDocuments
{
    /// <summary>
    /// Объект документа в комплекте
    /// </summary>
    public class Document : SetOfDocumentsReferenceObject
    {
        /// <summary>
        /// Создает экземпляр документа
        /// </summary>
        /// <param name="reference">Ссылка на документ</param>
        public Document(SetOfDocumentsReference reference)
            : base(reference)
        {
        }

        #region Атрибуты

        /// <summary>
        /// Шаблон генерации документа
        /// </summary>
        internal OneToOneLink ReportLink
        {
            get 
            {
                // The link is searched on every access and not cached, and it is null when the
                // object has no link in the report link group.
                return Links.ToOne.Where(g => g.LinkGroup.Guid == RelationKeys.DocSetToReportLink).FirstOrDefault();
            }
        }

        /// <summary>
        /// Файл сгенерированного документа
        /// </summary>
        internal OneToOneLink FileLink
        {
            get
            {
                return Links.ToOne.Where(g => g.LinkGroup.Guid == RelationKeys.DocSetToFileLink).FirstOrDefault();
            }
        }
        #endregion

        #region Открытые свойства

        /// <summary>
        /// Шаблон генерации документа
        /// </summary>
        public Report ReportObject
        {
            // Also null when the linked object is not a Report.
            get { return ReportLink == null ? null : ReportLink.LinkedObject as Report; }
            set
            {
                // Without the link group, the assignment is dropped silently.
                if (ReportLink != null)
                    ReportLink.SetLinkedObject(value);
            }
        }

        /// <summary>
        /// Файл сгенерированного документа
        /// </summary>
        public ReferenceObject FileObject
        {
            get { return FileLink == null ? null : FileLink.LinkedObject; }
            set
            {
                if (FileLink != null)
                    FileLink.SetLinkedObject(value);
            }
        }
        #endregion

        protected override void OnParameterChanged(SelroLia.DOCs.Model.Parameters.Parameter p, object oldValue)
        {
            // Reacts only to the manual-page-count flag. When the flag becomes false, PageCount is
            // reset to 1, and TechnologicalDocument.Generate later overwrites it with the computed
            // total.
            if (p != null && p.ParameterInfo.Guid == FieldKeys.IsPageCountManually)
            {
                // Пересчитывать количество страниц.
                if (!p.GetBoolean())
                    PageCount.Value = 1;
            }
            // The base handler still runs for every parameter, including this one.
            base.OnParameterChanged(p, oldValue);
        }
    }
}
