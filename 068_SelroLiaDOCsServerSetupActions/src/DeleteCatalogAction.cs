/*
 * Deletes the catalog identified by the constructor's Guid through CatalogsGateway, using the
 * inherited Database and DefaultSession rather than the session passed to Run. ActionComment is a
 * fixed text that does not include the Guid.
 */
using System;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    internal class DeleteCatalogAction : SetupAction
    {
        private readonly Guid _catalogGuid;

        public DeleteCatalogAction(Guid catalogGuid)
        {
            _catalogGuid = catalogGuid;
        }

        public override string ActionComment
        {
            get { return Strings.Texts.DeleteCatalogAction; }
        }

        protected override void Run(DatabaseSession session)
        {
            var catalogsGateway = new CatalogsGateway(Database, DefaultSession);

            catalogsGateway.DeleteCatalog(_catalogGuid);
        }
    }
}
