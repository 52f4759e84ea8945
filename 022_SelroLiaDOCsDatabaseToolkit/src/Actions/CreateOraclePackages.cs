/*
 * Creates the MNT, AR and ARC Oracle packages in that order. For each, it runs the package script
 * and then its body script, both from the query repository.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Queries;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public class CreateOraclePackages : SetupAction
    {
        public CreateOraclePackages() { }

        protected override void Run(DatabaseSession session)
        {
            CreatePackage(session, "MNT");
            CreatePackage(session, "AR");
            CreatePackage(session, "ARC");
        }

        private void CreatePackage(DatabaseSession session, string name)
        {
            // The package script runs before its body, because in Oracle a package body can only
            // be created once its specification exists.
            session.Database.ExecuteNonQuery(Repository.GetQuery(Database.DatabaseServer, string.Format("Setup.Programmability.Packages.{0}", name)));
            session.Database.ExecuteNonQuery(Repository.GetQuery(Database.DatabaseServer, string.Format("Setup.Programmability.Packages.{0}.body", name)));
        }

        public override bool Visible => false;
    }
}
