using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerSetup.Actions.Maintenance;

using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Добавляет составной объектный ключ таблицам расширенных параметров и автопредставлениям, поддерживающим расширенные параметры.
	/// </summary>
	[DatabasePlatform(DatabaseEngine.AllSupported)]
	public class AddExtParametersValueTablesObjectKeyAction : SetupAction
	{
		private readonly Int32 _storageId;
		private readonly Boolean _checkExistence;

		/// <summary>
		/// Инициализирует экземпляр с заданным внутренним идентификатором алиаса хранимого файла для таблиц расширенных параметров.
		/// </summary>
		/// <param name="storageId">Внутренний идентификатор алиаса хранимого файла для таблиц расширенных параметров.</param>
		/// <param name="checkExistence">true, если нужно проверить существование таблицы с экземпляром объектов с составным объектным ключом.</param>
		/// <exception cref="InvalidOperationException"><paramref name="storageId"/> меньше 0.</exception>
		public AddExtParametersValueTablesObjectKeyAction(Int32 storageId, Boolean checkExistence)
		{
			// Zero is accepted. Only negative values are rejected, and they throw
			// InvalidOperationException rather than an argument exception.
			if (storageId < 0)
				throw new InvalidOperationException($"{nameof(storageId)} ({storageId}) < {0}");

			this._storageId = storageId;
			this._checkExistence = checkExistence;
		}

		/// <summary>
		/// Выполняет действие.
		/// </summary>
		/// <param name="session">Базовая сессия базы данных.</param>
		protected override void Run(DatabaseSession session)
		{
			DatabasePlatformValidator.ThrowIfPlatformNotSupportType(this.GetType(), this.Database.DatabaseServer);

			DatabaseGateway database = session.Database;
			// The builder may return null, meaning no key batch is needed. The auto-view rebuild
			// below still runs in that case.
			Batch batch = CreateExtParametersValueTablesKeyBatchBuilder.Build(database, this._storageId, this._checkExistence);

			List<Batch> batches = new List<Batch>();
			if (batch != null)
				batches.Add(batch);

			ParameterGroupsGateway gateway = new ParameterGroupsGateway(database, base.DefaultSession);
			// Only reference groups that support extended parameters are chosen. Their ids are
			// then loaded again in full detail for the view rebuild.
			IEnumerable<Int32> groups = from pg in gateway.GetParameterGroups(SelroLia.DOCs.Data.ParameterGroupType.Reference, 0, false, true).Where(x => x.SupportsExtendedParameters) select pg.Key.Id;

			foreach (var pg in gateway.GetParameterGroups(groups, true, true, true))
				gateway.BuildRecreateAutoViewsBatches(pg, batches);

			// The key batch is placed first, so the table keys exist before the auto views that
			// depend on them are recreated.
			batches.Execute();
		}

		/// <summary>
		/// Возвращает или задает булево значение, показывающее нужно ли отображать данное действие.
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
			get { return Strings.Texts.AddExtParametersValueTablesObjectKeyAction; }
		}
	}
}
