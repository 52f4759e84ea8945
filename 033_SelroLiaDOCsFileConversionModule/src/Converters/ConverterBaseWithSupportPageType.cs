/*
 * Exports pages of a CAD document to one or several files, choosing pages by type and by name.
 * Convert opens the document through the provider, asks the derived class for an exporter,
 * optionally regenerates, and then reads three settings: whether to write one combined file, a
 * comma-separated page-name filter, and a set of page types switched on by boolean settings. The
 * combined path hands all matching pages to the exporter in one call, while the separate path
 * exports each matching page alone under a numbered name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelroLia.DOCs.FileConversionModule.SelroLiaCadBase;
using SelroLia.DOCs.FileConversionModule.SelroLiaCad.Providers;
using SelroLia.Model;

namespace SelroLia.DOCs.FileConversionModule.SelroLiaCad.Converters
{
    /// <summary>
    /// Derived classes supply the exporter, the one-file setting, and how pages are put onto the
    /// exporter; SetExportPages is called with the pages to write before every Export.
    /// </summary>
    internal abstract class ConverterBaseWithSupportPageType: ConverterBase
    {
        private readonly ICadDocumentProvider _cadDocumentProvider;
        /// <summary>
        /// Each of these eight constants names a boolean setting that adds one PageType to the
        /// selection; _namePage instead names the string setting holding the page-name filter.
        /// </summary>
        private const string _normalPage = "NormalPage";
        private const string _workPlanePage = "WorkPlanePage";
        private const string _dialogPage = "DialogPage";
        private const string _auxiliaryPage = "AuxiliaryPage";
        private const string _textPage = "TextPage";
        private const string _billOfMaterialsPage = "BillOfMaterialsPage";
        private const string _circuitPage = "CircuitPage";
        private const string _projectionPage = "ProjectionPage";
        private const string _namePage = "NamePage";

        protected ConverterBaseWithSupportPageType(CombinedParametersReader configurationManager, ICadDocumentProvider cadDocumentProvider) : base(configurationManager)
        {
            _cadDocumentProvider = cadDocumentProvider;
        }

        /// <summary>
        /// Returns the paths written: at most one in combined mode, one per matching page
        /// otherwise, and an empty collection when no page matches.
        /// </summary>
        public override ICollection<string> Convert(string convertibleFile,
            string format, string saveFolder, string fileName)
        {
            var document = _cadDocumentProvider.GetDocument(convertibleFile, false, true)
                ?? throw new InvalidOperationException("Error opening file " + convertibleFile);

            try
            {
                // The exporter is requested before the optional regeneration, and the same
                // instance is reused for every export below.
                var exportTo = GetExportTo(document, _parametersReader);
                if (Regenerate)
                {
                    document.Regenerate(GetRegenerateOptions());
                }
                var result = new List<string>();
                // The name comes from the inherited CreateName; with saveFolder C:\out, a name of
                // Part and format pdf, the path is C:\out\Part.pdf.
                fileName = CreateName(convertibleFile, fileName);
                var savePath = Path.Combine(saveFolder, fileName + "." + format);
                var oneFileParameter = GetSaveAllInOnePageParameter(_parametersReader);
                var pageName = GetPageNameParameter();
                var selectedPages = GetSelectedPageTypes(_parametersReader);
                if (oneFileParameter)
                {
                    if (SaveAllInOneFile(document, selectedPages, exportTo, savePath, pageName))
                    {
                        result.Add(savePath);
                    }
                }
                else
                {
                    result.AddRange(SaveAllInSeparateFiles(document, selectedPages, exportTo, savePath, pageName));
                }
                return result;
            }
            finally
            {
                // The document is closed on both the normal path and when an exception is thrown.
                _cadDocumentProvider.DocumentClose(document);
            }
        }

        private string GetPageNameParameter()
        {
            return _parametersReader.GetStringSetting(_namePage);
        }

        protected abstract bool GetSaveAllInOnePageParameter(CombinedParametersReader configurationManager);

        protected abstract ExportTo GetExportTo(Document document, CombinedParametersReader configurationManager);

        /// <summary>
        /// Builds the set from eight independent boolean settings; when none is on, the set is
        /// empty and neither save mode exports anything.
        /// </summary>
        private ISet<PageType> GetSelectedPageTypes(CombinedParametersReader configurationManager)
        {
            var selectedPages = new HashSet<PageType>();
            if(configurationManager.GetBoolSetting(_normalPage))
            {
                selectedPages.Add(PageType.Normal);
            }
            if (configurationManager.GetBoolSetting(_workPlanePage))
            {
                selectedPages.Add(PageType.WorkPlane);
            }
            if (configurationManager.GetBoolSetting(_dialogPage))
            {
                selectedPages.Add(PageType.Dialog);
            }
            if (configurationManager.GetBoolSetting(_auxiliaryPage))
            {
                selectedPages.Add(PageType.Auxiliary);
            }
            if (configurationManager.GetBoolSetting(_textPage))
            {
                selectedPages.Add(PageType.Text);
            }
            if (configurationManager.GetBoolSetting(_billOfMaterialsPage))
            {
                selectedPages.Add(PageType.BillOfMaterials);
            }
            if (configurationManager.GetBoolSetting(_circuitPage))
            {
                selectedPages.Add(PageType.Circuit);
            }
            if (configurationManager.GetBoolSetting(_projectionPage))
            {
                selectedPages.Add(PageType.Projection);
            }
            return selectedPages;
        }

        /// <summary>
        /// Keeps, in document order, every page whose type is selected and whose name contains an
        /// entry of the filter, and exports them together; returns false without exporting when
        /// none qualifies.
        /// </summary>
        private bool SaveAllInOneFile(Document document, ISet<PageType> selectedPageTypes, ExportTo export, string savePath,
            string pageName = null)
        {
            var pages = new List<Page>();
            if (pageName is null)
            {
                pageName = string.Empty;
            }
            // The filter is split on commas and each entry is trimmed, so "A1, B2" keeps a page
            // named "Sheet B2"; string.Contains matching is case-sensitive.
            string[] pageNames = pageName.Split(',').Select(p => p.Trim()).ToArray();
            foreach (var page in document.GetPages())
            {
                if (selectedPageTypes.Contains(page.PageType))
                {
                    if (pageNames.Length == 0 || pageNames.Any(p => page.Name.Contains(p)))
                    {
                        pages.Add(page);
                    }
                }
            }

            if (pages.Count == 0)
            {
                return false;
            }
            SetExportPages(export, pages);
            if (!export.Export(savePath))
            {
                // Convert closes the document when this exception propagates.
                throw new InvalidOperationException("Ошибка при экспорте файла");
            }

            return true;
        }

        /// <summary>
        /// Applies the same type and name filters as SaveAllInOneFile, but exports each qualifying
        /// page on its own and returns the paths in document order.
        /// </summary>
        private ICollection<string> SaveAllInSeparateFiles(Document document, ISet<PageType> selectedPageTypes, ExportTo export, string savePath,
            string pageName = null)
        {
            int i = 0;
            var resultFiles = new List<string>();
            if (pageName is null)
            {
                pageName = string.Empty;
            }
            string[] pageNames = pageName.Split(',').Select(p => p.Trim()).ToArray();
            foreach (var page in document.GetPages())
            {
                if (selectedPageTypes.Contains(page.PageType))
                {
                    if (pageNames.Length == 0 || pageNames.Any(p => page.Name.Contains(p)))
                    {
                        // The counter rises only for exported pages; the first file keeps savePath
                        // and later ones become Part_1.pdf, Part_2.pdf.
                        var newSavePath = i == 0 ? savePath : CreateNewName(savePath, i);
                        i++;
                        var pages = new List<Page>() { page };
                        SetExportPages(export, pages);
                        if (!export.Export(newSavePath))
                        {
                            // Files already written stay on disk but are not returned, because the
                            // exception ends the method before resultFiles is handed back.
                            throw new InvalidOperationException("Ошибка при экспорте файла");
                        }
                        // Clearing the pages after each export keeps exactly one page per export
                        // and leaves the exporter with no pages set.
                        SetExportPages(export, new List<Page>());
                        resultFiles.Add(newSavePath);
                    }
                }
            }
            return resultFiles;
        }

        protected abstract void SetExportPages(ExportTo exportTo, List<Page> pages);

        /// <summary>
        /// Inserts the number before the extension in the same folder, so C:\out\Part.pdf with 2
        /// becomes C:\out\Part_2.pdf; a root path has no directory and throws.
        /// </summary>
        private static string CreateNewName(string path, int numberFile)
        {
            var outFileDirectory = Path.GetDirectoryName(path) ?? throw new InvalidOperationException("folder");
            var outFileName = Path.GetFileNameWithoutExtension(path) ?? throw new InvalidOperationException("name");
            var currFileName = $"{outFileName}_{numberFile}{Path.GetExtension(path)}";
            return Path.Combine(outFileDirectory, currFileName);
        }
    }
}
