/*
 * Attaches a database sequence to a table column during setup, but only when the engine's feature
 * set reports sequence support; on other engines it only writes a trace line. When no sequence
 * name is given, a name is generated from the schema, server, server version and table name with
 * the "SQ_" prefix.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Sequences;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class AttachSequenceToTableAction : SetupAction
    {
        private readonly string _tableName;
        private readonly string _fieldName;
        private readonly string _sequenceName;
        private readonly bool _resetSequence;

        /// <summary>
        /// Passes null as the sequence name, which makes Run generate a name.
        /// </summary>
        public AttachSequenceToTableAction(string tableName, string fieldName, bool resetSequence)
            : this(tableName, fieldName, null, resetSequence)
        {
        }

        /// <summary>
        /// No argument checks are made here, so the values reach the sequence builder as given.
        /// </summary>
        public AttachSequenceToTableAction(string tableName, string fieldName, string sequenceName, bool resetSequence)
        {
            _tableName = tableName;
            _fieldName = fieldName;
            _sequenceName = sequenceName;
            _resetSequence = resetSequence;
        }

        protected override void Run(DatabaseSession session)
        {
            if (session.Database.Features.IsSupported_Sequences)
            {
                DatabaseAction.ActionLogger.Trace($@"AttachSequenceToTableAction: '{_sequenceName ?? "[Auto generated sequence name]"}' TO '{_tableName}'.'{_fieldName}' (with reset: {_resetSequence.AsCheckable()})");
                // The generated name is computed on each Run and never stored in _sequenceName, so
                // ActionComment still shows the placeholder text. _resetSequence is forwarded
                // unchanged.
                SequencesBuilder.AttachSequenceToTableColumn(session.Database, _tableName, _fieldName, _sequenceName ?? SelroLia.DOCs.Database.Extensions.DbSystemObjectsNameFactory.GenerateSequenceName(session.Database.Schema, session.Database.DatabaseServer, session.Database.ServerVersion, _tableName, "SQ_"), _resetSequence);
            }
            else
            {
                // This branch does not throw, so setup goes on when the engine has no sequences.
                DatabaseAction.ActionLogger.Trace($@"AttachSequenceToTableAction: {Strings.Texts.SequencesNotSupported}");
            }
        }

        public override bool Visible => false;
        public override string ActionComment => string.Format(Strings.Texts.AttachSequenceToTableAction, _fieldName, _tableName, _sequenceName ?? "[Auto generated sequence name]");
    }
}
