/*
 * Copies certificate object ids into parameter rows. Each Parameters row with a nonzero
 * CertificateID is inner-joined to Certificates on ID, and its ValueObject is set to that
 * certificate's ObjectID. The update runs only when the Certificates table exists, Parameters has
 * a CertificateID field, and Certificates has a field named after Parameters.ValueObject.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Queries;
using SelroLia.DOCs.DatabaseToolkit.Setup;
using static SelroLia.DOCs.Common.Extensions.AdvancedEnumsExtensions;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    /// <summary>
    /// Конвертация IDентификаторов сертификатов
    /// </summary>
    public class ConvertCertificateIDsAction : SetupAction
    {
        public ConvertCertificateIDsAction()
            : base()
        {
        }

        public override bool Visible => false;

        protected override void Run(DatabaseSession session)
        {
            // Each guard returns quietly, so the action is a no-op on databases that lack the
            // table or either field.
            if (!TableExistsQuery.TableExists(nameof(Certificates), session.Database))
                return;

            if (FieldExistsQuery.GetExistingFieldName(nameof(Parameters), "CertificateID", session.Database) == null)
                return;

            if (FieldExistsQuery.GetExistingFieldName(nameof(Certificates), Parameters.ValueObject.EnumToString(), session.Database) == null)
                return;

            var updateQuery = UpdateQueryBuilder.Create(SystemTable.Parameters, session.Database);
            updateQuery.SetFieldValue(session.Database.GetFieldName(Parameters.ValueObject),
                                session.Database.GetFieldName(Certificates.ObjectID));
            updateQuery.FromTable = session.Database.GetTableName(SystemTable.Parameters);
            updateQuery.AddJoin(session.Database.GetTableName(nameof(Certificates)), JoinType.Inner, string.Empty)
                .On.AddTerm(session.Database.GetFieldName("CertificateID"), "=",
                    session.Database.GetFieldName(Certificates.ID));
            // Rows with CertificateID 0 are left as they are. Rows whose id matches no certificate
            // are excluded by the inner join and are also not updated.
            updateQuery.Where.AddTerm(session.Database.GetFieldName("CertificateID"), "<>", 0);

            updateQuery.ExecuteNonQuery();
        }
    }
}
