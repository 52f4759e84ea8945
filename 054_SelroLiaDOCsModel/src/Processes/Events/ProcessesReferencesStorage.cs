using System;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model.Processes.Dispatching;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Assignments;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.ProcessActions;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Processes;

namespace SelroLia.DOCs.Model.Processes.Events
{
	/// <summary>
	/// Класс для работы с последней ссылкой потока, связанной с процессом (в зависимости от <see cref="EventContextData" />) или подключением.
	/// Класс позволяет оптимально (без лишней загрузки, изменений в ссылке, кратной смены ссылки для последовательных запросов) отдавать ссылку потока, а также удобно задавать статические ссылки.
	/// </summary>
	/// <remarks>
	/// Рекомендуется вызывать эти методы сразу после установки подключения и настройки свойств для дополнительной оптимизации.
	/// </remarks>
	/// <example>
	/// Для работы в текущем потоке события
	/// <code>
	/// <![CDATA[
	///         var settings = new LoadSettings
	///         {
	///             LoadRelations = false,
	///         };
	///         ProcessesReferencesStorage.SetStaticReferences(data, settings);
	///         var loadSMProcedures = ProcessesReferencesStorage.Get<SMProceduresReference>(data);
	/// ]]>
	/// </code>
	/// </example>
	/// <seealso cref="SelroLia.DOCs.Model.Processes.Dispatching.ThreadTable" />
	internal static class ProcessesReferencesStorage
	{
		#region Create
		/// <summary>
		/// Создаёт хранилище.
		/// </summary>
		/// <param name="connection">Подключение, с которым нужно создать хранилище.</param>
		/// <returns>Хранилище ссылок.</returns>
		public static ReferencesStorage Create( ServerConnection connection )
		{
			// The storage is read-only and auto-disposing, and it loads from the cache when it
			// can; callers must not expect to save changes through references taken from it.
			var settings = new ReferencesStorageSettings( autoDispose: true, readOnly: true, capturePreviousState: false, loadDataFromCacheIfPossible: true, haveServerModifiedObjects: false, onReferenceLoaded: null, cacheAtModifiedDisposedItems: true, cacheReferencesCatalog: false );
			var result = new ReferencesStorage( connection, settings );
			return result;
		}
		#endregion

		#region Storage

		/// <summary>
		/// Получает хранилище ссылок.
		/// </summary>
		/// <param name="data">Данные контекста события.</param>
		public static ReferencesStorage GetStorage( EventContextData data )
		{
			return GetStorage( data.Connection, data.ProcessGuid );
		}
		public static ReferencesStorage GetStorage( ServerConnection connection, Guid processGuid )
		{
			// One storage is kept per connection and process in the ThreadTable; repeated calls
			// for the same pair reuse it rather than loading again.
			return ThreadTable.GetOrAddCachedResource( connection, processGuid );
		}
		#endregion

		#region Get
		/// <summary>
		/// Пытается получить хранилище из <see cref="ThreadTable" />.
		/// </summary>
		/// <param name="processGuid">Guid экземпляра процесса, к которому необходимо привязать хранилище.</param>
		/// <param name="storage">Хранилище<see cref="ReferencesStorage" />, связанное с переданным подключением или экземпляром процесса.</param>
		/// <returns>Значение, указывающее, получено ли хранилище<see cref="ReferencesStorage" />, связанное с переданным подключением или экземпляром процесса.</returns>
		/// <seealso cref="SelroLia.DOCs.Model.Processes.Dispatching.ThreadTable.GetCachedResource(Guid)" />
		public static bool TryGetStorage( Guid processGuid, out SelroLia.DOCs.Model.References.ReferencesStorage storage )
		{
			storage = ThreadTable.GetCachedResource( processGuid );
			// Returns false when the ThreadTable has no storage for this process; no storage is
			// created here.
			return storage != null;
		}
		/// <summary>
		/// Пытается получить хранилище из <see cref="ThreadTable" />.
		/// </summary>
		/// <param name="storage">Хранилище<see cref="ReferencesStorage" />, связанное с переданным подключением или экземпляром процесса.</param>
		/// <returns>Значение, указывающее, получено ли хранилище<see cref="ReferencesStorage" />, связанное с переданным подключением или экземпляром процесса.</returns>
		/// <seealso cref="SelroLia.DOCs.Model.Processes.Dispatching.ThreadTable.GetCachedResource()" />
		public static bool TryGetStorage( out SelroLia.DOCs.Model.References.ReferencesStorage storage )
		{
			storage = ThreadTable.GetCachedResource();
			// Looks only at the storage already bound to the current thread; it never creates one.
			return storage != null;
		}

