using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCsFilePreview;
using SelroLia.Model;
using SelroLia.Model.Model2D;
using SelroLia.Reporting.CAD.MacroGenerator.Macros;
using MacroException = SelroLia.DOCs.Model.Macros.MacroException;

namespace SelroLia.Reporting.CAD.MacroGenerator.ReportModel
{
    /// <summary>
    /// The report document as the macro changes it: pages made from page templates, fragments of
    /// other documents (one page or several, each on a new page) and images. Positions and sizes
    /// are in the document's units; pages are numbered from 1.
    /// </summary>
    public class DocumentObject
    {
        private readonly Document _document;

        internal DocumentObject(Document document)
        {
            _document = document;
        }

        internal void CreatePage(string templateName)
            => _document.CreatePage(templateName);

        /// <summary>
        /// Places the first page of the file on the page numbered pageNumber, at x, y, scaled to
        /// fit width and height where both are given. A missing file is recorded, not thrown.
        /// </summary>
        internal void InsertFragment(string fragmentFilePath, int pageNumber, int height, int width, int x, int y)
        {
            if (!File.Exists(fragmentFilePath))
            {
                ExceptionHandler.Instance.AddException(new MacroException(string.Format(Messages.FragmentNotFound, fragmentFilePath)));
                return;
            }

            var pages = _document.SafeGetPages().Cast<Page>().ToList();
            if (pageNumber < 1 || pageNumber > pages.Count)
                throw new ArgumentOutOfRangeException(nameof(pageNumber));

            InsertFragment(fragmentFilePath, pages[pageNumber - 1], 0, height, width, x, y);
        }

        /// <summary>
        /// Places pages of the file, each on a new page made from the page template: of the file's
        /// pages of the valid types (all, where none is given), those numbered in pagesToInsert
        /// ("1,3-5"; all, where empty), in that order. A missing file is recorded, not thrown.
        /// </summary>
        internal void InsertFragments(string fragmentFilePath, string pagesToInsert, int[] validPageTypes, string templateName, int height, int width, int x, int y)
        {
            if (!File.Exists(fragmentFilePath))
            {
                ExceptionHandler.Instance.AddException(new MacroException(string.Format(Messages.FragmentNotFound, fragmentFilePath)));
                return;
            }

            var fragmentPages = new List<int>();
            Document fragmentDocument = Application.OpenDocument(fragmentFilePath);
            try
            {
                var index = 0;
                foreach (Page page in fragmentDocument.SafeGetPages())
                {
                    if (validPageTypes == null || validPageTypes.Length == 0 || validPageTypes.Contains((int)page.PageType))
                        fragmentPages.Add(index);
                    index++;
                }
            }
            finally
            {
                fragmentDocument?.Close();
            }

            foreach (var number in ParsePageNumbers(pagesToInsert, fragmentPages.Count))
            {
                var page = _document.CreatePage(templateName);
                InsertFragment(fragmentFilePath, page, fragmentPages[number - 1], height, width, x, y);
            }
        }

        /// <summary>
        /// Places the image on the last page of the document (the page a macro made last), at x,
        /// y, with its size and angle. A missing file is recorded, not thrown.
        /// </summary>
        internal void InsertImage(string path, int x, int y, int height, int width, double angle)
        {
            if (!File.Exists(path))
            {
                ExceptionHandler.Instance.AddException(new MacroException(string.Format(Messages.FileNotFoundError, path)));
                return;
            }

            new Picture(new FileLink(_document, path))
            {
                Page = _document.SafeGetPages().Cast<Page>().LastOrDefault(),
                StartX = x,
                StartY = y,
                Height = height,
                Width = width,
                Angle = angle
            };
        }

        /// <summary>
        /// The page numbers of a list such as "1,3-5" (commas or semicolons between items, a
        /// hyphen in a range), in the list's order, those past pageCount left out; an empty list
        /// gives every page.
        /// </summary>
        internal static IEnumerable<int> ParsePageNumbers(string pages, int pageCount)
        {
            if (string.IsNullOrWhiteSpace(pages))
                return Enumerable.Range(1, pageCount);

            var numbers = new List<int>();
            foreach (var item in pages.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var range = item.Split('-');
                int first = int.Parse(range[0].Trim());
                int last = range.Length > 1 ? int.Parse(range[1].Trim()) : first;
                for (int number = first; number <= last; number++)
                {
                    if (number >= 1 && number <= pageCount)
                        numbers.Add(number);
                }
            }
            return numbers;
        }

        private void InsertFragment(string fragmentFilePath, Page page, int fragmentPageIndex, int height, int width, int x, int y)
        {
            var fragment = new Fragment(new FileLink(_document, fragmentFilePath)) { Page = page, StartX = x, StartY = y };
            var fragmentPage = fragment.GetFragmentDocument()?.SafeGetPages().Cast<Page>().ElementAtOrDefault(fragmentPageIndex);
            if (fragmentPage == null)
                return;

            fragment.FragmentDocumentPage = fragmentPage;
            // Scaled to fit the box, keeping its proportions.
            var limits = fragmentPage.DrawingLimits;
            if (height > 0 && width > 0 && limits.Width > 0 && limits.Height > 0)
                fragment.Scale = Math.Min(width / limits.Width, height / limits.Height);
        }
    }
}
