/*
 * Creates database packages from query text stored in the repository. For each package name, the
 * definition stored under "Setup.Programmability.Packages." plus the name runs first, and then its
 * ".body" entry. The constructor flag chooses which packages run: a first execution builds MNT,
 * FS, AR and ARC in that order, while a second execution rebuilds only ARC.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class CreateOraclePackages : SetupAction
    {
        /// <summary>
        /// Fixed at construction; when true, Run recreates only the ARC package.
        /// </summary>
        private readonly bool _secondExecution;

        public override string Name { get; set; } = Texts.ActionCreateOraclePackages;

        public CreateOraclePackages(bool secondExecution = false)
        {
            _secondExecution = secondExecution;
        }

        protected override void Run(DatabaseSession session)
        {
            if (!_secondExecution)
            {
                CreatePackage(session, "MNT");
                CreatePackage(session, "FS");
                CreatePackage(session, "AR");
                CreatePackage(session, "ARC");
            }
            else
            {
                CreatePackage(session, "ARC");
            }
        }

        private void CreatePackage(DatabaseSession session, string name)
        {
            // Both texts are fetched with validation mode None, so the stored package text is
            // handed to RawQuery without SQL validation.
            string queryDataDefinition = Repository.GetQuery(DatabaseServer, "Setup.Programmability.Packages." + name, Server.Common.Validators.SqlValidatorMode.None);
            string queryDataCreation = Repository.GetQuery(DatabaseServer, "Setup.Programmability.Packages." + name + ".body", Server.Common.Validators.SqlValidatorMode.None);

            var commandDataDefinition = new RawQuery(Database, queryDataDefinition, true);
            // The definition query is executed before the body query, so the body is created after
            // the package definition it belongs to.
            commandDataDefinition.ExecuteNonQuery(false);

            var commandCreateData = new RawQuery(Database, queryDataCreation, true);
            commandCreateData.ExecuteNonQuery(false);
        }

        public override bool Visible => true;
        public override string ActionComment => Name;
    }
}