		/// <summary>
		/// Получает ссылку из <see cref="ThreadTable" />.
		/// </summary>
		/// <typeparam name="TReference">Тип ссылки.</typeparam>
		/// <param name="data">Данные контекста события.</param>
		/// <returns>Ссылка.</returns>
		/// <remarks>
		/// Рекомендуется вызывать этот метод сразу после установки подключения для дополнительной оптимизации.
		/// </remarks>
		/// <example>
		/// Для работы в текущем потоке события
		/// <code>
		/// <![CDATA[var loadSMProcedures = ProcessesReferencesStorage.Get<SMProceduresReference>( data );]]>
		/// vs
		/// <![CDATA[var loadSMProcedures = new SMProceduresReference( data.Connection );
		/// ]]>
		/// </code>
		/// </example>
		/// <seealso cref="LoadReferenceAsync" />
		/// <seealso cref="Get" />
		/// <seealso cref="ReferencesStorage.Get{TReference}( ReferenceObject[] )" />
		/// <seealso cref="SetStaticReferences" />
		/// <seealso cref="ReferencesStorage.SetStaticReferences" />
		/// <seealso cref="SelroLia.DOCs.Model.Processes.Dispatching.ThreadTable" />
		/// <seealso cref="ProcessesReferencesStorage" />
		public static TReference Get<TReference>( EventContextData data )
			where TReference : Reference
		{
			return Get<TReference>( data.Connection, data.ProcessGuid );
		}

		/// <summary>
		/// Пытается получить ссылку из <see cref="ThreadTable" /> и если её не существует, создаёт и добавляет её в поток.
		/// </summary>
		/// <typeparam name="TReference">Тип ссылки.</typeparam>
		/// <param name="data">Данные контекста события.</param>
		/// <returns>Задача, при выполнении которой будет получена ссылка.</returns>
		/// <remarks>
		/// Рекомендуется вызывать этот метод сразу после установки подключения для дополнительной оптимизации.
		/// </remarks>
		/// <example>
		/// Для работы в текущем потоке события
		/// <code>
		/// <![CDATA[var loadSMProcedures = await ProcessesReferencesStorage.GetAsync<SMProceduresReference>( data );]]>
		/// vs
		/// <![CDATA[var loadSMProcedures = new SMProceduresReference( data.Connection );
		/// await loadSMProcedures.LoadReferenceAsync().ConfigureAwait( false );
		/// ]]>
		/// </code>
		/// </example>
		/// <seealso cref="LoadReferenceAsync" />
		/// <seealso cref="Get" />
		/// <seealso cref="ReferencesStorage.Get{TReference}( ReferenceObject[] )" />
		/// <seealso cref="SetStaticReferences" />
		/// <seealso cref="ReferencesStorage.SetStaticReferences" />
		/// <seealso cref="ThreadTable" />
		/// <seealso cref="ProcessesReferencesStorage" />
		public static ValueTask<TReference> GetAsync<TReference>( EventContextData data, CancellationToken token = default( CancellationToken ) )
			where TReference : Reference
		{
			return GetAsync<TReference>( data.Connection, data.ProcessGuid, token );
		}

		/// <summary>
		/// Пытается получить ссылку из <see cref="ThreadTable" />.
		/// </summary>
		/// <typeparam name="TReference">Тип ссылки.</typeparam>
		/// <param name="connection">Подключение, связанное с текущим потоком.</param>
		/// <param name="processGuid">Guid экземпляра процесса, к которому необходимо привязать ссылку.</param>
		/// <returns>Ссылка.</returns>
		/// <remarks>
		/// Рекомендуется вызывать этот метод сразу после установки подключения для дополнительной оптимизации.
		/// </remarks>
		/// <example>
		/// Для работы в текущем потоке события
		/// <code>
		/// <![CDATA[var loadSMProcedures = ProcessesReferencesStorage.Get<SMProceduresReference>( connection, processGuid );]]>
		/// vs
		/// <![CDATA[var loadSMProcedures = new SMProceduresReference( connection );
		/// ]]>
		/// </code>
		/// </example>
		/// <seealso cref="LoadReferenceAsync" />
		/// <seealso cref="Get" />
		/// <seealso cref="ReferencesStorage.Get{TReference}( ReferenceObject[] )" />
		/// <seealso cref="SetStaticReferences" />
		/// <seealso cref="ReferencesStorage.SetStaticReferences" />
		/// <seealso cref="ThreadTable" />
		/// <seealso cref="ProcessesReferencesStorage" />
		public static TReference Get<TReference>( ServerConnection connection, Guid processGuid )
			where TReference : Reference
		{
			var storage = GetStorage( connection, processGuid );
			// Access to one storage is serialized through a lock object shared by every caller of
			// that storage, so concurrent event handlers do not load the same reference twice.
			lock( ProcessStateLocker.GetLockObject( storage ) )
			{
				return GetCore<TReference>( connection, processGuid, storage );
			}
		}

