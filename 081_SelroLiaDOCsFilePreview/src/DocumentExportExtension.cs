/*
 * Exports a document to files in several formats: GRB, TIFF and other raster images, metafiles,
 * AutoCAD formats, PDF and assorted 3D model formats. Most public methods take an export context
 * that supplies the target path, the selected pages and loosely typed named parameters. Each
 * method checks the file extension, picks or builds the exporter that matches it, copies the
 * context settings onto it and calls Export. Pages are found in two ways: by position in the
 * document's page list (GetPage) or by their Rank value (GetPagesByIndexes). Multi-page TIFF
 * output is built by rendering each page to a temporary file and then merging those files into a
 * single multi-frame TIFF.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using SelroLia.Configuration;
using SelroLia.Model;

namespace SelroLia.DOCsFilePreview
{
    internal static class DocumentExportExtension
    {
        #region Fields

        /// <summary>
        /// Equal to 1/25.4, so ConvertToInches turns 254 into 10 and 297 into about 11.69.
        /// </summary>
        private static readonly double CoefficientInches = 0.03937007874015748;

        #endregion

        #region Document extensions

        /// <summary>
        /// Returns false only when the path is empty; otherwise it returns true once Export has run
        /// without throwing.
        /// </summary>
        public static bool ExportToGRB(this Document document, DOCs.Model.FilePreview.CADService.ExportContext context)
        {
            var filePath = context.Path;
            if (string.IsNullOrEmpty(filePath))
            {
                return false;
            }
            
            var exportDoc = new ExportToGRB(document);

            // When FacetType is given, it is the only setting applied and every other context
            // parameter is ignored.
            if (context.ContainsParameter("FacetType"))
            {
                var facetType = (SelroLia.Configuration.FacetType)context["FacetType"];
                exportDoc.FacetParameters = FacetParameters.Create(facetType);
            }
            else
            {
                // Each parameter name must match a writable public property of the exporter
                // exactly, or SetPropertiesFromInput throws and the export is abandoned.
                foreach (var param in context.GetParametersEnumerator())
                {
                    SetPropertiesFromInput(exportDoc, param.Key, param.Value);
                }
            }

            exportDoc.Export(filePath);

            return true;
        }

        /// <summary>
        /// Sets a property by reflection, converting the value to the property's type first; a
        /// missing or read-only property raises InvalidOperationException.
        /// </summary>
        private static void SetPropertiesFromInput(object exportClass, string propertyName, dynamic propertyValue)
        {
            // The property name lookup is case-sensitive, so "facetType" would not match a
            // property named FacetType.
            var propertyInfo = exportClass.GetType().GetProperty(propertyName);
            if (propertyInfo == null)
            {
                throw new InvalidOperationException($"Property '{propertyName}' not found");
            }

            if (!propertyInfo.CanWrite)
            {
                throw new InvalidOperationException($"Property '{propertyInfo}' can not write");
            }

            dynamic convertedValue;
            if (propertyInfo.PropertyType.IsEnum)
            {
                // The value is dynamic, so it is bound to ParseEnum's string parameter at run
                // time, and a value that is not a string fails at that point.
                convertedValue = ParseEnum(propertyInfo.PropertyType, propertyValue);
            }
            else
            {
                // ChangeType needs a value that implements IConvertible; for example the string
                // "1.5" becomes a double for a double property, and a value that cannot be
                // converted throws.
                convertedValue = Convert.ChangeType(propertyValue, propertyInfo.PropertyType);
            }

            propertyInfo.SetValue(exportClass, convertedValue);
        }

        /// <summary>
        /// Accepts either a number or a name: "2" gives the enum member with value 2, even if no
        /// member is defined for it, while "linear" matches a member named Linear because name
        /// matching ignores case. An unknown name throws.
        /// </summary>
        private static dynamic ParseEnum(Type enumType, string value)
        {
            if (int.TryParse(value, out var intValue))
            {
                return Enum.ToObject(enumType, intValue);
            }
            
            return Enum.Parse(enumType, value, true);
        }

        public static bool ExportToTiff(this Document document, DOCs.Model.FilePreview.CADService.ExportContext context)
        {
            if (context == null || string.IsNullOrEmpty(context.Path))
            {
                return false;
            }

            var file = context.Path;

            // The extension is lowercased, so ".TIF" is accepted as well.
            var format = Path.GetExtension(file).ToLower();
            if (string.IsNullOrEmpty(format) || (format != ".tiff" && format != ".tif"))
            {
                return false;
            }

            // A value of -1 means not set; ExportToBitmap then falls back to the page size and to
            // the exporter's own resolution.
            var width = -1;
            var height = -1;
            var resolution = -1f;

            if (context.ContainsParameter("width"))
            {
                var widthObject = context["width"];
                // Only a boxed int is accepted; a width given as a string or a long is silently
                // ignored.
                if (widthObject is int w)
                {
                    width = w;
                }
            }

            if (context.ContainsParameter("height"))
            {
                var heightObject = context["height"];
                if (heightObject is int h)
                {
                    height = h;
                }
            }

            if (context.ContainsParameter("resolution"))
            {
                if (context["resolution"] is int || context["resolution"] is float)
                {
                    resolution = (dynamic)context["resolution"];
                }
            }

            // With no page list, the single page context.Page is rendered straight into the target
            // file and no merge step is needed.
            if (context.Pages.Count == 0)
            {
                return ExportToBitmap(document, context.Page, file, height, width, resolution);
            }

            var pagesPath = new List<string>(context.Pages.Count);

            try
            {
                foreach (var pageIndex in context.Pages)
                {
                    // Each page gets a unique temporary file with the same extension, so it is
                    // written as TIFF and the merge step can read it back.
                    string filePage = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + format);

                    if (!ExportToBitmap(document, pageIndex, filePage, height, width, resolution))
                    {
                        // A failed page may still have left a partial file behind; that file is
                        // removed and the page is skipped without aborting the rest.
                        if (File.Exists(filePage))
                        {
                            File.Delete(filePage);
                        }
                        continue;
                    }
                    pagesPath.Add(filePage);

                }

                // Returns false when every page failed, since no file would be written.
                if (pagesPath.Count == 0)
                {
                    return false;
                }

                // An entry that is missing or cannot be parsed gives Zip compression; the enum
                // name match here is case-sensitive.
                string compressionString = context["TiffCompression"];
                var result = Enum.TryParse(compressionString, out TiffCompressOption compression) ? compression : TiffCompressOption.Zip;

                MergeImageFiles(file, pagesPath, result);
            }
            finally
            {
                // Runs whether or not the merge succeeded or threw, so the temporary page files
                // never outlive the call.
                foreach (var pagePath in pagesPath.Where(File.Exists))
                {
                    File.Delete(pagePath);
                }
            }

            return true;
        }

        /// <summary>
        /// Resolves the page by its position in the page list, sizes the output in pixels and
        /// exports it. A position outside the list gives null and returns false.
        /// </summary>
        private static bool ExportToBitmap(Document document, int pageIndex, string path, int height, int width, float resolution)
        {
            var page = GetPage(document, pageIndex, null);

            if (page == null)
            {
                return false;
            }

            var exportBitmap = document.ExportToBitmap;
            exportBitmap.Page = page;
            // A resolution of zero or below leaves whatever resolution the exporter already holds.
            if (resolution > 0)
            {
                exportBitmap.Resolution = resolution;
            }

            // Explicit width and height go through the same inch conversion as the page size, so
            // they are in the page's units, not in pixels.
            var initialHeight = height > 0 ? height : page.Rectangle.Height;
            var initialWidth = width > 0 ? width : page.Rectangle.Width;
            // Example: height 297 at resolution 96 gives 297/25.4 × 96 ≈ 1122.5, cut down to 1122
            // pixels; width 210 gives about 793.7, cut down to 793.
            exportBitmap.Height = (int)(ConvertToInches(initialHeight) * exportBitmap.Resolution);
            exportBitmap.Width = (int)(ConvertToInches(initialWidth) * exportBitmap.Resolution);
            return exportBitmap.Export(path);
        }

        private static double ConvertToInches(double value) => value * CoefficientInches;

        /// <summary>
        /// Builds a single multi-frame TIFF in which each existing input file becomes one frame, in
        /// list order, using the given compression.
        /// </summary>
        private static void MergeImageFiles(string originalFilePath, List<string> filesWithImages, TiffCompressOption compression)
        {
            var encoder = new TiffBitmapEncoder { Compression = compression };

            // Each image is copied to its own stream and fully decoded into a frame.
            using (var ms = new MemoryStream())
            {
                foreach (var filePath in filesWithImages)
                {
                    if (File.Exists(filePath))
                    {
                        // The image is copied into its own memory stream and decoded with OnLoad
                        // before the stream is disposed. This lets the frame outlive the stream
                        // and releases the file lock held by Image.FromFile, so the caller can
                        // delete the file afterwards.
                        using (var image = System.Drawing.Image.FromFile(filePath))
                        using (var pageStream = new MemoryStream())
                        {
                            image.Save(pageStream, image.RawFormat);
                            pageStream.Position = 0;
                            encoder.Frames.Add(BitmapFrame.Create(pageStream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad));
                        }
                    }
                }

                // With no frames, no output file is created or overwritten.
                if (!encoder.Frames.Any())
                {
                    return;
                }

                // FileMode.Create replaces any existing file at the target path.
                using (var fileStream = new FileStream(originalFilePath, FileMode.Create))
                {
                    encoder.Save(fileStream);
                }
            }
        }

        public static bool ExportToImage(this Document document, string fullPath, DOCs.Model.FilePreview.CADService.ExportContext context)
        {
            // The format comes from fullPath, not from context.Path.
            var exportFormat = Path.GetExtension(fullPath)?.ToLower();
            if (string.IsNullOrEmpty(exportFormat))
            {
                return false;
            }

            // Uses context.Page when it is positive, otherwise the first entry of Pages, or 0 when
            // Pages is empty. Either way the value is used as a position in the page list.
            int page = context.Page > 0 ? context.Page : context.Pages.FirstOrDefault();
            
            switch (exportFormat)
            {
                case ".bmp":
                case ".jpg":
                case ".gif":
                // ".tif" is not listed here, so it reaches the default branch and the method
                // returns false.
                case ".tiff":
                case ".png":
                case ".tga":
                    // Zero means not set, because ExportToBitmap applies only values above zero.
                    int width = 0;
                    int height = 0;
                    float resolution = 0;

                    int widthValue;
                    var widthObject = (dynamic)context["width"];
                    if (widthObject is int)
                    {
                        widthValue = (int)widthObject;
                        width = widthValue;
                    }

                    var heightObject = (dynamic)context["height"];
                    int heightValue;
                    if (heightObject is int)
                    {
                        heightValue = (int)heightObject;
                        height = heightValue;
                    }

                    if (context["resolution"] is int || context["resolution"] is float)
                    {
                        float resolutionValue = (dynamic)context["resolution"];
                        resolution = resolutionValue;
                    }

                    return ExportToBitmap(document, page, fullPath, height, width, resolution);

                default:
                    // A page that cannot be found leaves the vector exporter on its default page
                    // instead of failing.
                    var pageModel = GetPage(document, page, null);

                    switch (exportFormat)
                    {
                        case ".bmf":
                            var exportBMF = document.ExportToBMF;
                            if (pageModel != null)
                            {
                                exportBMF.Page = pageModel;
                            }
                            return exportBMF.Export(fullPath);

                        case ".emf":
                            var exportMetafile = document.ExportToMetafile;
                            if (pageModel != null)
                            {
                                exportMetafile.Page = pageModel;
                            }
                            return exportMetafile.Export(fullPath);

                        case ".wmf":
                            var exportWMF = document.ExportToMetafileWMF;
                            if (pageModel != null)
                            {
                                exportWMF.Page = pageModel;
                            }
                            return exportWMF.Export(fullPath);
                    }
                    // Any other extension ends up here and the method returns false.
                    break;
            }

            return false;
        }

        /// <summary>
        /// Wraps the path in a fresh context with no page selection, so the exporter's default
        /// pages are used.
        /// </summary>
        public static bool ExportToACAD(this Document document, string fullPath, bool mode3d = false)
        {
            var context = new DOCs.Model.FilePreview.CADService.ExportContext(fullPath);
            return document.ExportToACAD(context, mode3d);
        }

        public static bool ExportToACAD(this Document document, DOCs.Model.FilePreview.CADService.ExportContext context, bool mode3d = false)
        {
            var filePath = context?.Path;
            if (context == null || string.IsNullOrEmpty(filePath))
            {
                return false;
            }
            
            var exportFormat = Path.GetExtension(filePath).ToLower();
            if (string.IsNullOrEmpty(exportFormat))
            {
                return false;
            }

            ExportToACAD exportToAcad = null;
            switch (exportFormat)
            {
                case ".dwg":
                    exportToAcad = document.ExportToDWG;
                    break;

                case ".dxb":
                    exportToAcad = new ExportToDXB(document);
                    break;

                // The mode3d flag only affects DXF; for DWG and DXB it is ignored.
                case ".dxf":
                    if (!mode3d)
                    {
                        exportToAcad = document.ExportToDXF;
                        break;
                    }

                    exportToAcad = document.ExportToDXF3D;
                    break;

                default:
                    return false;
            }

            if (exportToAcad == null)
            {
                return false;
            }

            var pages = context.Pages;
            if (pages != null && pages.Any())
            {
                // Pages are matched by Rank, not by position; ranks that match no page are
                // dropped.
                exportToAcad.ExportPages = GetPagesByIndexes(document, pages).ToList();
            }

            return exportToAcad.Export(filePath);
        }

        public static bool ExportToPDF(this Document document, DOCs.Model.FilePreview.CADService.ExportContext context)
        {
            if (string.IsNullOrEmpty(context?.Path))
            {
                return false;
            }
            
            var filePath = context.Path;
            var exportFormat = Path.GetExtension(filePath).ToLower();
            if (string.IsNullOrEmpty(exportFormat) || exportFormat != ".pdf")
            {
                return false;
            }

            // A missing or null flag counts as false after GetValueOrDefault.
            bool? pdf3d = context["PDF3D"];
            if (pdf3d.GetValueOrDefault())
            {
                // The 3D branch ignores ToRaster and the page selection and exports with the
                // exporter's defaults.
                var exportPdf3D = new ExportToPDF3D(document) { OpenExportFile = false };
                return exportPdf3D.Export(filePath);
            }
            
            // OpenExportFile is set to false here and on the 3D exporter above.
            var exportPdf = new ExportToPDF(document) { OpenExportFile = false };

            bool? toRaster = context["ToRaster"];
            if (toRaster.GetValueOrDefault())
            {
                exportPdf.ConvertToRaster = true;
            }

            var pages = context.Pages;
            if (pages != null && pages.Any())
            {
                exportPdf.ExportPages = GetPagesByIndexes(document, pages).ToList();
            }

            return exportPdf.Export(filePath);
        }

        /// <summary>
        /// Chooses an exporter by extension alone, with no page or parameter settings; an unknown
        /// or missing extension returns false.
        /// </summary>
        public static bool ExportToOther(this Document document, string fullPath)
        {
            var format = Path.GetExtension(fullPath)?.ToLower();
            
            if (string.IsNullOrEmpty(format))
            {
                return false;
            }

            ExportTo exportClass;
            switch (format)
            {
                case ".igs":
                case ".iges":
                    exportClass = document.ExportToIGES;
                    break;

                case ".iv":
                    exportClass = document.ExportToInventor;
                    break;

                case ".x_t":
                case ".x_b":
                case ".xmt_bin":
                case ".xmt_txt":
                    exportClass = document.ExportToParasolid;
                    break;

                case ".3dm":
                    exportClass = document.ExportToRhino;
                    break;

                case ".x3d":
                    exportClass = new ExportToX3D(document);
                    break;

                case ".stp":
                case ".step":
                    exportClass = new ExportToStep(document);
                    break;

                case ".stl":
                    exportClass = document.ExportToSTL;
                    break;

                case ".wrl":
                    exportClass = document.ExportToVRML;
                    break;

                default:
                    return false;
            }

            return exportClass.Export(fullPath);
        }

        #endregion

        #region Document helpers

        /// <summary>
        /// The index is a zero-based position among the pages, after filtering by pageType if one
        /// is given, so 0 is the first page of that type. A negative or too large index gives null.
        /// </summary>
        public static Page GetPage(this Document document, int index, PageType? pageType)
        {
            return GetPages(document, pageType).ElementAtOrDefault(index);
        }

        /// <summary>
        /// Returns pages in the order of the given indexes, matched by Rank. Duplicate indexes give
        /// duplicate pages, and unmatched ones are left out.
        /// </summary>
        public static IEnumerable<Page> GetPagesByIndexes(this Document document, IEnumerable<int> indexes)
        {
            var pages = GetPages(document, null);

            // The page sequence is lazy and is searched again for each index, so the cost grows
            // with the number of indexes times the number of pages.
            var result = indexes.Select(index => pages.FirstOrDefault(p => p.Rank == index))
                .Where(page => page != null);

            // ToList runs the lookup once, here, instead of each time the result is enumerated.
            return result.ToList();
        }

        public static IEnumerable<Page> GetPages(this Document document, PageType? pageType)
        {
            // OfType drops any element that is not a Page, including nulls; the result is lazy and
            // reads the pages again on each enumeration.
            var allPages = document.SafeGetPages().OfType<Page>();
            if (!pageType.HasValue)
            {
                return allPages;
            }

            return allPages.Where(p => p.PageType == pageType.Value);
        }

        #endregion
    }
}
