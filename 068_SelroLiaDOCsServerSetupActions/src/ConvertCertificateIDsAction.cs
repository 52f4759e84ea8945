/*
 * Copies certificate type ids into the Parameters table. It returns without changes unless the
 * Certificates table exists with a CertificateID column and Parameters has an ObjectTypeId column.
 * When all three exist, it runs a single update that joins Parameters to Certificates and sets
 * ObjectTypeId from CertificateTypeId.
 */
namespace SelroLia.DOCs.ServerSetup.Actions
{
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.Database;
    using SelroLia.DOCs.Database.Caches;
    using SelroLia.DOCs.Database.ChangingData;
    using SelroLia.DOCs.Database.Select;
    using SelroLia.DOCs.DatabaseObjects;
    using SelroLia.DOCs.DatabaseObjects.Add;
    using static SelroLia.DOCs.DatabaseObjects.Fields;
    using SelroLia.DOCs.ServerResources.Strings;

    public class ConvertCertificateIDsAction : SetupAction
    {
        protected override void Run(DatabaseSession session)
        {
            if (!TableExistCache.Instance.CheckTableExists(session.Database, "Certificates"))
                return;

            if (!TableColumnsExistCache.Instance.CheckColumnExists(session.Database, "Certificates", "CertificateID", true))
                return;

            if (!TableColumnsExistCache.Instance.CheckColumnExists(session.Database, SystemTables.Parameters.EnumToString(), "ObjectTypeId", true))
                return;

            UpdateQueryBuilder queryBuilder = UpdateQueryBuilder.Create(SystemTables.Parameters, session.Database);

            // The value passed here is a field name, so the column is assigned from another column
            // rather than from a constant.
            queryBuilder.SetFieldValue(session.Database.Naming.GetFieldName("ObjectTypeId"), session.Database.Naming.GetFieldName("CertificateTypeId"));

            queryBuilder.FromTable = session.Database.Naming.GetTableName(SystemTables.Parameters);

            // A left outer join matches on the two certificate id fields, so each parameter row is
            // paired with its certificate.
            queryBuilder.AddJoin(session.Database.Naming.GetTableName("Certificates"), JoinType.LeftOuter, "")
                .On.AddTerm(
                    session.Database.Naming.GetFieldName("CertificateID"),
                    "=",
                    (object)session.Database.Naming.GetFieldName("CertificateId"));

            // Rows whose CertificateID is 0 are left as they are.
            queryBuilder.Where.AddTerm(
                session.Database.Naming.GetFieldName("CertificateID"),
                "<>",
                (object)0);

            queryBuilder.ExecuteNonQuery();
        }

        public override bool Visible => false;

        public override string ActionComment => Texts.ConvertCertificateIDsAction;
    }
}
