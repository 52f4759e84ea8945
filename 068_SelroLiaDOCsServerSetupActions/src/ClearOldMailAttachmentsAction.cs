/*
 * Calls the stored procedure named by MailRemoveunusedAttachments with a single DateTime cutoff
 * taken from the constructor. Run ignores the session it receives and passes only its database to
 * ClearOldMailAttachments. That helper opens a separate session, builds the one parameter,
 * resolves the procedure's command text with that parameter's name, executes it and commits.
 * Visible returns false, and ActionComment embeds the cutoff date.
 */
using System;
using System.Data;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class ClearOldMailAttachmentsAction : SetupAction
    {
        private readonly DateTime _oldMailAttachmentsDate;

        public ClearOldMailAttachmentsAction(DateTime oldMailAttachmentsDate)
        {
            _oldMailAttachmentsDate = oldMailAttachmentsDate;
        }

        protected override void Run(DatabaseSession session)
        {
            ClearOldMailAttachments(session.Database);
        }
        
        
        private void ClearOldMailAttachments(DatabaseGateway database)
        {
            // This is a new session, not the one given to Run, so the work is committed on its
            // own. Commit is reached only if Execute returns without throwing.
            using (var session = database.CreateSession(null, true, System.Data.IsolationLevel.Unspecified))
            {
                var parameters = new[]
                {
                    session.Database
                        .ValuesManager
                        .CreateParameter(ParameterTypeId.DateTime, -1, _oldMailAttachmentsDate, false, ParameterTypeId.DateTime, false)
                };
                
                // GetProcedure receives the parameter's own name, so the returned command text is
                // paired with parameters[0]. It is then executed as CommandType.Text rather than
                // as CommandType.StoredProcedure.
                var procedureName = session.Database.Naming.GetProcedure(
                    DatabaseObjects.StoredProcedures.MailRemoveunusedAttachments,
                    parameters[0].ParameterName
                );
                    
                session.Database.Execute(ExecuteType.NonQuery, procedureName, parameters, CommandType.Text);
                session.Commit();
            }
        }

        public override bool Visible
        {
            get { return false; }
        }

        public override string ActionComment
        {
            // ToShortDateString follows the current culture, so the same cutoff reads differently
            // on machines with different locales.
            get { return string.Format(Strings.Texts.ClearOldMailAttachmentsAction, _oldMailAttachmentsDate.ToShortDateString()); }
        }
    }
}
