/*
 * Merges the pages of several drawing files into one new output document. Each output page carries
 * a constant fragment linked to one source page. The static constructor calls APILoader.Initialize
 * with default arguments, so a missing install throws when the type is first used, wrapped in
 * TypeInitializationException. ExchangeData deserializes the context and recreates the output
 * file. For every accepted source file it opens the source and adds one page for each page whose
 * type is listed, then saves and closes the output and returns null.
 */
using System;
using System.IO;
using System.Linq;
using SelroLia.DOCs.Model.FilePreview.CADExchange;
using SelroLia.DOCs.Model.FilePreview.Contract;
using SelroLia.Model;
using SelroLia.Model.Model2D;

namespace SelroLia.DOCsFilePreview
{
    public class CADFilesCombiner : IFilePreviewPlugin
    {
        /// <summary>
        /// Extensions are compared in lower case.
        /// </summary>
        static string[] Extensions = new[] { ".grb", ".grs", ".grn" };

        static CADFilesCombiner()
        {
            APILoader.Initialize();
        }

        byte[] IFilePreviewPlugin.ExchangeData(object control, byte[] data, IFilePreviewPluginCallback callback)
        {
            var context = CombineFilesProvider.Deserialize(data);

            // Any existing output file is deleted, and its directory is created if it is missing.
            if (File.Exists(context.OutputPath))
                File.Delete(context.OutputPath);
            var dir = Path.GetDirectoryName(context.OutputPath);
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            var document = DocumentCreator.CreateNewDocument();
            try
            {
                bool isFirst = true;
                document.SaveAs(context.OutputPath);
                document.BeginChanges("Join files");
                Page page;
                int i = 0;
                foreach (var filePath in context.FilesToCombine)
                {
                    if (CheckFile(filePath))
                    {
                        // i advances only for files that pass CheckFile. For example, if the first
                        // of three files is missing, the second file takes ShortDenotations[0].
                        var shortDenotation = context.ShortDenotations == null ? string.Empty : context.ShortDenotations[i];
                        i++;
                        var link = new FileLink(document, context.GetLinkPath(filePath), context.IsEmbedded);
                        try
                        {
                            var doc = Application.OpenDocument(link, false, true);
                            var j = 1;
                            try
                            {
                                foreach (Page curPage in doc.SafeGetPages().OfType<Page>()
                                    .Where(p=> context.PageTypes.Contains((int)p.PageType)))
                                {
                                    // The first matching page reuses the new document's active
                                    // page; later ones create new pages.
                                    if (!isFirst)
                                        page = new Page(document);
                                    else
                                    {
                                        page = document.ActivePage;
                                        isFirst = false;
                                    }
                                    // For example, denotation "A" on the second matching page of a
                                    // file gives "A / 2". j counts only pages whose types match.
                                    if (!string.IsNullOrEmpty(shortDenotation))
                                        page.Name = $"{shortDenotation} / {j}";
                                    j++;
                                    CopyProperties(curPage, page);
                                    var fragment = new Fragment(link);
                                    fragment.Page = page;
                                    fragment.FragmentDocumentPage = curPage;
                                    fragment.Constant = true;
                                }
                            }
                            finally
                            {
                                // The source document is closed and disposed even if adding pages
                                // throws.
                                doc.Close();
                                if (!doc.IsDisposed)
                                    doc.Dispose();
                            }
                        }
                        finally
                        {
                            link?.Dispose();
                        }
                    }
                }
            }
            finally
            {
                // The output is saved and closed even if combining failed partway.
                document.EndChanges();
                document.Save();
                document.Close();
                if (!document.IsDisposed)
                    document.Dispose();
            }

            return null;
        }

        /// <summary>
        /// Returns true only for an existing file with one of the three extensions, in any case.
        /// </summary>
        private static bool CheckFile(string file)
        {
            if (!File.Exists(file))
                return false;
            var extension = Path.GetExtension(file);
            if (string.IsNullOrWhiteSpace(extension))
                return false;
            if (!Extensions.Contains(extension.ToLower()))
                return false;
            return true;
        }

        /// <summary>
        /// Only the four bounds are copied; the new page's other settings stay as created.
        /// </summary>
        private static void CopyProperties(Page fromPage, Page toPage)
        {
            toPage.Left = fromPage.Left;
            toPage.Right = fromPage.Right;
            toPage.Top = fromPage.Top;
            toPage.Bottom = fromPage.Bottom;
        }
    }
}
