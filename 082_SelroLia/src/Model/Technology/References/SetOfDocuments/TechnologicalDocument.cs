/*
 * Extends a set document with a link to the technological object it is generated for, and runs
 * report generation for that object. Generate writes the starting page and checks that a template
 * and an object are linked. It then builds a report context that carries this document's Guid and
 * the parent set's folder, attaches the output through FileLink's group, and stores the resulting
 * page count unless counting is manual. A newly added document with no object takes the object of
 * its parent TechnologicalSet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Reporting;

namespace SelroLia.Model.Technology.References.SetOfDocuments
{
    /// <summary>
    /// Объект технологического документа в комплекте
    /// </summary>
    public class TechnologicalDocument : Document
    {
        /// <summary>
        /// Создает экземпляр технологического документа
        /// </summary>
        /// <param name="reference">Ссылка на технологический документ</param>
        public TechnologicalDocument(SetOfDocumentsReference reference)
            : base(reference) 
        {
        }

        /// <summary>
        /// Родительский технологический комплект
        /// </summary>
        private TechnologicalSet ParentSet => Parent as TechnologicalSet;

        #region Атрибуты

        /// <summary>
        /// Ссылка на технологический объект
        /// </summary>
        internal OneToOneLink TechnologicalObjectLink =>
            Links.ToOne.FirstOrDefault(g => g.LinkGroup.Guid == RelationKeys.DocSetToTechnologyLink);
        #endregion

        #region Открытые свойства

        /// <summary>
        /// Технологический объект, который генерируется в документе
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

        /// <summary>
        /// Запускает генерацию документа и прикрепляет сгенерированный файл по ссылке FileLink
        /// </summary>
        public void Generate(int firstPageNumber)
        {
            this.Modify(document =>
            {
                // This is assigned before the template and object checks, so it is already set on
                // the edited document when either check throws.
                document.FirstPageNumber.Value = firstPageNumber;
                // Both missing-template and missing-object failures are InvalidOperationException,
                // which TechnologicalSet.Generate catches without recording an error.
                if (ReportObject == null)
                {
                    throw new InvalidOperationException(string.Format("У технологического документа \"{0}\" не задан шаблон.", this));
                }
                if (TechnologicalObject == null)
                {
                    throw new InvalidOperationException(string.Format("У технологического документа \"{0}\" не задан технологический элемент.", this));
                }
                document.ReportObject.CanGenerateForClass(document.TechnologicalObject.Class, true);

                var context = ReportGenerationContexelreRio.CreateContext(document.TechnologicalObject, null);
                // The context's parameter list may be null, so it is created before this
                // document's Guid is added under the name DocumentGuid.
                if (context.SetOfReportsParameters == null)
                    context.SetOfReportsParameters = new List<SelroLia.Reporting.SetOfReportsParameter>();
                context.SetOfReportsParameters.Add(new SelroLia.Reporting.SetOfReportsParameter
                {
                    Name = "DocumentGuid",
                    Value = Guid
                });

                if (document.ReportObject.UserDialog != null)
                {
                    context.UserDialogTypeGuid = document.ReportObject.UserDialog.Class.Guid;
                }
                context.OpenFile = false;
                // Null when the parent is not a TechnologicalSet or has no folder link.
                context.DefaultFolderObject = ParentSet?.Folder;

                // Requires the file link group to exist, because FileLink is dereferenced without
                // a null check.
                document.ReportObject.Generate(context, this, document.FileLink.LinkGroup);

                // Manual counting keeps the user's figure. Otherwise TotalPages from the context
                // replaces the count, and TechnologicalSet.Generate uses that value to offset the
                // next document.
                if (!document.IsPageCountManually)
                {
                    document.PageCount.Value = context.TotalPages;
                }
            });
        }

        protected override void OnBeginChanges(bool isAdded)
        {
            base.OnBeginChanges(isAdded);

            // Acts only on a newly added document that has no object yet, so an object chosen
            // explicitly is never overwritten by the parent's.
            if (isAdded && TechnologicalObject == null)
            {
                var technologicalObject = ParentSet?.TechnologicalObject;
                if (technologicalObject != null)
                {
                    this.Modify(d => { d.TechnologicalObject = technologicalObject; }, true);
                }
            }
        }
    }
}
