/*
 * Shared steps of the console tools' main flow: matching command-line switches to actions,
 * reporting a created configuration template and printing a summary of the connected database
 * server. Output goes through the OutputHelper resolved from DI.Container. For the database
 * summary, the same values are repeated into the log through LoggerHelper. CreateNewTemplate ends
 * the process through AppTerminateHelper with exit code 0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Autofac;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.Server.Common;
using static ConsoleCommons.Consts;

namespace ConsoleCommons.Helpers
{
    public class Engine
    {
        /// <summary>
        /// Обработка одного переключателя
        /// </summary>
        /// <param name="switches">Список переключателей</param>
        /// <param name="switch">Проверяемый переключатель</param>
        /// <param name="action">Действие</param>
        public virtual void ProcessSwitch(List<string> switches, string @switch, Action action)
        {
            //Если один из переключателей равен проверяемому, выполняем
            if (switches.Exists(item => item.Equals(@switch, StringComparison.InvariantCultureIgnoreCase) ||
                    item.Equals("/" + @switch, StringComparison.InvariantCultureIgnoreCase) ||
                    item.Equals("\\" + @switch, StringComparison.InvariantCultureIgnoreCase)))
            {
                // A switch matches in bare, slash or backslash form, ignoring case. For "go", the
                // values "GO", "/go" and "\Go" match, but "-go" does not. The action runs at most
                // once per call, even if the switch is repeated.
                action.Invoke();
            }
        }

        /// <summary> Создает заготовку конфигурационного файла </summary>
        /// <param name="templateFileName">Имя файла шаблона</param>
        public virtual void CreateNewTemplate(string templateFileName)
        {
            // The method only prints the message and the template name; Quit(0) then waits for a
            // key and ends the process with code 0.
            var outputHelper = DI.Container.Resolve<OutputHelper>();

            outputHelper.WriteLn("Создан шаблон файла конфигурации");
            outputHelper.WriteLn(templateFileName, ConsoleColor.White);
            DI.Container.Resolve<AppTerminateHelper>().Quit(0);
        }

        /// <summary>
        /// Выводит информацию о сервере баз данных
        /// </summary>
        /// <param name="databaseInfo">Сервер баз данных</param>
        public virtual void WriteDatabaseInfo(DatabaseInfo databaseInfo)
        {
            var outputHelper = DI.Container.Resolve<OutputHelper>();

            // The session is held open for the whole report and is disposed when the block ends,
            // including when a read or write throws.
            using (databaseInfo.Database.CreateSession(null, true, IsolationLevel.Unspecified))
            {
                outputHelper.WriteLn("Информация о сервере баз данных:   ", ConsoleColor.Gray);
                outputHelper.WriteLn($"{databaseInfo.ServerDetails}", ConsoleColor.White);

                outputHelper.Write("Сервер:                            ", ConsoleColor.Gray);
                outputHelper.Write($"{databaseInfo.Server}", ConsoleColor.White);
                // The port is printed only when it is positive, while the log line below always
                // includes it. For example, a port of 0 prints just the server name but logs
                // "server:0".
                if (databaseInfo.Port > 0)
                {
                    outputHelper.Write(":", ConsoleColor.Gray);
                    outputHelper.Write($"{databaseInfo.Port}", ConsoleColor.Yellow);
                }
                // The Write calls above leave the line open; this call ends it.
                outputHelper.WriteLine();

                outputHelper.Write("Версия сервера баз данных:         ", ConsoleColor.Gray);
                outputHelper.WriteLn($"{databaseInfo.Database.ServerVersionString}", ConsoleColor.White);
                outputHelper.WriteLine();

                outputHelper.Write("База данных:                       ", ConsoleColor.Gray);
                outputHelper.WriteLn($"{databaseInfo.DatabaseName}", ConsoleColor.White);
                outputHelper.Write("Версия базы данных:                ", ConsoleColor.Gray);
                outputHelper.WriteLn($"{databaseInfo.DatabaseVersion}", ConsoleColor.White);
                outputHelper.Write("Версия программы:                  ", ConsoleColor.Gray);
                outputHelper.WriteLn($"{databaseInfo.ProgramVersion}", ConsoleColor.White);
                outputHelper.WriteLine();

                outputHelper.WriteLn("Подробности базы:", ConsoleColor.White);
                outputHelper.WriteLn($"{databaseInfo.DatabaseDetails}", ConsoleColor.Gray);
                outputHelper.WriteLine();

                // The same values are logged after the console output, still inside the session.
                LoggerHelper.LogInformation("Информация о сервере баз данных:   {0}", databaseInfo.ServerDetails);
                LoggerHelper.LogInformation("Сервер:                            {0}:{1}", databaseInfo.Server, databaseInfo.Port);
                LoggerHelper.LogInformation("Версия сервера баз данных:         {0}", databaseInfo.Database.ServerVersionString);
                LoggerHelper.LogInformation("База данных:                       {0}", databaseInfo.DatabaseName);
                LoggerHelper.LogInformation("Версия базы данных:                {0}", databaseInfo.DatabaseVersion);
                LoggerHelper.LogInformation("Версия программы:                  {0}", databaseInfo.ProgramVersion);
                LoggerHelper.LogInformation("Подробности базы:");
                LoggerHelper.LogInformation(databaseInfo.DatabaseDetails);
            }
        }
    }
}
