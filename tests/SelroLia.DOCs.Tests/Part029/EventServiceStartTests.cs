using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Npgsql;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.EventServiceConfig;
using SelroLia.DOCs.Model.Notification.ServerTasks.Handlers;
using SelroLia.DOCs.Model.Notification.ServerTasks.Triggers;
using SelroLia.DOCs.Tests.Helpers;
using SelroLia.DOCs.Tests.Part060;
using Xunit;

namespace SelroLia.DOCs.Tests.Part029
{
    public class EventServiceStartTests
    {
        // <root>/029_.../bin/<Configuration>, beside the setup console's <root>/070_.../bin/<Configuration>.
        static string ExePath
        {
            get
            {
                var consoleBin = Path.GetDirectoryName(SetupConsole.ExePath);
                return Path.GetFullPath(Path.Combine(consoleBin, "..", "..", "..", "029_SelroLiaDOCsEventService", "bin",
                    Path.GetFileName(consoleBin), "SelroLia.DOCs.EventService.exe"));
            }
        }

        // The event service, run as a user runs it on its settings file (EventService.config,
        // pointed at the application server's port), hosts its ServerExchange service on the port
        // its token names and logs on as the system user: the server asks it about the token and
        // opens the system session, which takes no licence. In that session it loads the system
        // and user applications and starts its task, event handler and project services; Ctrl+C
        // stops them and ends the program. Its task service runs the scheduled server tasks it reads
        // in that session: an enabled task whose trigger fires at once runs once, its result
        // written by the server into the task's record (here a system action that names no type:
        // a failed run with the model's text), and a disabled task does not run.
        [Fact]
        public void TheServiceOpensItsSystemSessionAndStopsOnCtrlC()
        {
            ServerStartTests.WithProductDatabase((name, configuration) => ServerStartTests.WithServer(name, (port, log) =>
            {
                using (var settings = new SettingsFileScope("EventService.config", PathHelper.AppDataFolderType.CommonApplicationData))
                {
                    new EventServiceConfiguration { ServerPort = port, TaskThreadCount = 1, DelayMinutes = 60 }.Save();
                    AddTask(name, "enabled", true);
                    AddTask(name, "disabled", false);

                    using (var service = ConsoleProgram.Start(ExePath, port, Path.GetDirectoryName(ExePath)))
                    {
                        var stopwatch = Stopwatch.StartNew();
                        while (!service.Output.Contains("SelroLia DOCs Event Server started.") && !service.Output.Contains("Hosting failed")
                            && stopwatch.Elapsed < TimeSpan.FromSeconds(90))
                            Thread.Sleep(300);
                        string output = service.Output;
                        Assert.True(output.Contains(": Connected") && output.Contains("User applications loaded")
                            && output.Contains("SelroLia DOCs Event Server started."), output);

                        object[] Task(string task) => PostgreSql.Query(name,
                            "SELECT \"ExecuteCount\", \"LastExecuteResult\", \"LastSuccessExecuteTime\" FROM dbo.\"ServerTasks\" WHERE \"Name\" = '" + task + "'").Single();
                        stopwatch.Restart();
                        while ((int)Task("enabled")[0] == 0 && stopwatch.Elapsed < TimeSpan.FromSeconds(60))
                            Thread.Sleep(500);
                        Assert.True((int)Task("enabled")[0] != 0, service.Output);
                        Assert.Equal(new object[] { 1, "System action is null error", DBNull.Value }, Task("enabled"));
                        Assert.Equal(0, Task("disabled")[0]);

                        var (exitCode, stopOutput) = service.Stop();
                        Assert.True(exitCode == 0 && stopOutput.Contains("SelroLia DOCs Event Server stoped."), stopOutput);
                    }
                }
            }), "docs_es029_");
        }

        // A scheduled server task as the model saves it: its trigger and action as their types'
        // names and XML.
        static void AddTask(string database, string name, bool enabled)
        {
            using (var connection = new NpgsqlConnection(PostgreSql.ServerConnectionString + ";Database=" + database))
            {
                connection.Open();
                using (var command = new NpgsqlCommand("INSERT INTO dbo.\"ServerTasks\" (\"Guid\", \"UserID\", \"Name\", \"Comment\", \"Enabled\", \"TriggerType\", " +
                    "\"TriggerXml\", \"ActionType\", \"ActionXml\", \"LastExecuteResult\", \"ExecuteCount\") VALUES (@guid, 0, @name, '', @enabled, @triggerType, " +
                    "'<ImmediatelyTrigger />', @actionType, '<SystemTaskAction />', '', 0)", connection))
                {
                    command.Parameters.AddWithValue("guid", Guid.NewGuid());
                    command.Parameters.AddWithValue("name", name);
                    command.Parameters.AddWithValue("enabled", enabled);
                    command.Parameters.AddWithValue("triggerType", typeof(ImmediatelyTrigger).AssemblyQualifiedName);
                    command.Parameters.AddWithValue("actionType", typeof(SystemTaskAction).AssemblyQualifiedName);
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
