/*
 * Creates one named database sequence, but only when the database reports sequence support;
 * otherwise it just writes a trace entry. The physical name is generated from the given name and
 * prefix ("SQ_" unless another is passed), stored in SequenceName, and qualified with the schema.
 * The create query receives a flag that is true only for a BigInt sequence type.
 * PerformCreateSequence runs the same steps and then checks that the sequence can be read back.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Sequences;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class CreateSequenceAction : SetupAction
    {
        private readonly string _sequenceName;
        private readonly ParameterTypeId _sequenceType;
        private readonly string _prefix;

        /// <summary>
        /// Set only by Run on a database that supports sequences; until then it stays null.
        /// </summary>
        public string SequenceName { get; private set; }

        public CreateSequenceAction(string sequenceName, ParameterTypeId sequenceType, string prefix = "SQ_")
            : base(string.Format(Texts.CreatingSequence, sequenceName))
        {
            _sequenceName = sequenceName;
            _sequenceType = sequenceType;
            _prefix = prefix;
        }

        protected override void Run(DatabaseSession session)
        {
            if (session.Database.Features.IsSupported_Sequences)
            {
                DatabaseAction.ActionLogger.Trace(string.Format("{0}: '{1}' AS {2}", nameof(CreateSequenceAction), _sequenceName, _sequenceType));
                
                // The generated name depends on the server type and version as well as the base
                // name and prefix, so it can differ from the name passed to the constructor.
                SequenceName = session.Database.Schema.GenerateSequenceName(session.Database.DatabaseServer, session.Database.ServerVersion,
                    _sequenceName, _prefix);
                string sequence = session.Database.Schema.AddSchema(session.Database.DatabaseServer, SequenceName);

                // The third argument is true only for ParameterTypeId.BigInt; every other type
                // passes false.
                var queryBuilder = CreateSequenceQueryBuilder.Create(session.Database, sequence, _sequenceType == ParameterTypeId.BigInt, true);
                queryBuilder.ExecuteNonQuery(false);
            }
            else
            {
                DatabaseAction.ActionLogger.Trace(nameof(CreateSequenceAction) + ": " + Texts.SequencesNotSupported);
            }
        }

        internal bool PerformCreateSequence(DatabaseSession session)
        {
            Run(session);
            // Success means that sequence info can be read for the generated name, not merely that
            // Run returned without an exception.
            return SequencesInfoReader.ReadSequenceInfo(session.Database, SequenceName) != null;
        }

        public override bool Visible => false;
        public override string ActionComment => string.Format(Texts.CreateSequenceAction, _sequenceName);
    }
}
