/*
 * Updates parameter group links for the objects recorded in the import context, using an import
 * gateway on the destination database. It clears the parameter group cache first and runs the
 * update through TaskSyncCall.
 */
using System;
using System.Windows.Forms;
using SelroLia.DOCs.Converter.Properties;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.ServerSetup.Actions;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Converter.Actions
{
    class UpdateRefrenceLinkedParamsAction : SetupAction
    {
        public UpdateRefrenceLinkedParamsAction(ImportContext context, string pathName)
            : base()
        {
            _context = context;
            _pathName = pathName;
        }

        private ImportContext _context;

        private string _pathName = "";

        protected override void Run(DatabaseSession DestinationDatabaseSession)
        {
            // Очищаем кэш
            ParameterGroupCache.Clear();
            // Built after the cache is cleared, so the link update does not start from group
            // entries cached by earlier actions.
            var importGateway = new ImportGateway(DestinationDatabaseSession.Database, this.DefaultSession);

            TaskSyncCall.Execute(importGateway.UpdateParameterGroupsLinks(_context));
        }

        public override String ToString()
        {
            return Properties.Resources.UpdateReferenceLinks;
        }
    }
}
