/*
 * Removes the SQL Server Agent job that belongs to the current database. It connects to msdb with
 * the server and credentials given at construction rather than through the action's own database.
 * Run lists all jobs with sp_help_job, counts those whose name starts with a fixed prefix, and
 * remembers the id of the job named that prefix plus the database name. It deletes that job with
 * sp_delete_job and, when it was the only job with the prefix, also drops a fixed login.
 */
using System;
using System.Data.Common;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public class DeleteSqlServerJobAction : SetupAction
    {
        private string _server;
        private string _user;
        private string _password;

        public DeleteSqlServerJobAction(string server, string user, string password)
        {
            _server = server;
            _user = user;
            _password = password;
        }

        /// <summary>
        /// Overrides the parameterless Run, so no toolkit session is passed in. The gateway and
        /// session opened here are disposed when Run returns.
        /// </summary>
        public override void Run()
        {
            using (var gate = DatabaseGateway.CreateSqlGateway(_server, "msdb", _user, _password, 1433))
            {
                using (var session = new DatabaseSession(gate))
                {
                    Guid jobGuid = Guid.Empty;
                    int jobCount = 0;

                    using (DbDataReader reader = gate.ExecuteReader(
                        gate.GetProcedure("sp_help_job"), 
                        -1))
                    {
                        string defaultJobNamePattern = 
                            string.Format("{0} {1} ", "T-FLEX DOCs 15", "Job");
                        string currentJobName = defaultJobNamePattern + Database.DatabaseName;
                        while (reader.Read())
                        {
                            string jobName = reader.GetString(reader.GetOrdinal("name"));
                            // The prefix test uses StartsWith as is, while the comparison with the
                            // current job name ignores case.
                            if (jobName.StartsWith(defaultJobNamePattern))
                            {
                                jobCount++;
                                if (string.Compare(jobName, currentJobName, ignoreCase: true) == 0)
                                {
                                    jobGuid = reader.GetGuid(reader.GetOrdinal("job_id"));
                                }
                            }
                        }
                    }

                    // When no job matches, nothing is deleted and the login is left alone.
                    if (jobGuid == Guid.Empty)
                    {
                        return;
                    }
                    gate.ExecuteNonQuery(
                        gate.GetProcedure("sp_delete_job", gate.Escape(jobGuid)), -1);

                    // jobCount includes the job just deleted, so a count of 1 means no other job
                    // with the prefix remains.
                    if (jobCount == 1)
                        gate.ExecuteNonQuery(DropLoginQuery, -1);
                }
            }
        }

        public override bool Visible
        {
            get { return false; }
        }

        private string DropLoginQuery
        {
            get
            {
                // The login is dropped only if it is present, and the TRY/CATCH block swallows any
                // failure of the drop.
                return "IF (EXISTS(SELECT * FROM master..syslogins WHERE name = '2DD49E91-F9C7-4C8A-B5C4-242B244E00CC')) \r\nBEGIN \r\n\tBEGIN TRY \r\n\t\tDROP LOGIN [2DD49E91-F9C7-4C8A-B5C4-242B244E00CC]; \r\n    END TRY \r\n    BEGIN CATCH \r\n    END CATCH; \r\nEND";
            }
        }
    }
}
