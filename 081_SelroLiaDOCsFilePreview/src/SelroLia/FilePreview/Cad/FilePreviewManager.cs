/*
 * Answers preview requests by opening the file read-only through the shared document registry,
 * then counting its pages or exporting one page to a bitmap. Every public call first runs the
 * one-time API initialization. The open document is then kept in instance fields and replaced when
 * a different file context arrives. Page lookup and counting consider only pages whose type is in
 * the supported set, and both hold the shared document lock while enumerating.
 */
using System.Linq;
using SelroLia.DOCs.Model.FilePreview.Contract;
using SelroLia.DOCs.Model.FilePreview.DocumentSharing;
using SelroLia.DOCsFilePreview;
using SelroLia.Model;

namespace SelroLia.FilePreview.Cad
{
    /// <summary>
    /// Менеджер для предварительного просмотра.
    /// </summary>
    public sealed class FilePreviewManager : IFilePreviewManager
    {
        /// <summary>
        /// _isCheckInitialized records that the API load was attempted, so a failed load is never
        /// retried. _isInitialized keeps the outcome of that attempt.
        /// </summary>
        bool _isCheckInitialized, _isInitialized;

        object _sync = new object();
        
        /// <inheritdoc />
        public int GetImagePageCount(string filePath)
        {
            Initialize();

            SetDocument(filePath);

            return GetDocumentPageCount();
        }

        /// <inheritdoc />
        public byte[] GetPreviewImage(string filePath, int pageIndex)
        {
            Initialize();

            SetDocument(filePath);

            Page page = GetDocumentPage(pageIndex);

            string str = FilePreviewLoaderManager.GetImageTempPath();

            ExportToBitmap exportToBitmap = new ExportToBitmap(_document);
            if (page != null)
                exportToBitmap.Page = page;

            // The exporter writes the image to the temp path. If the export fails, null is
            // returned instead of bytes.
            if (!exportToBitmap.Export(str))
                return null;

            return FilePreviewLoaderManager.LoadImageFromFile(str);
        }

        /// <inheritdoc />
        public bool IsInstalledPreviewProgram(bool isAnyCPUMode)
        {
            return Initialize(isAnyCPUMode);
        }

        SelroLiaFileContext _lastContext;
        Document _document;

        bool Initialize(bool isAnyCPUMode = false)
        {
            lock (_sync)
            {
                if (!_isCheckInitialized)
                {
                    // Only the mode passed on the first call is used. Later calls return the
                    // cached result whatever isAnyCPUMode they pass.
                    _isInitialized = APILoader.Initialize(anyCPUMode: isAnyCPUMode);
                    _isCheckInitialized = true;
                }
            }
            return _isInitialized;
        }

        void SetDocument(string filePath)
        {
            SelroLiaFileContext fileContext = new SelroLiaFileContext { PathName = filePath, ReadOnly = true };
            if (_lastContext != null && _lastContext == fileContext)
                return;

            // The previous document is closed before the new one is opened.
            ClearDocument();
            _lastContext = fileContext;
            SelroLiaSharedDocument currentDocument = SharedDocument.OpenDocument<SelroLiaSharedDocument>(fileContext);
            _document = currentDocument?.Document;
        }

        void ClearDocument()
        {
            if (_lastContext == null)
                return;

            try
            {
                SharedDocument.CloseDocument(SharedDocument.FindDocumentByContext(_lastContext));
            }
            finally
            {
                // Resetting the fields in finally means a failed close still clears the cached
                // context and document.
                _lastContext = null;
                _document = null;
            }
        }

        /// <summary>
        /// pageIndex counts supported pages starting from 1. With supported pages A, B and C, index
        /// 2 gives B, while 0 or 5 falls back to A. The result is null when there is no document or
        /// no supported page.
        /// </summary>
        Page GetDocumentPage(int pageIndex)
        {
            Page firstPage = null;
            Page result = null;
            lock (SharedDocument.SyncDocuments)
            {
                if (_document != null)
                {
                    int first = 0;
                    foreach (Page page in _document.SafeGetPages())
                        if (SelroLiaDocumentHelper.SupportedPageTypes.Contains(page.PageType))
                        {
                            first++;
                            if (first == 1)
                                firstPage = page;
                            if (first == pageIndex)
                            {
                                result = page;
                                break;
                            }
                        }
                }
            }
            return result ?? firstPage;
        }

        int GetDocumentPageCount()
        {
            // Returns 0 when no document is open.
            lock (SharedDocument.SyncDocuments)
                return _document?.SafeGetPages()
                    .OfType<Page>()
                    .Count(p => SelroLiaDocumentHelper.SupportedPageTypes.Contains(p.PageType)) ?? 0;
        }
    }
}
