using System;
using System.Data;
using SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.ServerSetup.Actions.Maintenance;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Создаёт таблицы для хранения значений параметров дополнительных реквизитов
	/// </summary>
	public class CreateExtParametersValueTables : SetupAction
	{
		/// <summary>Идентификатор хранилища дополнительных параметров для обновления</summary>
		private readonly int _storageId;
		/// <summary>Проверять существование таблиц?</summary>
		private readonly bool _checkExistence;

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="storageId">Идентификатор хранилища дополнительных параметров для обновления</param>
		/// <param name="checkExistence">Проверять существование таблиц?</param>
		public CreateExtParametersValueTables(int storageId, bool checkExistence)
		{
			// A negative id is rejected here in the constructor, so a bad value fails before any
			// database work is queued.
			if (storageId < 0)
			{
				throw new InvalidOperationException($"{nameof(storageId)} ({storageId}) < {0}");
			}

			_storageId = storageId;
			_checkExistence = checkExistence;
		}

		/// <summary>
		/// The builder decides which tables to create; a null batch means nothing to do, and the
		/// call is skipped.
		/// </summary>
		protected override void Run(DatabaseSession session)
		{
			var batch = CreateExtParametersValueTablesBatchBuilder.Build(session.Database, _storageId, _checkExistence);

			// IsolationLevel.Unspecified leaves the choice of isolation to the batch and the
			// provider.
			batch?.Execute(isolationLevel: IsolationLevel.Unspecified);
		}

		#region Конфигурация

		/// <summary>Невидимое действие</summary>
		public override bool Visible
		{
			get
			{
				return false;
			}
		}

		/// <summary>Текст операции, для отображения во вложенных действиях</summary>
		public override string ActionComment
		{
			get { return Texts.CreateExtParametersValueTablesAction; }
		}

		#endregion
	}
}