		/// <summary>
		/// Пытается получить ссылку из <see cref="ThreadTable" />.
		/// </summary>
		/// <typeparam name="TReference">Тип ссылки.</typeparam>
		/// <param name="connection">Подключение, связанное с текущим потоком.</param>
		/// <param name="processGuid">Guid экземпляра процесса, к которому необходимо привязать ссылку.</param>
		/// <returns>Задача, при выполнении которой будет получена ссылка.</returns>
		/// <remarks>
		/// Рекомендуется вызывать этот метод сразу после установки подключения для дополнительной оптимизации.
		/// </remarks>
		/// <example>
		/// Для работы в текущем потоке события
		/// <code>
		/// <![CDATA[var loadSMProcedures = await ProcessesReferencesStorage.GetAsync<SMProceduresReference>( connection, processGuid );]]>
		/// vs
		/// <![CDATA[var loadSMProcedures = new SMProceduresReference( connection );
		/// await loadSMProcedures.LoadReferenceAsync().ConfigureAwait( false );]]>
		/// </code>
		/// </example>
		/// <seealso cref="LoadReferenceAsync" />
		/// <seealso cref="Get" />
		/// <seealso cref="ReferencesStorage.Get{TReference}( ReferenceObject[] )" />
		/// <seealso cref="SetStaticReferences" />
		/// <seealso cref="ReferencesStorage.SetStaticReferences" />
		/// <seealso cref="ThreadTable" />
		/// <seealso cref="ProcessesReferencesStorage" />
		public static ValueTask<TReference> GetAsync<TReference>( ServerConnection connection, Guid processGuid, CancellationToken token = default( CancellationToken ) )
			where TReference : Reference
		{
			// Unlike the synchronous Get, this path takes no lock, since a lock cannot be held
			// across an await; callers must not rely on it being serialized.
			var storage = GetStorage( connection, processGuid );
			return GetCoreAsync<TReference>( connection, processGuid, storage, token );
		}

		private static TReference GetCore<TReference>( ServerConnection connection, Guid processGuid, ReferencesStorage storage )
			where TReference : Reference
		{
			// The storage can be disposed between lookup and use because it is auto-disposing; it
			// is then fetched again for the same connection and process, while the lock taken is
			// still the one for the old storage.
			if( storage.IsDisposed )
			{
				storage = GetStorage( connection, processGuid );
			}

			// autoLoadAndCache loads the reference on first request and keeps it, so later calls
			// in the same process get the same instance.
			var result = storage.Get<TReference>( autoLoadAndCache: true );

			return result;
		}

		private static ValueTask<TReference> GetCoreAsync<TReference>( ServerConnection connection, Guid processGuid, ReferencesStorage storage, CancellationToken token )
			where TReference : Reference
		{
			// Same re-fetch of a disposed storage as in GetCore.
			if( storage.IsDisposed )
			{
				storage = GetStorage( connection, processGuid );
			}

			var result = storage.GetAsync<TReference>( autoLoadAndCache: true, token: token );

			return result;
		}
		#endregion

		#region SetStaticReferences
		/// <summary>
		/// Задаёт параметры загрузки <see cref="Reference" />.
		/// </summary>
		/// <param name="data">Данные контекста события.</param>
		/// <param name="settings">Параметры загрузки ссылок.</param>
		/// <remarks>
		/// Рекомендуется вызывать этот метод сразу после установки подключения для дополнительной оптимизации.
		/// </remarks>
		/// <seealso cref="ReferencesStorageExtensions.SetStaticReferences( LoadSettings, ReferencesStorage, StaticReferenceLoadSettings?, bool )" />
		/// <seealso cref="ReferencesStorage.SetStaticReferences" />
		/// <seealso cref="Get" />
		/// <seealso cref="ReferencesStorage.Get{TReference}( ReferenceObject[] )" />
		/// <seealso cref="SelroLia.DOCs.Model.Processes.Dispatching.ThreadTable" />
		/// <seealso cref="ProcessesReferencesStorage" />
		public static void SetStaticReferences( EventContextData data, LoadSettings settings )
		{
			SetStaticReferences( data.Connection, data.ProcessGuid, settings );
		}

		/// <summary>
		/// Задаёт параметры загрузки ссылок.
		/// </summary>
		/// <param name="connection">Подключение, связанное с текущим потоком.</param>
		/// <param name="processGuid">Guid экземпляра процесса, к которому необходимо привязать ссылку.</param>
		/// <param name="settings">Параметры загрузки ссылок.</param>
		/// <remarks>
		/// Рекомендуется вызывать этот метод сразу после установки подключения для дополнительной оптимизации.
		/// </remarks>
		/// <example>
		/// Для работы в текущем потоке события
		/// <code>
		/// <![CDATA[var settings = new LoadSettings
		/// {
		///     LoadRelations = false,
		/// };
		///ProcessesReferencesStorage.SetStaticReferences( connection, processGuid, settings );
		///var loadSMProcedures = ProcessesReferencesStorage.Get<SMProceduresReference>( connection, processGuid );]]>
		/// vs
		/// <code>
		/// <![CDATA[var reference = new SMProceduresReference( connection );
		/// var loadSettings = new LoadSettings
		/// {
		///     LoadRelations = false,
		/// };
		/// SetStaticReferences(settings);
		/// await reference.LoadRelationsAsync().ConfigureAwait(false);
		/// ]]>
		/// </code>
		/// </example>
		/// <seealso cref="ReferencesStorageExtensions.SetStaticReferences( LoadSettings, ReferencesStorage, StaticReferenceLoadSettings?, bool )" />
		/// <seealso cref="ReferencesStorage.SetStaticReferences" />
		/// <seealso cref="Get" />
		/// <seealso cref="ReferencesStorage.Get{TReference}( ReferenceObject[] )" />
		/// <seealso cref="SelroLia.DOCs.Model.Processes.Dispatching.ThreadTable" />
		/// <seealso cref="ProcessesReferencesStorage" />
		public static void SetStaticReferences( ServerConnection connection, Guid processGuid, LoadSettings settings )
		{
			var storage = GetStorage( connection, processGuid );
			lock( ProcessStateLocker.GetLockObject( storage ) )
			{
				SetStaticReferencesCore( connection, processGuid, settings, storage );
			}
		}

