/*
 * Keeps a bill-of-materials document in step with its parent nomenclature object and regenerates
 * its report file. When the document is being added or its base object is partially loaded,
 * starting an edit clears the specification and structure flags on its first changed hierarchy
 * link and copies the parent's name and denotation. Report updates resolve the report linked
 * through the BOM report relation and build a generation context from the parent. They then pick
 * the target among the document's files by generated name, check that file out and overwrite its
 * local copy. UpdateLinkedBOMFile requires a parent and at least one linked file, while
 * GenerateNewReport takes its target file directly and skips those checks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using JetBrains.Annotations;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Desktop;
using SelroLia.DOCs.Model.Exceptions;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Reporting;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
    /// <summary>
    /// Instances are created only inside the assembly, from a NomenclatureReference.
    /// </summary>
    public class BillOfMaterials : Document
    {
        [DebuggerHidden, DebuggerStepThrough]
        internal BillOfMaterials([NotNull] NomenclatureReference reference) : base(reference)
        {
        }

        /// <summary>
        /// Base setup runs first; the adjustments below apply only to new documents or ones whose
        /// base object is partially loaded.
        /// </summary>
        protected override void OnBeginChanges(bool isAdded)
        {
            base.OnBeginChanges(isAdded);

            if (IsAdded || _baseObject.ObjectInfo.Partial)
            {
                // Only the first changed link is examined; the cast throws if it is another link
                // type, and a null result skips the block.
                var hierarchyLink = (NomenclatureHierarchyLink)ChangedHierarchyLinks.FirstOrDefault();

                if (hierarchyLink?.ParentObject is NomenclatureObject)
                {
                    // The flag edits run in their own change session, so a failure rolls the link
                    // back before the exception propagates.
                    hierarchyLink.BeginChanges();
                    try
                    {
                        hierarchyLink.UseInSpecification.Value = false;
                        hierarchyLink.UseInStructure.Value = false;
                        hierarchyLink.EndChanges();
                    }
                    catch
                    {
                        hierarchyLink.CancelChanges();
                        throw;
                    }

                    // Name and denotation are copied only after the link changes are committed, so
                    // a failed commit leaves them untouched.
                    Name.Value = hierarchyLink.ParentObject.Name;
                    Denotation.Value = ((NomenclatureObject)hierarchyLink.ParentObject).Denotation;
                }
            }
        }

        /// <summary>
        /// Обновляет файл, связанный с данной спецификацией, последней версией из проекта
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// Спецификация не имеет родительского объекта; 
        /// Спецификация не имеет связанных файлов
        /// </exception>
        /// <exception cref="BOMLocalFileNotFoundException">
        /// На локальном диске отсутствует файл, связанный с данной спецификацией
        /// </exception>
        /// <exception cref="MacroVariableParseException">
        /// Имя отчёта содержит ошибку, из-за которой не может быть сгенерировано целевое имя
        /// </exception>
        /// <exception cref="NotFoundObjectException">
        /// Указанный. в настройках класса, источник отчёта отсутствует на сервере
        /// </exception>
        public void UpdateLinkedBOMFile()
        {
            // The parent is checked first because the report context below is built from it.
            this.Validate();

            Report report = this.GetReport();
            IReadOnlyCollection<FileObject> fileObjects = this.GetFileObjects();

            ReportGenerationContext reportContext = this.CreateReportContext(report);
            // The stored file name may hold macros that are expanded against the context; a parse
            // failure surfaces here.
            string reportFileName = ReportFileNameGenerator.GetNameTransformedByMacro(reportContext, report.ReportFileName.Value);
            
            // An exact name match is preferred; otherwise the first duplicate-style name wins.
            FileObject fileObject = fileObjects.FirstOrDefault(o => o.Name.Value == reportFileName)
                ?? fileObjects.FirstOrDefault(o => AreDuplicateFileNames(reportFileName, o.Name.Value));
            // When no linked file matches, the generated name is carried in the exception.
            if (fileObject == null)
            {
                throw new BOMReportFileNotFoundException(reportFileName);
            }

            this.GenerateNewReportCore(fileObject, report, reportContext);
        }

        /// <summary>
        /// Сгенерировать новый отчёт для данной спецификации.
        /// </summary>
        /// <param name="fileObject">Объект файла, в который будет сохранён сгенерированный отчёт</param>
        /// <exception cref="Report.ReportGenerationException">Ошибка при генерации отчёта</exception>
        public void GenerateNewReport(FileObject fileObject)
        {
            // No name matching happens here; the caller chooses the file that receives the report.
            Report report = this.GetReport();
            ReportGenerationContext reportContext = this.CreateReportContext(report);

            this.GenerateNewReportCore(fileObject, report, reportContext);
        }
        
        /// <summary>
        /// Throws instead of returning a null or empty collection, so callers need no empty check.
        /// </summary>
        public IReadOnlyCollection<FileObject> GetFileObjects()
        {
            var fileObjects = GetFiles();
            if (fileObjects.IsNullOrEmpty())
            {
                throw new InvalidOperationException(Strings.Messages.SpecificationHasNoLinkedFiles);
            }

            return fileObjects;
        }
        
        private void Validate()
        {
            if (this.Parent == null)
            {
                throw new InvalidOperationException(Strings.Messages.BOMNeedParentObject);
            }
        }

        private Report GetReport()
        {
            // A link that points to something other than a Report and a missing link are separate
            // errors, each with its own message.
            if (this.TryGetObject(NomenclatureReferenceObject.RelationKeys.NomenclatureBOMReport, out ReferenceObject reportObject))
            {
                if (!(reportObject is Report report))
                {
                    throw new InvalidOperationException(Strings.Messages.LinkedReportNotFound);
                }

                return report;
            }

            throw new InvalidOperationException(string.Format(Strings.Messages.LinkNotFoundFormat,
                NomenclatureReferenceObject.RelationKeys.NomenclatureBOMReport)); 
        }

        private ReportGenerationContext CreateReportContext(Report report)
        {
            // Every generation path builds its context here, from the parent and the report's
            // content type.
            return ReportGenerationContexelreRio.CreateContext(this.Parent, null, report.ContentType);
        }
        
        /// <summary>
        /// Treats a file as a renamed copy of the report output when the extensions match exactly
        /// and the file's base name contains the report's base name.
        /// </summary>
        private static bool AreDuplicateFileNames(string reportFileName, string fileObjectName)
        {
            // CAPP-49800 До ПОИСК: Ошибка при обновлении файла в спецификации
            if (Path.GetExtension(reportFileName) != Path.GetExtension(fileObjectName))
            {
                return false;
            }

            string reportName = Path.GetFileNameWithoutExtension(reportFileName);
            string fileObjectNameWithoutExtension = Path.GetFileNameWithoutExtension(fileObjectName);                    
            
            // For example, the report name Spec.xlsx and the file Spec (2).xlsx share .xlsx, and
            // Spec (2) contains Spec, so the result is true; Spec (2).pdf fails at the extension
            // check.
            return fileObjectNameWithoutExtension.IndexOf(reportName) >= 0;
        }

        private void GenerateNewReportCore(FileObject fileObject, Report report, 
            ReportGenerationContext reportContext)
        {
            // Generation goes ahead only if the current user already holds the file or the
            // check-out returns at least one result; otherwise the method returns without
            // generating and without an error.
            if (!(fileObject.IsCheckedOutByCurrentUser ||
                  Desktop.Desktop.CheckOut(fileObject, false).Any()))
            {
                return;
            }

            // Position refreshing follows the report generator's setting and is off when no
            // generator is set.
            reportContext.RefreshPositons = report.Generator?.RefreshPositions.Value ?? false;
            reportContext.OpenFile = false;
            reportContext.ReportFilePath = fileObject.LocalPath;
            // The report is written straight to the file's local path and replaces the existing
            // copy, and the file is not opened afterwards.
            reportContext.OverwriteReportFile = true;

            report.Generate(reportContext);
        }
    }
}
