/*
 * Removes this database's SQL Server Agent job from the msdb database on the given server. It
 * connects to msdb with the supplied credentials and lists all jobs through sp_help_job. While
 * reading, it counts the jobs whose names start with a fixed prefix and remembers the id of the
 * job named with that prefix plus this database's name. If that job exists, it is deleted with
 * sp_delete_job. When it was the only job carrying the prefix, a fixed login is dropped as well.
 * The class overrides the parameterless Run and opens its own connection instead of using a setup
 * session.
 */
using System;
using System.Text;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.ServerResources.Strings;
using static SelroLia.DOCs.Database.DatabaseGateway;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class DeleteSqlServerJobAction : SetupAction
    {
        public DeleteSqlServerJobAction( string server, string user, string password )
        {
            _server = server;
            _user = user;
            _password = password;
        }

        public override void Run()
        {
            // The connection targets msdb on port 1433, the SQL Server default, and uses the
            // supplied user and password rather than the setup database's connection.
            using ( DatabaseGateway database = CreateSqlGateway( _server, "msdb", _user, _password, 1433, 600 ) )
            {
                using ( DatabaseSession session = new DatabaseSession( database ) )
                {
                    Guid jobId = Guid.Empty;
                    int jobCount = 0;

                    using ( var reader = database.ExecuteReader( database.Naming.GetProcedure( "sp_help_job" ), timeout: -1, shortDescription: "" ) )
                    {
                        string prefix = "T-FLEX DOCs 18 Job ";
                        string name = prefix + Database.DatabaseName;

                        // jobCount includes every job with the prefix, including the one being
                        // removed. The name match is case-insensitive; if several jobs match, the
                        // last one read wins.
                        while ( reader.Read() )
                        {
                            string jobName = reader.GetString( reader.GetOrdinal( "name" ) );
                            if ( jobName.StartsWith( prefix ) )
                            {
                                jobCount++;
                                if ( string.Compare( jobName, name, true ) == 0 )
                                    jobId = reader.GetGuid( reader.GetOrdinal( "job_id" ) );
                            }
                        }
                    }

                    // When no job carries this database's name, the method returns, and neither
                    // the job nor the login is deleted.
                    if ( jobId == Guid.Empty )
                        return;

                    database.ExecuteNonQuery( database.Naming.GetProcedure( "sp_delete_job", database.Escape( jobId ) ), timeout: -1, shortDescription: "" );

                    // A count of 1 means the deleted job was the last one with the prefix, so the
                    // shared login can be dropped.
                    if ( jobCount == 1 )
                        database.ExecuteNonQuery( _dropLoginQuery, timeout: -1, shortDescription: "" );
                }
            }
        }

        /// <summary>
        /// The script drops the login only if it is listed in master..syslogins, and its empty
        /// CATCH block means a failed drop raises no error.
        /// </summary>
        private const string _dropLoginQuery =
            "IF (EXISTS(SELECT * FROM master..syslogins WHERE name = '2DD49E91-F9C7-4C8A-B5C4-242B244E00CC')) \r\n" +
            "BEGIN \r\n" +
            "	BEGIN TRY \r\n" +
            "		DROP LOGIN [2DD49E91-F9C7-4C8A-B5C4-242B244E00CC]; \r\n" +
            "    END TRY \r\n" +
            "    BEGIN CATCH \r\n" +
            "    END CATCH; \r\n" +
            "END";

        public override bool Visible => false;

        public override string ActionComment => Texts.DeleteSqlServerJobAction;

        private readonly string _server;
        private readonly string _user;
        private readonly string _password;
    }
}
