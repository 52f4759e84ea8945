/*
 * Runs a versioned database update named by an enum member whose name has the form Name_Number.
 * The constructor splits that name into UpdateName and UpdateVersion, which then build the
 * resource name and the action comment. At run time the availability analyzer is asked first. A
 * refused version is logged as skipped, and the base creation logic does not run.
 */
namespace SelroLia.DOCs.ServerSetup.Actions
{
    using NLog.Extensions;
    using System;
    using SelroLia.DOCs.Database;
    using SelroLia.DOCs.Server.Common.Actions;
    using SelroLia.DOCs.Data;

    /// <summary>
    /// Класс для отработки объектов обновления <see cref="Common.Actions.UpdateAction"/>
    /// </summary>
    public class UpdateDatabaseObjectAction<TObjectEnum> : CreateDatabaseObjectAction<TObjectEnum>
    {
        public UpdateDatabaseObjectAction(TObjectEnum updateAction, DatabaseEngine engine) :
            base(updateAction, string.Empty, engine)
        {
            // Runs in the constructor so that UpdateName and UpdateVersion are set before
            // ResourceName, ActionComment or Run read them.
            ParseParameters();
        }

        /// <summary>
        /// Объект обновления
        /// </summary>
        public string UpdateName { get; private set; }

        /// <summary>
        /// Версия обновления
        /// </summary>
        public int UpdateVersion { get; private set; }

        /// <summary>
        /// Имя ресурса комментария
        /// </summary>
        protected override string ResourceName => $"Update.Version_{UpdateVersion}.{UpdateName}" ;

        public override bool Visible => false;

        protected override void Run(DatabaseSession session)
        {
            if (!UpdateDatabaseObjectActionAvailabilityAnalyzer.UpdateAvailable(session,UpdateVersion))
            {
                NLogHelper.Log.Warn(string.Format(ServerResources.Strings.Texts.DatabaseUpdateVersionSkipped, UpdateName, UpdateVersion));
                return;
            }

            base.Run(session);
        }

        /// <summary>
        /// Разработка параметров обновления - имени обновления и версии
        /// </summary>
        private void ParseParameters()
        {
            // A member such as Foo_15057 gives UpdateName "Foo" and UpdateVersion 15057. A name
            // without '_' fails on the index, and a non-numeric second part fails in
            // Convert.ToInt32.
            var updateParams = CreatedObject.ToString().Split('_');

            UpdateName = updateParams[0];
            UpdateVersion = System.Convert.ToInt32(updateParams[1]);
        }

        public override string ActionComment => string.Format(ServerResources.Strings.Texts.UpdatingVersion,
                                                        UpdateName, UpdateVersion);
    }
}
