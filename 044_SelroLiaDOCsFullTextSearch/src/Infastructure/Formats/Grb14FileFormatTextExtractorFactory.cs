/*
 * Creates the archive text extractor only when a type implementing ISevenZipManager is found among
 * the DataFormatters assemblies and that instance's AllowSevenZipArchive flag is set. Otherwise
 * TryCreate returns false and leaves the extractor null.
 */
using SelroLia.DOCs.Common.Compression;
using SelroLia.DOCs.Common.Plugins;

namespace SelroLia.DOCs.FullTextSearch.Infastructure.Formats
{
    public static class Grb14FileFormatTextExtractorFactory
    {
        public static bool TryCreate(out Grb14FileFormatTextExtractor extractor)
        {
            extractor = null;

            var sevenZipManager = FindAndCreateManager<ISevenZipManager>(new AssemblyLoader(AdditionalAssemblies.DataFormatters));
            if (sevenZipManager == null || !sevenZipManager.AllowSevenZipArchive)
                return false;

            extractor = new Grb14FileFormatTextExtractor(sevenZipManager);
            return true;
        }

        private static T FindAndCreateManager<T>(AssemblyLoader loader) where T : class
        {
            var type = loader.GetInterfaceInAssembly<T>(false);
            if (type == null)
                return default;

            // Activator.CreateInstance needs a public parameterless constructor, and the as-cast
            // yields null if the instance is not a T.
            return System.Activator.CreateInstance(type) as T;
        }
    }
}
