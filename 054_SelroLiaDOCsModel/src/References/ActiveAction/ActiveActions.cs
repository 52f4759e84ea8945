using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Utils;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.ActiveAction
{
	/// <summary>
	/// Справочник "Активные действия процессов".
	/// </summary>
	/// <seealso cref="SpecialReference{ActiveActionReferenceObject}" />
	public class ActiveActionsReference : SpecialReference<ActiveActionReferenceObject>
	{
		/// <summary>
		/// One filter is built per server connection on first use and shared afterwards, so every
		/// query on that connection sees the same term list.
		/// </summary>
		private static readonly ServerConnectionDictionary<Filter> _filters = new ServerConnectionDictionary<Filter>();

		/// <summary>
		/// Snapshot of one active action taken when the cache is filled: the engaged object GUIDs
		/// are read once, while the procedure states load lazily on first access.
		/// </summary>
		private class ActiveActionsForObjectsCacheItem
		{
			private WaitActionObject[] _states;

			public ActiveActionsForObjectsCacheItem(ActiveActionReferenceObject activeAction)
			{
				ActiveAction = activeAction;

				// Only engaged entries count; an action whose list has no engaged entries gets an
				// empty array and is dropped when the cache is built.
				DataObjectGuids = activeAction
					.GetData()
					.ObjectsList
					.Where(oi => oi.IsEngaged)
					.Select(oi => oi.ObjectGuid)
					.ToArray();
			}

			public ActiveActionReferenceObject ActiveAction { get; }

			public Guid[] DataObjectGuids { get; }

			/// <summary>
			/// A null from GetStates becomes an empty array, so later calls neither query again nor
			/// get null; a miss is simply no match.
			/// </summary>
			public WaitActionObject[] States => _states ?? (_states = GetStates() ?? Array.Empty<WaitActionObject>());

			private WaitActionObject[] GetStates()
			{
				// Any missing link in the chain (no action, no process, no procedure) yields null
				// rather than an exception.
				var procedure = ActiveAction?.StorageProcess?.StorageProcedure;

				if (procedure == null)
					return null;

				var states = procedure.ProcedureStatesReference;

				// These fields and the user access link are requested before the search so the
				// loaded states carry them; changing the load settings after FindByClass has no
				// effect on this result.
				states.LoadSettings.AddParameters(WaitActionObject.Fields.CommandLocation,
					WaitActionObject.Fields.MenuName,
					WaitActionObject.Fields.MenuDeny);

				states.LoadSettings.CheckLink(WaitActionObject.Relations.UsersAccess, false);

				return states.FindByClass<WaitActionObject>(StateTypes.Keys.WaitAction).ToArray();
			}
		}

		/// <summary>
		/// Per-connection cache that stays filled until ClearCachedActiveActionsForObjects is
		/// called for that connection; entries never refresh on their own.
		/// </summary>
		private static readonly ServerConnectionDictionary<ActiveActionsForObjectsCacheItem[]> _activeActionsForObjectsCache = new ServerConnectionDictionary<ActiveActionsForObjectsCacheItem[]>();

		public static readonly Guid ReferenceGuid = new Guid("f6cc44ca-886b-404f-89e2-593e1754d278");

		/// <summary>
		/// Указывает, можно ли повторить запрос при взаимной блокировке.
		/// </summary>
		protected internal sealed override bool CanRetryRequestOnDeadlock => true;

		/// <summary>
		/// Возвращает фильтр для таблицы активных действий процессов.
		/// </summary>
		/// <param name="connection">Соединение с сервером.</param>
		/// <returns>Фильтр для таблицы активных действий процессов.</returns>
		public static Filter GetFilterInstance(ServerConnection connection)
		{
			// Throws ArgumentException when the reference or one of the required links is not in
			// the catalogue; a throw caches nothing, so the next call tries again.
			return _filters.GetOrAdd(connection, () =>
			{
				ReferenceInfo activeActionsReferenceInfo = connection.ReferenceCatalog.Find(ReferenceGuid);

				if (activeActionsReferenceInfo == null)
					throw new ArgumentException(string.Format(Strings.Messages.ReferenceNotFoundFormat, ReferenceGuid));

				ParameterGroup activeActionsGroup = activeActionsReferenceInfo.Description;

				// Two paths from the same root: statusPath goes to the class of the procedure
				// states, stepStatePath stops at the process status field.
				ReferencePath statusPath = new ReferencePath(activeActionsReferenceInfo);
				ReferencePath stepStatePath = new ReferencePath(activeActionsReferenceInfo);

				ParameterGroup processGroup = activeActionsGroup.FindRelation(ProcessReferenceObject.Relations.ActiveActions);

				if (processGroup == null)
					throw new ArgumentException(string.Format(Strings.Messages.LinkNotFoundFormat, ProcessReferenceObject.Relations.ActiveActions));

				statusPath.AddGroup(processGroup);

				stepStatePath.AddGroup(processGroup);
				// The status parameter is taken from the process group before processGroup is
				// reassigned to the procedure link below; reordering these steps would read it
				// from the wrong group.
				stepStatePath.AddParameter(processGroup.SlaveGroup.Parameters.Find(ProcessReferenceObject.Fields.Status));

				processGroup = processGroup.SlaveGroup.FindRelation(ProcessReferenceObject.Relations.Procedure);

				if (processGroup == null)
					throw new ArgumentException(string.Format(Strings.Messages.LinkNotFoundFormat, ProcessReferenceObject.Relations.Procedure));

				statusPath.AddGroup(processGroup);

				processGroup = processGroup.SlaveGroup.FindRelation(ProcedureReferenceObject.RelationKeys.ProcedureStates);

				if (processGroup == null)
					throw new ArgumentException(string.Format(Strings.Messages.ObjectListNotFoundFormat, ProcedureReferenceObject.RelationKeys.ProcedureStates));

				statusPath.AddGroup(processGroup);
				statusPath.AddParameter(processGroup.Parameters.Find(SystemParameterType.Class));

				var result = new Filter(activeActionsGroup);

				result.Terms.Add(new ReferenceObjectTerm(activeActionsGroup)
				{
					Path = statusPath,
					Operator = ComparisonOperator.Equal,
					Value = StateTypes.Keys.WaitAction
				});

				// Also drops active actions whose process status equals 2.
				result.Terms.Add(new ReferenceObjectTerm(activeActionsGroup)
				{
					Path = stepStatePath,
					Operator = ComparisonOperator.NotEqual,
					Value = 2
				});

				return result;
			});
		}

		/// <summary>
		/// Выполняет запрос к БД для получения ожидаемых и выполняемых процессами действий, относящихся к указанным объектам.
		/// </summary>
		/// <param name="connection">Соединение к серверу.</param>
		/// <param name="objects">Коллекция объектов справочников воздействия.</param>
		/// <param name="token">Токен для операции отмены.</param>
		/// <returns>Словарь, в котором ключом является объект-реализация справочника (типа <see cref="ActiveActionReferenceObject"/>), а значением – объект-состояние процедуры процесса (типа <see cref="WaitActionObject"/>).</returns>
		/// <exception cref="ArgumentNullException">connection</exception>
		public static IDictionary<ActiveActionReferenceObject, WaitActionObject> GetActiveActionsForObjects(ServerConnection connection, IEnumerable<ReferenceObject> objects, CancellationToken token)
		{
			if (connection == null)
				throw new ArgumentNullException(nameof(connection));

			var result = new Dictionary<ActiveActionReferenceObject, WaitActionObject>();

			// Empty or null input returns an empty dictionary before any server request.
			if (objects.IsNullOrEmpty())
				return result;

			// If the procedures reference is missing or not active, the result is empty instead of
			// an error.
			if (token.IsCancellationRequested || !CheckReference(connection, ProceduresReference.ReferenceGuid))
				return result;

			var activeActions = new ActiveActionsReference(connection).Find(GetFilterInstance(connection)).OfType<ActiveActionReferenceObject>().ToArray();

			var states = new Dictionary<ReferenceObject, WaitActionObject[]>(activeActions.Length);

			foreach (ActiveActionReferenceObject activeAction in activeActions)
			{
				if (token.IsCancellationRequested)
					return result;

				var data = activeAction.GetData();

				var dataObjectGuids = data.ObjectsList.Where(oi => oi.IsEngaged).Select(oi => oi.ObjectGuid).ToArray();

				// An action matches only when every requested object is among its engaged objects;
				// the action may hold more objects than were requested.
				if (!objects.All(ro => dataObjectGuids.Contains(ro.Guid)))
					continue;

				ProcessReferenceObject process = activeAction.StorageProcess;

				if (process == null)
					continue;

				if (token.IsCancellationRequested)
					return result;

				// States are cached under both the process and its procedure, so several processes
				// sharing one procedure load its states only once per call.
				if (!states.TryGetValue(process, out WaitActionObject[] processStates))
				{
					ProcedureReferenceObject procedure = process.StorageProcedure;

					if (procedure == null)
						continue;

					if (token.IsCancellationRequested)
						return result;

					if (!states.TryGetValue(procedure, out processStates))
					{
						processStates = procedure.ProcedureStatesReference.FindByClass<WaitActionObject>(StateTypes.Keys.WaitAction).ToArray();

						states.Add(process, processStates);
						states.Add(procedure, processStates);
					}
				}

				// StepGuid is read with .Value, so a null StepGuid throws
				// InvalidOperationException.
				Guid stepGuid = activeAction.StepGuid.Value;

				WaitActionObject state = processStates.FirstOrDefault(ws => ws.Guid == stepGuid);

				// The action's step must be a wait-action state of its own procedure; other steps
				// are skipped.
				if (state != null)
					result.Add(activeAction, state);
			}

			return result;
		}

		private static bool CheckReference(ServerConnection connection, Guid referenceGuid)
		{
			ReferenceInfo referenceInfo = connection.ReferenceCatalog.Find(referenceGuid);

			return referenceInfo != null && referenceInfo.ActivityStatus == GroupActivityStatus.Normal;
		}

		/// <summary>
		/// Получает из кэша ожидаемые и выполняемые процессами действия, относящиеся к указанным объектам. Если кэш отсутствует, то будет выполнен запрос к серверу, а результат попадет в кэш.
		/// </summary>
		/// <param name="connection">Соединение к серверу.</param>
		/// <param name="objects">Коллекция объектов справочников воздействия.</param>
		/// <param name="token">Токен для операции отмены.</param>
		/// <returns>Словарь, в котором ключом является объект-реализация справочника (<see cref="ActiveActionReferenceObject"/>), а значением – объект-состояние процедуры процесса (<see cref="WaitActionObject"/>).</returns>
		/// <exception cref="ArgumentNullException">connection</exception>
		public static IDictionary<ActiveActionReferenceObject, WaitActionObject> GetCachedActiveActionsForObjects(ServerConnection connection, IEnumerable<ReferenceObject> objects, CancellationToken token)
		{
			if (connection == null)
				throw new ArgumentNullException(nameof(connection));

			var result = new Dictionary<ActiveActionReferenceObject, WaitActionObject>();

			if (objects.IsNullOrEmpty())
				return result;

			if (token.IsCancellationRequested || !CheckReference(connection, ProceduresReference.ReferenceGuid))
				return result;

			// The server is queried only on the first call for a connection; later calls filter
			// the cached snapshot, so new or finished actions appear only after the cache is
			// cleared.
			var activeActions = _activeActionsForObjectsCache.GetOrAdd(connection, () =>
			{
				var reference = new ActiveActionsReference(connection);

				return reference
					.Find(GetFilterInstance(connection))
					.OfType<ActiveActionReferenceObject>()
					.Select(aa => new ActiveActionsForObjectsCacheItem(aa))
					.Where(i => i.DataObjectGuids.Length > 0)
					.ToArray();
			});

			if (token.IsCancellationRequested)
				return result;

			// The GUIDs are copied once so the input sequence is enumerated only once, not again
			// for each cached item.
			var objectsGuids = objects.Select(ro => ro.Guid).ToArray();

			foreach (ActiveActionsForObjectsCacheItem item in activeActions)
			{
				if (token.IsCancellationRequested)
					return result;

				var cacheObjects = item.DataObjectGuids;

				// Same all-objects-contained rule as the uncached query.
				if (!objectsGuids.All(g => cacheObjects.Contains(g)))
					continue;

				Guid stepGuid = item.ActiveAction.StepGuid.Value;

				// The first access to States may query the server for that procedure; after that
				// the array is reused from the cache.
				WaitActionObject state = item.States.FirstOrDefault(ws => ws.Guid == stepGuid);

				if (state != null)
					result.Add(item.ActiveAction, state);
			}

			return result;
		}

		/// <summary>
		/// Очищает кэш ожидаемых и выполняемых процессами действий, относящихся к указанным объектам.
		/// </summary>
		/// <param name="connection">Соединение к серверу.</param>
		/// <exception cref="ArgumentNullException">connection</exception>
		public static void ClearCachedActiveActionsForObjects(ServerConnection connection)
		{
			if (connection == null)
				throw new ArgumentNullException(nameof(connection));

			_activeActionsForObjectsCache.Remove(connection);
		}

		/// <summary>
		/// Создает экземпляр класса ActiveActionsReference.
		/// </summary>
		/// <seealso cref="ActiveActionsReference(ServerConnection)"/>
		[Obsolete]
		public ActiveActionsReference() : base(ServerGateway.Connection, ReferenceGuid)
		{
		}

		/// <summary>
		/// Создает экземпляр класса ActiveActionsReference для указанного соединения с сервером.
		/// </summary>
		/// <param name="connection">Соединение с сервером.</param>
		/// <seealso cref="ActiveActionsReference()"/>
		public ActiveActionsReference(ServerConnection connection) : base(connection, ReferenceGuid)
		{
		}

		private ActiveActionsReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		/// <summary>
		/// Классы, которые присутствуют в списке.
		/// </summary>
		public new ActiveActionTypes Classes => (ActiveActionTypes)base.Classes;

		/// <summary>
		/// Создает для указанного класса объекта справочника.
		/// </summary>
		/// <param name="classObject">Класс объектов справочника.</param>
		/// <returns>Объект справочника.</returns>
		protected override ActiveActionReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			if (classObject as ActiveActionType == null)
				return null;

			return new ActiveActionReferenceObject(this);
		}

		/// <summary>
		/// Создает экземпляры классов <see cref="ActiveActionsReference"/> и <see cref="ActiveActionTypes"/>.
		/// </summary>
		/// <seealso cref="SpecialReferenceFactory{TReference,TTypes}" />
		public class Factory : SpecialReferenceFactory<ActiveActionsReference, ActiveActionTypes>
		{
			/// <summary>
			/// Добавляет в настройки загрузки обязательные параметры активного действия процесса.
			/// </summary>
			/// <param name="settings">Настройки загрузки.</param>
			/// <param name="oneToOneLink">Указывает, будет ли присутствовать отношение со справочником процессов.</param>
			public override void LoadRequiredParameters(LoadSettings settings, bool oneToOneLink)
			{
				settings.AddParameters(ActiveActionReferenceObject.FieldKeys.StepGuid
					, ActiveActionReferenceObject.FieldKeys.StepType
					, ActiveActionReferenceObject.FieldKeys.Data
					, ActiveActionReferenceObject.FieldKeys.DataType);

				if (oneToOneLink)
					settings.AddRelation(ProcessReferenceObject.Relations.ActiveActions);
			}

			internal Factory()
			{
			}

			/// <summary>
			/// Создает экземпляр класса <see cref="ActiveActionsReference" />.
			/// </summary>
			/// <param name="masterGroup">Группа параметров, которой принадлежит экземпляр класса.</param>
			/// <returns>Созданный экземпляр класса.</returns>
			public override ActiveActionsReference CreateReference(ParameterGroup masterGroup)
			{
				return new ActiveActionsReference(masterGroup);
			}

			/// <summary>
			/// Создает экземпляр класса <see cref="ActiveActionTypes" />.
			/// </summary>
			/// <param name="masterGroup">Группа, которой принадлежит экземпляр класса.</param>
			/// <returns>Созданный экземпляр класса.</returns>
			public override ActiveActionTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new ActiveActionTypes(masterGroup);
			}
		}
	}

	/// <summary>
	/// Класс объекта типа "Активное действие процесса" иерархии классов справочника активных действий процессов.
	/// </summary>
	public class ActiveActionType : ClassObject
	{
		internal ActiveActionType(ActiveActionTypes owner) : base(owner)
		{
		}

		/// <summary>
		/// Дерево классов, которому принадлежит класс.
		/// </summary>
		public new ActiveActionTypes Classes => (ActiveActionTypes)base.Classes;

		/// <summary>
		/// Признак, указывающий, является ли класс классом активных действий процессов.
		/// </summary>
		public bool IsActiveAction => IsInherit(ActiveActionTypes.Keys.ActiveAction);
	}

	/// <summary>
	/// Класс, представляющий дерево классов справочника "Активные действия процессов".
	/// </summary>
	public class ActiveActionTypes : SpecialClassTree<ActiveActionType>
	{
		internal ActiveActionTypes(ParameterGroup group) : base(group)
		{
		}

		/// <summary>
		/// Класс верхнего уровня "Активное действие процесса".
		/// </summary>
		public ActiveActionType ActiveAction => Find(ActiveActionTypes.Keys.ActiveAction);

		/// <summary>
		/// Ключи классов в иерархии классов справочника "Активные действия процессов".
		/// </summary>
		public class Keys
		{
			/// <summary>
			/// Класс верхнего уровня "Активное действие процесса".
			/// </summary>
			public static readonly Guid ActiveAction = new Guid("4d5f9d2c-cab0-4f91-8bcb-1c34d25c5090");
		}

		/// <summary>
		/// Создает новый экземпляр класса ActiveActionType для загружаемого объекта в соответствии с классом этого объекта в базе данных.
		/// </summary>
		/// <param name="classGuid">Уникальный идентификатор класса.</param>
		/// <returns>Созданный экземпляр класса.</returns>
		protected override ActiveActionType CreateClassObject(Guid classGuid)
		{
			return new ActiveActionType(this);
		}
	}
}
