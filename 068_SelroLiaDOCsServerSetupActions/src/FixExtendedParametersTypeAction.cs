/*
 * Hidden setup step that rewrites extended parameters stored with TypeId 0. After checking that
 * the ExtendedParameters table exists, a single UPDATE sets TypeId to 24 and ValueTypeId to 800 on
 * those rows.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.ServerResources.Strings;
using Fields = SelroLia.DOCs.Data.ExtendedParameters.Fields;
using ExtParTables = SelroLia.DOCs.Data.ExtendedParameters.Tables;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class FixExtendedParametersTypeAction : SetupAction
    {
        private const string _fieldTypeId = "TypeId";
        private const string _fieldValueTypeId = "ValueTypeId";

        public FixExtendedParametersTypeAction()
        {
        }

        protected override void Run(DatabaseSession session)
        {
            FixExtendedParameterTypes(session.Database);
        }

        private static void FixExtendedParameterTypes(DatabaseGateway database)
        {
            if (!TableExistCache.Instance.CheckTableExists(database, ExtParTables.ExtendedParameters))
                return;

            var query = UpdateQueryBuilder.Create(ExtParTables.ExtendedParameters, database);
            // Only rows with TypeId = 0 are touched, and none remain after the update, so running
            // the step again changes nothing.
            query.Where.AddTerm(database.Naming.GetFieldName(_fieldTypeId), "=", ValuesToEscapedConverter.EscapeInt(query, 0));
            // Both columns are set in the same statement, so no row ends up with one of them
            // changed and the other not.
            query.SetFieldValue(query.Field(_fieldTypeId), ValuesToEscapedConverter.EscapeInt(query, 24));
            query.SetFieldValue(query.Field(_fieldValueTypeId), ValuesToEscapedConverter.EscapeInt(query, 800));
            query.ExecuteNonQuery();
        }

        public override bool Visible => false;

        public override string ActionComment => Texts.FixExtendedParametersTypeAction;
    }
}
