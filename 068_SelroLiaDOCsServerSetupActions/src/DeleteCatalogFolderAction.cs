/*
 * Deletes one catalog folder by Guid, calling DeleteFolderRecursive or DeleteFolder according to
 * the recursive flag fixed at construction. The inherited Database and DefaultSession back the
 * CatalogsGateway.
 */
using System;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    internal class DeleteCatalogFolderAction : SetupAction
    {
        private Guid _catalogFolderGuid;
        private bool _recursive;

        public DeleteCatalogFolderAction(Guid catalogFolderGuid, bool recursive)
        {
            _catalogFolderGuid = catalogFolderGuid;
            _recursive = recursive;
        }

        public override string ActionComment
        {
            get 
            {
                // The same flag that picks the call in Run also picks the description, so the text
                // shown always matches the deletion performed.
                if (!_recursive)
                {
                    return Strings.Texts.DeleteCatalogFolderAction;
                }

                return Strings.Texts.DeleteCatalogFolderRecursiveAction;
            }
        }

        protected override void Run(DatabaseSession session)
        {
            var catalogsGateway = new CatalogsGateway(Database, DefaultSession);

            if (_recursive)
            {
                catalogsGateway.DeleteFolderRecursive(_catalogFolderGuid);
            }
            else
            {
                catalogsGateway.DeleteFolder(_catalogFolderGuid);
            }
        }
    }
}