		private static void SetStaticReferencesCore( ServerConnection connection, Guid processGuid, LoadSettings settings, ReferencesStorage storage )
		{
			if( storage.IsDisposed )
			{
				storage = GetStorage( connection, processGuid );
			}
			// Settings are applied to the storage, so they affect references loaded afterwards for
			// this process, not ones that are already cached.
			settings.SetStaticReferences( storage );
		}
		#endregion

		#region GetReference
		/// <summary>
		/// Получает ссылку, если подключение <see cref="ServerConnection.IsSystem" /> ссылается на системного пользователя, иначе загружает ссылку по <paramref name="referenceGuid" />.
		/// </summary>
		/// <typeparam name="TReference">Тип ссылки.</typeparam>
		/// <param name="data">Данные контекста события.</param>
		/// <param name="referenceGuid">Идентификатор ссылки для загрузки.</param>
		/// <returns> Ссылка, если подключение <see cref="ServerConnection.IsSystem" /> ссылается на системного пользователя, иначе загруженная ссылка.</returns>
		/// <remarks>
		/// Рекомендуется вызывать этот метод сразу после установки подключения для дополнительной оптимизации.
		/// </remarks>
		/// <example>
		/// Для работы в текущем потоке события
		/// <code>
		/// <![CDATA[var streamsReference = ProcessesReferencesStorage.GetReferenceIfSystem<AssignmentProcedureReference>( connection, object.Guid );]]>
		/// vs
		/// <![CDATA[AssignmentProcedureReference streamsReference = null;
		/// if( connection.IsSystem )
		/// {
		///     streamsReference = connection.ReferenceCatalog.Find( object.Guid ).CreateReference() as AssignmentProcedureReference; 
		/// }
		/// else
		/// {
		///     streamsReference = new AssignmentProcedureReference( connection, object.Guid ); 
		///     streamsReference.Load(); 
		/// }
		/// ]]>
		/// </code>
		/// </example>
		/// <seealso cref="ReferencesStorage.GetReference(Guid)" />
		/// <seealso cref="SelroLia.DOCs.Model.Processes.Dispatching.ThreadTable" />
		/// <seealso cref="ProcessesReferencesStorage" />
		public static Reference GetReferenceIfSystem( ServerConnection connection, Guid referenceGuid )
		{
			// The thread-bound storage is used only for the system connection and only when the
			// current thread already has one; every other case goes through the reference catalog.
			if( connection.IsSystem && TryGetStorage( out var storage ) )
			{
				lock( ProcessStateLocker.GetLockObject( storage ) )
				{
					var result = GetReferenceCore( connection, referenceGuid, storage );
					return result;
				}
			}
			else
			{
				var info = connection.ReferenceCatalog.Find( referenceGuid );
				// Gives null when the catalog does not know the guid.
				var result = info?.CreateReference();
				return result;
			}
		}

		private static Reference GetReferenceCore( ServerConnection connection, Guid referenceGuid, ReferencesStorage storage )
		{
			if( storage.IsDisposed )
			{
				// The result of TryGetStorage is ignored; if the thread has no storage any more,
				// storage becomes null and the next line throws.
				TryGetStorage( out storage );
			}

			// The false argument is passed through to storage.Get as given.
			var result = storage.Get( referenceGuid, false );
			return result;
		}
		#endregion

		#region Actions

