/*
 * Updates the links of objects recorded in the import context, reporting progress while doing so.
 * Run builds an import gateway and hooks its progress callback to RaiseMessage. It waits on the
 * link update through TaskSyncCall, then clears the incomplete flag for the context's objects.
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
    class UpdateImportedRefrenceObjectsAction : SetupAction
    {
        public UpdateImportedRefrenceObjectsAction(ImportContext context, string pathName)
            : base()
        {
            _context = context;
            _pathName = pathName;
        }

        private ImportContext _context;

        private string subCaptionMessage;

        /// <summary>
        /// Forwards progress to listeners. When both counts are zero the cursor is reset to the
        /// default instead of the wait cursor.
        /// </summary>
        public virtual void RaiseMessage(int TotalCount, int Counter)
        {
            SubActionEventArgs args = new SubActionEventArgs(this);
            args.TotalCount = TotalCount;
            args.Counter = Counter;
            if (TotalCount == 0 && Counter == 0)
            {
                args.Cursor = Cursors.Default;
            }
            args.MessageCaption = subCaptionMessage;
            OnRunning(args);

        }

        private string _pathName = "";
        protected override void Run(DatabaseSession DestinationDatabaseSession)
        {
            // SubActionEventArgs.ToString uses this caption as a format string, filled with the
            // total and with total minus counter.
            subCaptionMessage = Properties.Resources.UpdateObjectLinks + " " + Properties.Resources.CountMessage;
            var importGateway = new ImportGateway(DestinationDatabaseSession.Database, this.DefaultSession);
            importGateway.ObjectsProcess += new ObjectsProcessCallback(UpdateLinksProcess);
            TaskSyncCall.Execute(importGateway.UpdateObjectsLinks(_context));

            // Flags are cleared only after the link update has returned.
            importGateway.ClearObjectsIncompleteFlag(_context);
        }

        private void UpdateLinksProcess(int TotalCount, int Counter)
        {
            this.RaiseMessage(TotalCount, Counter);
        }

        public override String ToString()
        {
            return Properties.Resources.UpdateObjectLinks;
        }
    }
}
