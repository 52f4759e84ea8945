/*
 * Hidden setup action that drops the external-parameter value tables of one storage. It builds a
 * batch for the given storage id and existence-check flag, then executes that batch within the
 * setup session's database.
 */
using System;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.ServerSetup.Actions.Maintenance;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Действие для удаления таблиц с данными внешних параметров у заданного хранилища.
	/// </summary>
	public class DeleteExtParametersValueTables : SetupAction
	{
		#region Конструкторы

		public DeleteExtParametersValueTables(int storageId, bool checkExistence)
		{
			// Only negative ids are rejected; zero is accepted.
			if (storageId < 0)
				throw new InvalidOperationException($"{nameof(storageId)} ({storageId}) < 0");

			_storageId = storageId;
			_checkExistence = checkExistence;
		}

		#endregion

		#region Методы

		protected override void Run(DatabaseSession session)
		{
			var batch = DropExtParametersValueTablesBatchBuilder.Build(session.Database, _storageId, _checkExistence);
			// The builder may return null, in which case nothing is executed; the existence-check
			// flag is only passed through to it.
			batch?.Execute();
		}

		#endregion

		#region Свойства

		public override bool Visible
		{
			get { return false; }
		}

		public override string ActionComment
		{
			get { return Strings.Texts.DeleteExtParametersValueTables; }
		}

		#endregion

		#region Данные

		private readonly int _storageId;
		private readonly bool _checkExistence;
		
		#endregion
	}
}