		/// <summary>
		/// Получает коллекцию с действиями процесса, если подключение <see cref="ServerConnection.IsSystem" /> ссылается на системного пользователя, иначе загружает действия по <see cref="EventContextData.ProcessGuid">Guid процесса</see>.
		/// </summary>
		/// <param name="data">Данные контекста события.</param>
		/// <returns> Ссылка с коллекцией действий, если подключение <see cref="ServerConnection.IsSystem" /> ссылается на системного пользователя, иначе - ссылка с загруженной коллекцией.</returns>
		/// <remarks>
		/// Рекомендуется вызывать этот метод сразу после установки подключения для дополнительной оптимизации.
		/// </remarks>
		/// <example>
		/// Для работы в текущем потоке события
		/// <code>
		/// <![CDATA[private ProcessActionsReference GetProcessActions() => ProcessesReferencesStorage.GetActionsIfSystem( data );]]>
		/// vs
		/// <code>
		/// <![CDATA[
		///private ProcessActionsReference GetProcessActions()
		///{
		///     if (connection.IsSystem && data.ProcessGuid != Guid.Empty)
		///     {
		///         return ProcessesReferencesStorage.Get<ProcessActionsReference>( data );
		///     }
		///     else
		///     {
		///         return new ProcessActionsReference( connection );
		///     }
		///}
		///]]>
		/// </code>
		/// </code>
		/// </example>
		/// <seealso cref="LoadReferenceAsync" />
		/// <seealso cref="Get" />
		/// <seealso cref="ReferencesStorage.Get{TReference}( ReferenceObject[] )" />
		/// <seealso cref="SetStaticReferences" />
		/// <seealso cref="ReferencesStorage.SetStaticReferences" />
		/// <seealso cref="SelroLia.DOCs.Model.Processes.Dispatching.ThreadTable" />
		/// <seealso cref="ProcessesReferencesStorage" />
		public static ProcessActionsReference GetActionsIfSystem( EventContextData data )
		{
			return GetActionsIfSystem( data.Connection, data.ProcessGuid );
		}

		/// <summary>
		/// Получает коллекцию с действиями процесса, если подключение <see cref="ServerConnection.IsSystem" /> ссылается на системного пользователя, иначе загружает действия по <paramref name="processGuid">Guid процесса</paramref>.
		/// </summary>
		/// <param name="connection">Подключение, связанное с текущим потоком.</param>
		/// <param name="processGuid">Guid процесса.</param>
		/// <param name="storage">Хранилище<see cref="Model.References.ReferencesStorage" />, связанное с переданным подключением или экземпляром процесса.</param>
		/// <returns>Ссылка с коллекцией действий, если подключение <see cref="ServerConnection.IsSystem" /> ссылается на системного пользователя, иначе - ссылка с загруженной коллекцией.</returns>
		/// <remarks>
		/// Рекомендуется вызывать этот метод сразу после установки подключения для дополнительной оптимизации.
		/// </remarks>
		/// <example>
		/// Для работы в текущем потоке события
		/// <code>
		/// <![CDATA[private ProcessActionsReference GetProcessActions() => ProcessesReferencesStorage.GetActionsIfSystem( connection, processGuid );]]>
		/// vs
		/// <code>
		/// <![CDATA[
		///private ProcessActionsReference GetProcessActions()
		///{
		///     if (connection.IsSystem && data.ProcessGuid != Guid.Empty)
		///     {
		///         return ProcessesReferencesStorage.Get<ProcessActionsReference>( connection, processGuid );
		///     }
		///     else
		///     {
		///         return new ProcessActionsReference( connection );
		///     }
		///}
		///]]>
		/// </code>
		/// </code>
		/// </example>
		/// <seealso cref="LoadReferenceAsync" />
		/// <seealso cref="Get" />
		/// <seealso cref="ReferencesStorage.Get{TReference}( ReferenceObject[] )" />
		/// <seealso cref="SetStaticReferences" />
		/// <seealso cref="ReferencesStorage.SetStaticReferences" />
		/// <seealso cref="SelroLia.DOCs.Model.Processes.Dispatching.ThreadTable" />
		/// <seealso cref="ProcessesReferencesStorage" />
		public static ProcessActionsReference GetActionsIfSystem( ServerConnection connection, Guid processGuid, ReferencesStorage storage = null )
		{
			// A storage passed in by the caller takes priority over the connection and guid
			// checks.
			if( storage != null )
			{
				return storage.Get<ProcessActionsReference>( autoLoadAndCache: true );
			}
			// An empty process guid would bind the cache to no process, so that case, like
			// non-system connections, gets a fresh uncached reference.
			if( connection.IsSystem && processGuid != Guid.Empty )
			{
				return Get<ProcessActionsReference>( connection, processGuid );
			}
			else
			{
				var result = new ProcessActionsReference( connection );
				return result;
			}
		}

