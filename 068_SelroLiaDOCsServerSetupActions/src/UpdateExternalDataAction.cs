/*
 * Imports a given external data container into the database during setup. The constructor only
 * stores the container and the override flag. Run builds an ImportContext in ImportMode.Setup with
 * that flag and passes it, together with the container, to XmlImportGateway.UpdateExternalData.
 */
namespace SelroLia.DOCs.ServerSetup.Actions
{
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.Data;
    using SelroLia.DOCs.Database;
    using static SelroLia.DOCs.DatabaseObjects.Fields;
    using SelroLia.DOCs.DatabaseObjects.Import;
    using SelroLia.DOCs.ServerSetup.Actions;
    using SelroLia.DOCs.Server.Common.Actions;
    using ServerResources = ServerResources.Strings.Texts;

    public class UpdateExternalDataAction : SetupAction
    {
        private readonly ExternalDataContainer _externalData;
        /// <summary>
        /// Passed unchanged to ImportContext as its third argument on every run.
        /// </summary>
        private readonly bool _isOverrideUserData;

        public UpdateExternalDataAction(ExternalDataContainer externalData, bool isOverridUserData)
        {
            _externalData = externalData;
            _isOverrideUserData = isOverridUserData;
        }

        protected override void Run(DatabaseSession session)
        {
            var gateway = new XmlImportGateway(session.Database, DefaultSession);
            var importContext = new ImportContext(Database, ImportMode.Setup, _isOverrideUserData);
            gateway.UpdateExternalData(importContext, _externalData);
        }

        public override string ActionComment => ServerResources.SavingViews;
    }
}
