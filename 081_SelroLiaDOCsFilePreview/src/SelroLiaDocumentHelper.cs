/*
 * Extension helpers over the SelroLia model for reading fragment variables, inserting 3D fragments
 * at a coordinate system, finding coordinate systems and connectors by name, and selecting pages.
 * Where access differs between API generations, it goes through the UseObsoleteAPI switch or
 * reflection, so callers see a single surface.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SelroLia;
using SelroLia.Model;
using SelroLia.Model.Model2D;
using SelroLia.Model.Model3D;

namespace SelroLia.DOCsFilePreview
{
    static class SelroLiaDocumentHelper
    {
        private static bool UseObsoleteAPI => APILoader.UseObsoleteAPI;

        public static PageType[] SupportedPageTypes { get; } =
            { PageType.Drawing, PageType.Fragment2D };

        /// <summary>
        /// Uses the VariableValues property under the obsolete API and the GetVariables method
        /// otherwise; the delegate defers the read until it is invoked.
        /// </summary>
        public static IEnumerable SafeGetVariables(this Fragment3D fragment)
        {
            Func<IEnumerable> getVariables;
            if (UseObsoleteAPI)
            {
                getVariables = () => fragment.VariableValues;
            }
            else
            {
                getVariables = fragment.GetVariables;
            }

            return getVariables();
        }

        /// <summary>
        /// Creates a fragment from the link and fixes its named source LCS onto targetLCS; the
        /// connector variant below differs only in the fixing call it uses.
        /// </summary>
        public static Fragment3D InsertFragmentByLCS(this FileLink link, string sourceLCS, LCS targetLCS)
        {
            var fragment = new Fragment3D(link);
            fragment.FixByFragmentLCS(sourceLCS, targetLCS);
            return fragment;
        }

        public static Fragment3D InsertFragmentByConnector(this FileLink link, string sourceLCS, LCS targetLCS)
        {
            var fragment = new Fragment3D(link);
            fragment.FixByFragmentLCSToConnector(sourceLCS, targetLCS);
            return fragment;
        }

        /// <summary>
        /// Reads Guid by reflection, so this compiles and runs even if Fragment lacks that public
        /// property; a missing property or a non-Guid value yields Guid.Empty.
        /// </summary>
        public static Guid GetGuid(this Fragment fragment)
        {
            object guid = typeof(Fragment).GetProperty("Guid", BindingFlags.Instance | BindingFlags.Public)?.GetValue(fragment);
            if (guid is Guid result)
            {
                return result;
            }

            return new Guid();
        }

        public static LCS GetLCS(this Document document, string name)
        {
            // Returns the first LCS with exactly that name, compared case-sensitively, or null
            // when none matches.
            return document.SafeGetLCSs().OfType<LCS>().FirstOrDefault(lcs => lcs.Name == name);
        }

        public static IEnumerable<LCS> GetConnectors(this Document document)
        {
            // Lazy filter, so the connector set is read from the document each time the result is
            // enumerated.
            return document.SafeGetLCSs().OfType<LCS>().Where(lcs => lcs.IsConnector());
        }

        public static LCS GetConnector(this Document document, string name)
        {
            return document.SafeGetLCSs().OfType<LCS>().FirstOrDefault(lcs => lcs.Name == name && lcs.IsConnector());
        }

        public static Page GetPage(this Document document, int index, PageType? pageType)
        {
            return GetPages(document, pageType).ElementAtOrDefault(index);
        }

        /// <summary>
        /// Unlike the Rank-based version in DocumentExportExtension, these indexes are zero-based
        /// positions; out-of-range ones are dropped and the result follows the order of indexes.
        /// </summary>
        public static IEnumerable<Page> GetPagesByIndexes(this Document document, IEnumerable<int> indexes)
        {
            var pages = GetPages(document, null);

            var result = indexes.Select(index => pages.ElementAtOrDefault(index))
                .Where(page => page != null);

            return result.ToList();
        }

        public static IEnumerable<Page> GetPages(this Document document, PageType? pageType)
        {
            var allPages = document.SafeGetPages().OfType<Page>();
            if (!pageType.HasValue)
            {
                return allPages;
            }

            return allPages.Where(p => p.PageType == pageType.Value);
        }
    }
}