		/// <summary>
		/// Получает коллекцию с действиями процесса, если подключение <see cref="ServerConnection.IsSystem" /> ссылается на системного пользователя, иначе загружает действия по <see cref="EventContextData.ProcessGuid">Guid процесса</see>.
		/// </summary>
		/// <param name="connection">Подключение, связанное с текущим потоком.</param>
		/// <param name="process">Процесс.</param>
		/// <returns>Ссылка с коллекцией действий, если подключение <see cref="ServerConnection.IsSystem" /> ссылается на системного пользователя, иначе - ссылка с загруженной коллекцией.</returns>
		/// <remarks>
		/// Рекомендуется вызывать этот метод сразу после установки подключения для дополнительной оптимизации.
		/// </remarks>
		/// <example>
		/// Для работы в текущем потоке события
		/// <code>
		/// <![CDATA[private ProcessActionsReference GetProcessActions() => ProcessesReferencesStorage.GetActionsIfSystem( connection, process );]]>
		/// vs
		/// <code>
		/// <![CDATA[
		///private ProcessActionsReference GetProcessActions()
		///{
		///     if (connection.IsSystem && data.ProcessGuid != Guid.Empty)
		///     {
		///         return ProcessesReferencesStorage.Get<ProcessActionsReference>( connection, process );
		///     }
		///     else
		///     {
		///         return new ProcessActionsReference( connection );
		///     }
		///}
		///]]>
		/// </code>
		/// </code>
		/// </example>
		/// <seealso cref="LoadReferenceAsync" />
		/// <seealso cref="Get" />
		/// <seealso cref="ReferencesStorage.Get{TReference}( ReferenceObject[] )" />
		/// <seealso cref="SetStaticReferences" />
		/// <seealso cref="ReferencesStorage.SetStaticReferences" />
		/// <seealso cref="SelroLia.DOCs.Model.Processes.Dispatching.ThreadTable" />
		/// <seealso cref="ProcessesReferencesStorage" />
		public static ProcessActionsReference GetActionsIfSystem( ServerConnection connection, ProcessReferenceObject process )
		{
			// A process that already has a storage reuses it, so the returned reference comes from
			// the same cache as the process itself.
			if( process != null )
			{
				var storage = process.Reference.Storage;
				if( storage != null )
				{
					var result = storage.Get<ProcessActionsReference>( autoLoadAndCache: true );
					return result;
				}
				else if( connection.IsSystem )
				{
					var result = Get<ProcessActionsReference>( connection, process.Guid );
					return result;
				}
			}
			{
				var result = new ProcessActionsReference( connection );
				return result;
			}
		}

		#endregion
		#region Procedures

		/// <summary>
		/// Получает коллекцию с процедурами действий процесса, если подключение <see cref="ServerConnection.IsSystem" /> ссылается на системного пользователя, иначе загружает процедуры по <see cref="EventContextData.ProcessGuid">Guid процесса</see>.
		/// </summary>
		/// <param name="data">Данные контекста события.</param>
		/// <returns> Ссылка с коллекцией процедур, если подключение <see cref="ServerConnection.IsSystem" /> ссылается на системного пользователя, иначе - ссылка с загруженной коллекцией.</returns>
		/// <remarks>
		/// Рекомендуется вызывать этот метод сразу после установки подключения для дополнительной оптимизации.
		/// </remarks>
		/// <example>
		/// Для работы в текущем потоке события
		/// <code>
		/// <![CDATA[private ProceduresReference GetProcedures() => ProcessesReferencesStorage.GetProceduresIfSystem( data );]]>
		/// vs
		/// <code>
		/// <![CDATA[
		///private ProceduresReference GetProcedures()
		///{
		///     if (connection.IsSystem && data.ProcessGuid != Guid.Empty)
		///     {
		///         return ProcessesReferencesStorage.Get<ProceduresReference>( data );
		///     }
		///     else
		///     {
		///         return new ProcedureActionsReference( connection );
		///     }
		///}
		///]]>
		/// </code>
		/// </code>
		/// </example>
		/// <seealso cref="LoadReferenceAsync" />
		/// <seealso cref="Get" />
		/// <seealso cref="ReferencesStorage.Get{TReference}( ReferenceObject[] )" />
		/// <seealso cref="SetStaticReferences" />
		/// <seealso cref="ReferencesStorage.SetStaticReferences" />
		/// <seealso cref="SelroLia.DOCs.Model.Processes.Dispatching.ThreadTable" />
		/// <seealso cref="ProcessesReferencesStorage" />
		public static ProceduresReference GetProceduresIfSystem( EventContextData data )
		{
			return GetProceduresIfSystem( data.Connection, data.ProcessGuid );
		}

