using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using DatabaseEngine = SelroLia.DOCs.Database.DatabaseEngine;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Queries;
using SelroLia.DOCs.ServerSetup.Actions;
using DatabaseObjectsFields = SelroLia.DOCs.DatabaseObjects.Fields;

using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Проверяет системную таблицу с группами параметров на наличие колонки, которая должна была быть переименована с ключевым словом mysql ParameterGroups_InstancesKey на ParameterGroups_IsObjectsInstancesImplementationGroup.
	/// </summary>
	[DatabasePlatform(DatabaseEngine.AllSupported)]
	public class CheckParameterGroupsInstancesColumnAction : SetupAction
	{
		private const String _isObjectsInstancesImplementationNamePart = "isobjectsin";

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="CheckParameterGroupsInstancesColumnAction"/>
        /// </summary>
        public CheckParameterGroupsInstancesColumnAction()
		{
		}

		/// <summary>
		/// Выполняет действие.
		/// </summary>
		/// <param name="session">Базовая сессия базы данных.</param>
		protected override void Run(DatabaseSession session)
		{
			String parameterGroupsTableName = SystemTables.ParameterGroups.EnumToString();
			var fieldsNmes = TableDescriptionQuery.GetTableColumnsNames(parameterGroupsTableName, session.Database);

            // The field is matched by the case-insensitive fragment "isobjectsin" in any column
            // name. When no column matches, the field is added from scratch and the step stops
            // there.
            if (fieldsNmes.Find(x => x.Contains(_isObjectsInstancesImplementationNamePart,  StringComparison.CurrentCultureIgnoreCase)) == null)
            {
                // This runs as a nested action against the same database and not through the
                // action group.
                new AddSystemTableFieldAction(SystemTables.ParameterGroups, DatabaseObjectsFields.ParameterGroups.IsObjectsInstancesImpl, true)
                {
                    Database = session.Database,
                }.Run();

				return;
			}

			String correctParameterGroupColumnName = DatabaseObjectsFields.ParameterGroups.IsObjectsInstancesImpl.EnumToString();

			String wrongParameterGroupOwnColumnName = fieldsNmes.Find(x => x.Contains(_isObjectsInstancesImplementationNamePart, StringComparison.CurrentCultureIgnoreCase));
			// When the name already matches the expected spelling exactly, nothing is renamed.
			// Only a column that differs, for example in case, is renamed.
			if (wrongParameterGroupOwnColumnName == null || wrongParameterGroupOwnColumnName == correctParameterGroupColumnName)
				return;

			new RenameFieldAction(parameterGroupsTableName, wrongParameterGroupOwnColumnName, correctParameterGroupColumnName, true)
			{
				Database = session.Database,
			}.Run();
		}
		
		/// <summary>
		/// Значение, указывающее, следует ли отображать это действие
		/// </summary>
		public override Boolean Visible
		{
			get { return false; }
		}
		
		/// <summary>
		/// Комментарий действия.
		/// </summary>
		public override String ActionComment
		{
			get { return Strings.Texts.CheckParameterGroupsInstancesColumnAction; }
		}
	}
}
