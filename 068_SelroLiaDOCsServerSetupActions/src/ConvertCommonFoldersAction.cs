/*
 * Runs the inherited navigation panel conversion with the common folder as its only root.
 */
namespace SelroLia.DOCs.ServerSetup.Actions
{
    using System.Collections.Generic;

    using SelroLia.DOCs.Data;

    public class ConvertCommonFoldersAction : ConvertNavigationPanelAction
    {
        /// <summary>
        /// Yields the common folder when one is found, and an empty sequence otherwise.
        /// </summary>
        protected override IEnumerable<Folder> GetRootFolders(ReferenceDataObjectCollection folders)
        {
            var commonFolder = this.GetCommonFolder(folders);

            if (commonFolder != null)
            {
                yield return commonFolder;
            }
        }
    }
}