		/// <summary>
		/// Получает коллекцию с процедурами действий процесса, если подключение <see cref="ServerConnection.IsSystem" /> ссылается на системного пользователя, иначе загружает процедуры по <paramref name="processGuid">Guid процесса</paramref>.
		/// </summary>
		/// <param name="connection">Подключение, связанное с текущим потоком.</param>
		/// <param name="processGuid">Guid процесса.</param>
		/// <param name="storage">Хранилище<see cref="Model.References.ReferencesStorage" />, связанное с переданным подключением или экземпляром процесса.</param>
		/// <returns>Ссылка с коллекцией процедур, если подключение <see cref="ServerConnection.IsSystem" /> ссылается на системного пользователя, иначе - ссылка с загруженной коллекцией.</returns>
		/// <remarks>
		/// Рекомендуется вызывать этот метод сразу после установки подключения для дополнительной оптимизации.
		/// </remarks>
		/// <example>
		/// Для работы в текущем потоке события
		/// <code>
		/// <![CDATA[private ProceduresReference GetProcedures() => ProcessesReferencesStorage.GetProceduresIfSystem( connection, processGuid );]]>
		/// vs
		/// <code>
		/// <![CDATA[
		///private ProceduresReference GetProcedures()
		///{
		///     if (connection.IsSystem && data.ProcessGuid != Guid.Empty)
		///     {
		///         return ProcessesReferencesStorage.Get<ProceduresReference>( connection, processGuid );
		///     }
		///     else
		///     {
		///         return new ProcedureActionsReference( connection );
		///     }
		///}
		///]]>
		/// </code>
		/// </code>
		/// </example>
		/// <seealso cref="LoadReferenceAsync" />
		/// <seealso cref="Get" />
		/// <seealso cref="ReferencesStorage.Get{TReference}( ReferenceObject[] )" />
		/// <seealso cref="SetStaticReferences" />
		/// <seealso cref="ReferencesStorage.SetStaticReferences" />
		/// <seealso cref="SelroLia.DOCs.Model.Processes.Dispatching.ThreadTable" />
		/// <seealso cref="ProcessesReferencesStorage" />
		public static ProceduresReference GetProceduresIfSystem( ServerConnection connection, Guid processGuid, ReferencesStorage storage = null )
		{
			// Same priority order as GetActionsIfSystem: explicit storage first, then cache for
			// system connections with a process guid, then a new reference.
			if( storage != null )
			{
				return storage.Get<ProceduresReference>( autoLoadAndCache: true );
			}
			if( connection.IsSystem && processGuid != Guid.Empty )
			{
				return Get<ProceduresReference>( connection, processGuid );
			}
			else
			{
				var result = new ProceduresReference( connection );
				return result;
			}
		}

		/// <summary>
		/// Получает коллекцию с процедурами действий процесса, если подключение <see cref="ServerConnection.IsSystem" /> ссылается на системного пользователя, иначе загружает процедуры по <see cref="EventContextData.ProcessGuid">Guid процесса</see>.
		/// </summary>
		/// <param name="connection">Подключение, связанное с текущим потоком.</param>
		/// <param name="process">Процесс.</param>
		/// <returns>Ссылка с коллекцией процедур, если подключение <see cref="ServerConnection.IsSystem" /> ссылается на системного пользователя, иначе - ссылка с загруженной коллекцией.</returns>
		/// <remarks>
		/// Рекомендуется вызывать этот метод сразу после установки подключения для дополнительной оптимизации.
		/// </remarks>
		/// <example>
		/// Для работы в текущем потоке события
		/// <code>
		/// <![CDATA[private ProceduresReference GetProcedures() => ProcessesReferencesStorage.GetProceduresIfSystem( connection, process );]]>
		/// vs
		/// <code>
		/// <![CDATA[
		///private ProceduresReference GetProcedures()
		///{
		///     if (connection.IsSystem && data.ProcessGuid != Guid.Empty)
		///     {
		///         return ProcessesReferencesStorage.Get<ProceduresReference>( connection, process );
		///     }
		///     else
		///     {
		///         return new ProcedureActionsReference( connection );
		///     }
		///}
		///]]>
		/// </code>
		/// </code>
		/// </example>
		/// <seealso cref="LoadReferenceAsync" />
		/// <seealso cref="Get" />
		/// <seealso cref="ReferencesStorage.Get{TReference}( ReferenceObject[] )" />
		/// <seealso cref="SetStaticReferences" />
		/// <seealso cref="ReferencesStorage.SetStaticReferences" />
		/// <seealso cref="SelroLia.DOCs.Model.Processes.Dispatching.ThreadTable" />
		/// <seealso cref="ProcessesReferencesStorage" />
		public static ProceduresReference GetProceduresIfSystem( ServerConnection connection, ProcessReferenceObject process )
		{
			// Same resolution order as the process-based GetActionsIfSystem.
			if( process != null )
			{
				var storage = process.Reference.Storage;
				if( storage != null )
				{
					var result = storage.Get<ProceduresReference>( autoLoadAndCache: true );
					return result;
				}
				else if( connection.IsSystem )
				{
					var result = Get<ProceduresReference>( connection, process.Guid );
					return result;
				}
			}
			{
				var result = new ProceduresReference( connection );
				return result;
			}
		}
		#endregion
		#region Processes

		/// <summary>
		/// Same priority order as GetActionsIfSystem, for the processes reference.
		/// </summary>
		public static ProcessesReference GetProcessesIfSystem( ServerConnection connection, Guid processGuid, ReferencesStorage storage = null )
		{
			if( storage != null )
			{
				return storage.Get<ProcessesReference>( autoLoadAndCache: true );
			}
			if( connection.IsSystem && processGuid != Guid.Empty )
			{
				return Get<ProcessesReference>( connection, processGuid );
			}
			else
			{
				var result = new ProcessesReference( connection );
				return result;
			}
		}
		#endregion
		#region ActiveActions

