using System;

namespace SelroLia.DOCs.Model.FilePreview.CADInteraction
{
    /// <summary>
    /// Информация о версии ЖЦИ
    /// </summary>
    public class InteractiveCADVersionInfo
    {
        /// <summary>
        /// Идентификатор ЖЦИ
        /// </summary>
        public InteractiveCADs Product { get; private set; }

        /// <summary>
        /// Версия ЖЦИ
        /// </summary>
        public Version Version { get; private set; }

        /// <summary>
        /// Arguments are stored without checks; a null version makes the checker's comparison
        /// throw.
        /// </summary>
        public InteractiveCADVersionInfo(InteractiveCADs product, Version version)
        {
            Product = product;
            Version = version;
        }
    }
}
