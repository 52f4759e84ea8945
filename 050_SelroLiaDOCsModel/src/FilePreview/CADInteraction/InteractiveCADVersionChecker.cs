using System;

namespace SelroLia.DOCs.Model.FilePreview.CADInteraction
{
    /// <summary>
    /// Минимальная версия ЖЦИ, поддерживающая работу с элементами структуры T
    /// </summary>
    internal static class InteractiveCADsExtension
    {

        /// <summary>
        /// Products with no case throw NotImplementedException, so Check only works for the listed
        /// products.
        /// </summary>
        public static Version GetMinimalRequiredVersion(this InteractiveCADs product)
        {
            switch(product)
            {
                case InteractiveCADs.SelroLiaCAD: { return new Version(11, 0, 37, 0); }
                case InteractiveCADs.AutoCAD:
                case InteractiveCADs.KOMPAS: { return new Version(1, 0, 0, 0); }
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Only SelroLiaCAD reaches this method from SupportStructureElements; other products
        /// without a case here throw.
        /// </summary>
        public static Version GetMinimalRequiredVersionToUseStructureElements(this InteractiveCADs product)
        {
            switch(product)
            {
                case InteractiveCADs.SelroLiaCAD: { return new Version(15, 0, 1, 0); }
                case InteractiveCADs.EDrawings: { return new Version(1, 0, 0, 0); }
            }

            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Проверяет версию ЖЦИ
    /// </summary>
    public static class InteractiveCADVersionChecker
    {
        /// <summary>
        /// Проверяет версию ЖЦИ
        /// </summary>
        /// <param name="versionInfo">Информация о версии ЖЦИ</param>
        public static bool Check(InteractiveCADVersionInfo versionInfo)
        {
            Version minimalRequiredVersion = versionInfo.Product.GetMinimalRequiredVersion();
            return versionInfo.Version.CompareTo(minimalRequiredVersion) >= 0;
        }

        /// <summary>
        /// Проверяет, что данная версия системы поддерживает работу с элементами структуры 
        /// </summary>
        /// <param name="versionInfo">Информация о версии ЖЦИ</param>
        public static bool SupportStructureElements(InteractiveCADVersionInfo versionInfo)
        {
            // Products other than SelroLiaCAD return false before the lookup, so the lookup cannot
            // throw for them.
            if(versionInfo.Product != InteractiveCADs.SelroLiaCAD)
                return false;
            Version minimalRequiredVersion = versionInfo.Product.GetMinimalRequiredVersionToUseStructureElements();
            return versionInfo.Product == InteractiveCADs.SelroLiaCAD && versionInfo.Version.CompareTo(minimalRequiredVersion) >= 0;
        }
    }
}