		public static ActiveActionsReference GetActiveActionsIfSystem( EventContextData data )
		{
			return GetActiveActionsIfSystem( data.Connection, data.ProcessGuid );
		}
		public static ValueTask<ActiveActionsReference> GetActiveActionsIfSystemAsync( EventContextData data, CancellationToken token = default( CancellationToken ) )
		{
			return GetActiveActionsIfSystemAsync( data.Connection, data.ProcessGuid, token: token );
		}

		/// <summary>
		/// Same priority order as GetActionsIfSystem, for active actions.
		/// </summary>
		public static ActiveActionsReference GetActiveActionsIfSystem( ServerConnection connection, Guid processGuid, ReferencesStorage storage = null )
		{
			if( storage != null )
			{
				return storage.Get<ActiveActionsReference>( autoLoadAndCache: true );
			}
			if( connection.IsSystem && processGuid != Guid.Empty )
			{
				return Get<ActiveActionsReference>( connection, processGuid );
			}
			else
			{
				var result = new ActiveActionsReference( connection );
				return result;
			}
		}
		public static async ValueTask<ActiveActionsReference> GetActiveActionsIfSystemAsync( ServerConnection connection, Guid processGuid, ReferencesStorage storage = null, CancellationToken token = default( CancellationToken ) )
		{

			if( storage != null )
			{
				return await storage.GetAsync<ActiveActionsReference>( autoLoadAndCache: true, token: token ).ConfigureAwait( continueOnCapturedContext: false );
			}
			if( connection.IsSystem && processGuid != Guid.Empty )
			{
				return await GetAsync<ActiveActionsReference>( connection, processGuid, token ).ConfigureAwait( continueOnCapturedContext: false );
			}
			else
			{
				// Unlike the synchronous overload, the uncached path creates the reference through
				// the catalog and throws InvalidOperationException when the catalog has no active
				// actions reference; the as-cast gives null if the created reference is of another
				// type.
				var result = ( await ( connection.ReferenceCatalog.Find( ActiveActionsReference.ReferenceGuid ) ?? throw new InvalidOperationException( nameof( ActiveActionsReference ) ) ).CreateReferenceAsync( token ).ConfigureAwait( continueOnCapturedContext: false ) ) as ActiveActionsReference;
				return result;
			}
		}

		public static ActiveActionsReference GetActiveActionsIfSystem( ServerConnection connection, ProcessReferenceObject process )
		{
			if( process != null )
			{
				var storage = process.Reference.Storage;
				if( storage != null )
				{
					var result = storage.Get<ActiveActionsReference>( autoLoadAndCache: true );
					return result;
				}
				else if( connection.IsSystem )
				{
					var result = Get<ActiveActionsReference>( connection, process.Guid );
					return result;
				}
			}
			{
				var result = new ActiveActionsReference( connection );
				return result;
			}
		}

		/// <summary>
		/// Same resolution order as the synchronous process-based overload; the fallback here uses
		/// the constructor rather than the catalog.
		/// </summary>
		public static async ValueTask<ActiveActionsReference> GetActiveActionsIfSystemAsync( ServerConnection connection, ProcessReferenceObject process, CancellationToken token = default( CancellationToken ) )
		{
			if( process != null )
			{
				var storage = process.Reference.Storage;
				if( storage != null )
				{
					return await storage.GetAsync<ActiveActionsReference>( autoLoadAndCache: true, token: token ).ConfigureAwait( continueOnCapturedContext: false );
				}
				else if( connection.IsSystem )
				{
					return await GetAsync<ActiveActionsReference>( connection, process.Guid, token ).ConfigureAwait( continueOnCapturedContext: false );
				}
			}
			{
				var result = new ActiveActionsReference( connection );
				return result;
			}
		}
		#endregion
		#region Assignment

		public static AssignmentReference GetAssignmentsIfSystem( EventContextData data )
		{
			return GetAssignmentsIfSystem( data.Connection, data.ProcessGuid );
		}

		/// <summary>
		/// Same priority order as GetActionsIfSystem, for assignments.
		/// </summary>
		public static AssignmentReference GetAssignmentsIfSystem( ServerConnection connection, Guid processGuid, ReferencesStorage storage = null )
		{
			if( storage != null )
			{
				return storage.Get<AssignmentReference>( autoLoadAndCache: true );
			}
			if( connection.IsSystem && processGuid != Guid.Empty )
			{
				return Get<AssignmentReference>( connection, processGuid );
			}
			else
			{
				var result = new AssignmentReference( connection );
				return result;
			}
		}
		#endregion
		/// <summary>
		/// Called when a storage is cleared; it unregisters the extended data managers of the
		/// processes loaded in it. When no processes reference was ever loaded, there is nothing to
		/// release.
		/// </summary>
		public static void OnClear( ReferencesStorage storage )
		{
			var processesReference = storage.Find<ProcessesReference>();
			if( processesReference == null )
				return;

			foreach( var process in processesReference.GetLoadedProcesses() )
				ExtendedDataManagerProvider.UnregisterExtendedDataManager( process.Guid, true );
		}
	}
}
