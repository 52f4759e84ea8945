using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Npgsql;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.EventServiceConfig;
using SelroLia.DOCs.Model.References.Macros;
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
                        while (!service.Output.Contains("SelroLia DOCs Event Server started: ") && !service.Output.Contains("Hosting failed")
                            && stopwatch.Elapsed < TimeSpan.FromSeconds(90))
                            Thread.Sleep(300);
                        string output = service.Output;
                        Assert.True(output.Contains(": Connected") && output.Contains("User applications loaded")
                            && output.Contains("SelroLia DOCs Event Server started: "), output);

                        object[] Task(string task) => PostgreSql.Query(name,
                            "SELECT \"ExecuteCount\", \"LastExecuteResult\", \"LastSuccessExecuteTime\" FROM dbo.\"ServerTasks\" WHERE \"Name\" = '" + task + "'").Single();
                        stopwatch.Restart();
                        while ((int)Task("enabled")[0] == 0 && stopwatch.Elapsed < TimeSpan.FromSeconds(60))
                            Thread.Sleep(500);
                        Assert.True((int)Task("enabled")[0] != 0, service.Output);
                        Assert.Equal(new object[] { 1, SelroLia.DOCs.Resources.Strings.Messages.SystemActionIsNullError, DBNull.Value }, Task("enabled"));
                        Assert.Equal(0, Task("disabled")[0]);

                        var (exitCode, stopOutput) = service.Stop();
                        Assert.True(exitCode == 0 && stopOutput.Contains("SelroLia DOCs Event Server stoped."), stopOutput);
                    }
                }
            }), "docs_es029_");
        }

        // A C# macro of the Macros reference the setup imports, stored as the model stores it, and
        // a macro task and a server event handler (on the Users reference, its event raised for the
        // system user) that run it. The service reads the handler and its event in its system
        // session (the event is marked processed and leaves the server's list), and both actions
        // find their macro in the Macros reference by its GUID, compile and run it: the task's
        // entry searches the Macros reference, and the server writes what it returns as the
        // task's result.
        [Fact]
        public void TheServiceRunsTheActionsOfAMacroTaskAndAServerEventHandler()
        {
            const string code = "using System.Linq;\nusing SelroLia.DOCs.Model.Macros;\npublic class UsersMacro : MacroProvider\n{\n" +
                "    public UsersMacro(MacroContext context) : base(context) { }\n" +
                "    public string Macros() => string.Join(\", \", FindObjects(\"Macros\", SearchTerm(\"Name\", \"!=\", \"\")).Select(m => m[\"Name\"].ToString()));\n}";
            ServerStartTests.WithProductDatabase((name, configuration) => ServerStartTests.WithServer(name, (port, log) =>
            {
                using (var settings = new SettingsFileScope("EventService.config", PathHelper.AppDataFolderType.CommonApplicationData))
                {
                    new EventServiceConfiguration { ServerPort = port, TaskThreadCount = 1, DelayMinutes = 60 }.Save();
                    var macro = Guid.NewGuid();
                    Insert(name, "INSERT INTO dbo.\"Macros\" (\"ObjectGuid\", \"ClassID\", \"Version\", \"IsActualVersion\", \"Name\", \"Code\") " +
                        "SELECT @p0, \"PK\", 1, 1, 'users', @p1 FROM dbo.\"Classes\" WHERE \"Guid\" = @p2", macro, code, MacroTypes.Keys.CSharpMacro);
                    AddTask(name, "macro", true, typeof(MacroTaskAction), "<MacroTaskAction MacroGuid=\"" + macro + "\" EntryPoint=\"Macros\" />");
                    var handler = Insert(name, "INSERT INTO dbo.\"ServerEventHandlers\" (\"Guid\", \"Name\", \"Comment\", \"EventType\", \"EventSource\", \"Reference\", " +
                        "\"Object\", \"ActionType\", \"ActionXml\", \"Enabled\", \"UserId\", \"CreationDate\", \"Filter\", \"IsCommon\") SELECT @p0, 'handler', '', 1, 0, " +
                        "\"PK\", 0, @p1, @p2, true, 0, now(), '', true FROM dbo.\"ParameterGroups\" WHERE \"Guid\" = @p3 RETURNING \"PK\"", Guid.NewGuid(),
                        typeof(MacroTaskAction).AssemblyQualifiedName, "<MacroTaskAction MacroGuid=\"" + macro + "\" EntryPoint=\"Macros\" />", SystemParameterGroups.Users);
                    Insert(name, "INSERT INTO dbo.\"RaisedServerEvents\" (\"EventHandlerId\", \"ObjectId\") SELECT @p0, \"Id\" FROM dbo.\"Users\" WHERE \"FullName\" = 'System'", handler);

                    using (var service = ConsoleProgram.Start(ExePath, port, Path.GetDirectoryName(ExePath)))
                    {
                        object[] Task() => PostgreSql.Query(name, "SELECT \"ExecuteCount\", \"LastExecuteResult\" FROM dbo.\"ServerTasks\" WHERE \"Name\" = 'macro'").Single();
                        var stopwatch = Stopwatch.StartNew();
                        while (((int)Task()[0] == 0 || PostgreSql.Query(name, "SELECT \"PK\" FROM dbo.\"RaisedServerEvents\"").Any()) && stopwatch.Elapsed < TimeSpan.FromSeconds(150))
                            Thread.Sleep(500);
                        Assert.Equal(1, Task()[0]);
                        Assert.Equal("users", Task()[1]);
                        Assert.Empty(PostgreSql.Query(name, "SELECT \"PK\" FROM dbo.\"RaisedServerEvents\""));
                        Assert.Equal(0, service.Stop().ExitCode);
                    }
                }
            }), "docs_es029_");
        }

        // A scheduled server task as the model saves it: its trigger and action as their types'
        // names and XML.
        static void AddTask(string database, string name, bool enabled, Type actionType = null, string actionXml = "<SystemTaskAction />") =>
            Insert(database, "INSERT INTO dbo.\"ServerTasks\" (\"Guid\", \"UserID\", \"Name\", \"Comment\", \"Enabled\", \"TriggerType\", " +
                "\"TriggerXml\", \"ActionType\", \"ActionXml\", \"LastExecuteResult\", \"ExecuteCount\") VALUES (@p0, 0, @p1, '', @p2, @p3, " +
                "'<ImmediatelyTrigger />', @p4, @p5, '', 0)", Guid.NewGuid(), name, enabled, typeof(ImmediatelyTrigger).AssemblyQualifiedName,
                (actionType ?? typeof(SystemTaskAction)).AssemblyQualifiedName, actionXml);

        static object Insert(string database, string sql, params object[] values)
        {
            using (var connection = new NpgsqlConnection(PostgreSql.ServerConnectionString + ";Database=" + database))
            {
                connection.Open();
                using (var command = new NpgsqlCommand(sql, connection))
                {
                    for (int i = 0; i < values.Length; i++)
                        command.Parameters.AddWithValue("p" + i, values[i]);
                    return command.ExecuteScalar();
                }
            }
        }
    }
}
