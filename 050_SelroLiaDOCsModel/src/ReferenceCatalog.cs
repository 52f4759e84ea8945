/*
 * Keeps the list of references and catalog folders for one server connection, and also holds
 * process-wide registries for special reference classes and system event handlers. Load and
 * LoadAsync both run PrepareLoad, then fetch the folder list from the server, then run PostLoad,
 * which rebuilds the id dictionaries and RootFolder. Folder and ReferenceInfo objects from an
 * earlier load are reused by id, so objects held elsewhere stay current. The lookup methods read
 * the dictionaries without locking and assume a load has completed. The cached "installed" flags
 * are worked out on first read from which system references Find can resolve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Events;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Structure.Builders;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model
{
	/// <summary>
	/// Справочник, хранящий все справочники в системе.
	/// </summary>
	public class ReferenceCatalog
	{
		/// <summary>
		/// Reference id to ReferenceInfo; stays null until the first PostLoad, so GetReferences,
		/// Find and AddReference need a completed load.
		/// </summary>
		private Dictionary<Int32, ReferenceInfo> _allReferences;
		/// <summary>
		/// Folder id to folder for every folder except those with id 0; replaced as a whole by each
		/// PostLoad.
		/// </summary>
		private Dictionary<Int32, ReferenceCatalogFolder> _allFolders;

		/// <summary>
		/// Null means not yet computed; the property getters below fill these on first read.
		/// </summary>
		private bool? _isPDMInstalled;
		private bool? _isDataExchangeInstalled;
		private bool? _isLibraryInstalled;
		private bool? _isNSIClassifierInstalled;

		/// <summary>
		/// Only code in this assembly can create a catalog; a null connection is rejected at once.
		/// </summary>
		internal ReferenceCatalog( ServerConnection connection )
		{
			Connection = connection ?? throw new ArgumentNullException( nameof( connection ) );
		}

		/// <summary>
		/// Связь с сервером, по которой получена информация о справочнике НСИ.
		/// </summary>
		public ServerConnection Connection { get; }

		/// <summary>
		/// Корневая папка справочника НСИ.
		/// </summary>
		public ReferenceCatalogFolder RootFolder { get; private set; }

		/// <summary>
		/// Загружает информацию о справочниках с сервера.
		/// </summary>
		public void Load()
		{
			// The server call sits between two separate locks, so a long request does not hold
			// _loadSync.
			Dictionary<Int32, ReferenceCatalogFolder> existingFolders = PrepareLoad();

			List<Data.ReferenceCatalogFolder> serverFolders = Connection.Server.GetReferenceCatalog();

			PostLoad( serverFolders, existingFolders );
		}

		/// <summary>
		/// Асинхронно загружает информацию о справочниках с сервера.
		/// </summary>
		/// <param name="token">Токен для прерывания выполнения операции.</param>
		public async Task LoadAsync( CancellationToken token = default )
		{
			// Same three steps as Load; only the server request is awaited, and
			// ConfigureAwait(false) lets PostLoad run on any thread.
			Dictionary<Int32, ReferenceCatalogFolder> existingFolders = PrepareLoad();

			List<Data.ReferenceCatalogFolder> serverFolders = await Connection.Server.GetReferenceCatalogAsync( token ).ConfigureAwait( false );

			PostLoad( serverFolders, existingFolders );
		}

		private Dictionary<Int32, ReferenceCatalogFolder> PrepareLoad()
		{
			// _loadSync is static, so preparing and applying loads are serialized across every
			// catalog instance.
			lock ( _loadSync )
			{
				// Forces IsPDMInstalled to recompute after the new load; the other flags keep
				// their values.
				_isPDMInstalled = null;

				Dictionary<Int32, ReferenceCatalogFolder> existingFolders = null;

				// On the first load RootFolder is null, so no folders are collected and PostLoad
				// creates every folder anew.
				if ( RootFolder != null )
				{
					existingFolders = new Dictionary<Int32, ReferenceCatalogFolder>();

					// Flattens the current tree so PostLoad can match server folders by id and
					// update the existing objects.
					GetFolders( RootFolder, existingFolders );
				}

				return existingFolders;
			}
		}

		private void PostLoad( List<Data.ReferenceCatalogFolder> serverFolders, Dictionary<Int32, ReferenceCatalogFolder> existingFolders )
		{
			lock ( _loadSync )
			{
				ReferenceCatalogFolder rootFolder = null;

				// Sized from the server list, since each folder with a nonzero id adds one entry.
				Dictionary<Int32, ReferenceCatalogFolder> loadedFolders = new Dictionary<Int32, ReferenceCatalogFolder>( serverFolders.Count );

				Int32 itemsCount = 0;

				foreach ( Data.ReferenceCatalogFolder serverFolder in serverFolders )
				{
					// Totals items across all folders to size the reference dictionary in the
					// second pass.
					itemsCount += serverFolder.Items.Count;

					// Folders with id 0 get no folder object; their items are handled in the
					// second pass.
					if ( serverFolder.Key.Id != 0 )
					{
						// Reusing the existing object keeps the same instance for callers that
						// hold it; Initialize takes the new server data.
						if ( existingFolders != null && existingFolders.TryGetValue( serverFolder.Key.Id, out ReferenceCatalogFolder folder ) )
						{
							folder.Initialize( serverFolder );
						}
						else
						{
							folder = new ReferenceCatalogFolder( this, serverFolder );
						}

						// A duplicate folder id from the server makes Add throw and abort the
						// load.
						loadedFolders.Add( folder.Id, folder );

						// The folder whose ParentId is 0 becomes the root; if several qualify, the
						// last one in server order wins.
						if ( serverFolder.ParentId == 0 )
						{
							rootFolder = folder;
						}
					}
				}

				// Items are read in a second pass so that every folder, root included, already
				// exists before any parent link is made.
				Dictionary<Int32, ReferenceInfo> loadedReferences = new Dictionary<Int32, ReferenceInfo>( itemsCount );

				foreach ( Data.ReferenceCatalogFolder serverFolder in serverFolders )
				{
					// Items of a folder with id 0 (or one not built above) are given the root
					// folder as their folder.
					if ( serverFolder.Key.Id == 0 || !loadedFolders.TryGetValue( serverFolder.Key.Id, out ReferenceCatalogFolder folder ) )
					{
						folder = rootFolder;
					}
					else if ( serverFolder.ParentId > 0 && loadedFolders.TryGetValue( serverFolder.ParentId, out ReferenceCatalogFolder parent ) )
					{
						parent.AddFolder( folder );
					}

					foreach ( Data.ReferenceCatalogItem serverItem in serverFolder.Items )
					{
						// Matches old references by the item's GroupId so an existing
						// ReferenceInfo is updated rather than replaced.
						if ( _allReferences != null && _allReferences.TryGetValue( serverItem.GroupId, out ReferenceInfo reference ) )
						{
							reference.Initialize( serverItem, folder );
						}
						else
						{
							reference = new ReferenceInfo( Connection, serverItem, folder );
						}

						// A duplicate reference id makes Add throw, which leaves the old
						// dictionaries and RootFolder unchanged.
						loadedReferences.Add( reference.Id, reference );

						// Only folders with a positive id get the reference in their own list;
						// items of a folder with id 0 point to the root but are not added to it.
						if ( serverFolder.Key.Id > 0 )
						{
							folder.AddReference( reference );
						}
					}
				}

				// Sorting runs after every folder and reference is attached, so each folder is
				// sorted only once.
				foreach ( ReferenceCatalogFolder folder in loadedFolders.Values )
				{
					folder.Sort( true, true );
				}

				// The new dictionaries and root are assigned only at the end, so readers see
				// either the old set or the complete new one.
				_allFolders = loadedFolders;
				_allReferences = loadedReferences;

				RootFolder = rootFolder;
			}
		}

		/// <summary>
		/// Возвращает список всех доступных текущему пользователю справочников.
		/// </summary>
		public List<ReferenceInfo> GetReferences()
		{
			// Returns a new list each call, so callers may change it without touching the catalog;
			// order comes from ReferenceInfo's own comparison.
			List<ReferenceInfo> references = new List<ReferenceInfo>( _allReferences.Values );

			references.Sort();

			return references;
		}

		/// <summary>
		/// Возвращает список всех доступных текущему пользователя папок.
		/// </summary>
		public List<ReferenceCatalogFolder> GetFolders()
		{
			// Copies and sorts like GetReferences; FindFolderByName and FindFolder(Guid) also use
			// this sorted copy.
			List<ReferenceCatalogFolder> folders = new List<ReferenceCatalogFolder>( _allFolders.Values );

			folders.Sort();

			return folders;
		}

		/// <summary>
		/// Находит информацию о справочнике по его идентификатору.
		/// </summary>
		/// <param name="referenceId">Идентификатор справочника.</param>
		/// <returns>Информация о справочнике <see cref="ReferenceInfo" /> или <see langword="null" />, если справочник с указанным идентификатором не был найден.</returns>
		public ReferenceInfo Find( Int32 referenceId )
		{
			// Plain dictionary lookup; an unknown id gives null rather than an exception.
			if ( _allReferences.TryGetValue( referenceId, out ReferenceInfo reference ) )
			{
				return reference;
			}

			return null;
		}

		/// <summary>
		/// Находит информацию о справочнике по его идентификатору-GUID.
		/// </summary>
		/// <param name="referenceGuid">Информация о справочнике.</param>
		/// <returns>Информация о справочнике <see cref="ReferenceInfo" /> или <see langword="null" />, если справочник с указанным идентификатором не был найден.</returns>
		public ReferenceInfo Find( Guid referenceGuid )
		{
			// An empty GUID returns null without consulting the cache.
			if ( referenceGuid == Guid.Empty )
				return null;

			// The cache gets the reference list of the connection's catalog and this class's Find
			// as a method group.
			return Connection.GuidToIdCache.Find( referenceGuid, Connection.ReferenceCatalog._allReferences.Values, Find );
		}

		/// <summary>
		/// Находит информацию о служебном справочнике по его типу.
		/// </summary>
		/// <param name="reference">Тип служебного справочника.</param>
		/// <returns>Информация о справочнике <see cref="ReferenceInfo" /> или <see langword="null" />, если справочник не был найден.</returns>
		public ReferenceInfo Find( SpecialReference reference )
		{
			ReferenceInfo info;

			// Each SpecialReference value maps to a system parameter group constant and goes
			// through the matching Find overload.
			switch ( reference )
			{
				case SpecialReference.Files:                   info = Find( SystemParameterGroups.Files );                    break;
				case SpecialReference.FileServers:             info = Find( SystemParameterGroups.FileServers );              break;
				case SpecialReference.CachingFileServers:      info = Find( SystemParameterGroups.CachingFileServers );       break;
				case SpecialReference.Users:                   info = Find( SystemParameterGroups.Users );                    break;
				case SpecialReference.Units:                   info = Find( SystemParameterGroups.Units );                    break;
				case SpecialReference.Icons:                   info = Find( SystemParameterGroups.Icons );                    break;
				case SpecialReference.Messages:                info = Find( SystemParameterGroups.Messages );                 break;
				case SpecialReference.Projects:                info = Find( SystemParameterGroups.Projects );                 break;
				case SpecialReference.Classifiers:             info = Find( SystemParameterGroups.Classifiers );              break;
				case SpecialReference.ClassifiersCodeElements: info = Find( SystemParameterGroups.ClassifiersCodeElements );  break;
				case SpecialReference.Resources:               info = Find( SystemParameterGroups.Resources );                break;
				case SpecialReference.Calendar:                info = Find( SystemParameterGroups.Calendar );                 break;
				case SpecialReference.Workflow:                info = Find( SystemParameterGroups.Workflow );                 break;
				// WorkingAreas is looked up through the Folders group.
				case SpecialReference.WorkingAreas:            info = Find( SystemParameterGroups.Folders );                  break;
				case SpecialReference.Documents:               info = Find( SystemParameterGroups.Documents );                break;
				case SpecialReference.SearchQueries:           info = Find( SystemParameterGroups.SearchQueries );            break;
				case SpecialReference.Macros:                  info = Find( SystemParameterGroups.Macros );                   break;
				case SpecialReference.Reports:                 info = Find( SystemParameterGroups.Reports );                  break;
				case SpecialReference.ReportGenerators:        info = Find( SystemParameterGroups.ReportGenerators );         break;
				case SpecialReference.GlobalParameters:        info = Find( SystemParameterGroups.GlobalParameters );         break;
				case SpecialReference.Nomenclature:            info = Find( SystemParameterGroups.Nomenclature );             break;
				case SpecialReference.BomSections:             info = Find( SystemParameterGroups.BomSections );              break;
				case SpecialReference.Materials:               info = Find( SystemParameterGroups.Materials );                break;
				case SpecialReference.MaterialsMark:           info = Find( SystemParameterGroups.MaterialsMark );            break;
				case SpecialReference.MaterialsVisualProperties: info = Find( SystemParameterGroups.MaterialsVisualProperties ); break;
				case SpecialReference.Orders:                  info = Find( SystemParameterGroups.Orders );                   break;
				case SpecialReference.SchedulingPlans:         info = Find( SystemParameterGroups.SchedulingPlans );          break;
				case SpecialReference.Batches:                 info = Find( SystemParameterGroups.Batches );                  break;
				case SpecialReference.SchedulingTasks:         info = Find( SystemParameterGroups.SchedulingTasks );          break;
				case SpecialReference.OrdersPositions:         info = Find( SystemParameterGroups.OrdersPositions );          break;
				case SpecialReference.KnowledgeBase:           info = Find( SystemParameterGroups.KnowledgeBase );            break;
				case SpecialReference.Certificates:            info = Find( SystemParameterGroups.Certificates );             break;
				case SpecialReference.NavigationPanel:         info = Find( SystemParameterGroups.NavigationPanel );          break;
				case SpecialReference.Tasks:                   info = Find( SystemParameterGroups.Tasks );                    break;
				case SpecialReference.UserDialogs:             info = Find( SystemParameterGroups.UserDialogs );              break;
				case SpecialReference.Credentials:             info = Find( SystemParameterGroups.Credentials );              break;

				// Enum values without a case here return null instead of throwing.
				default:
					info = null; break;
			}

			return info;
		}

		/// <summary>
		/// Находит информацию о справочнике по его имени.
		/// </summary>
		/// <param name="referenceName">Имя справочника.</param>
		/// <returns>Информация о справочнике <see cref="ReferenceInfo" /> или <see langword="null" />, если справочник не был найден.</returns>
		public ReferenceInfo Find( String referenceName )
		{
			// Null, empty and whitespace-only names all return null.
			if ( String.IsNullOrWhiteSpace( referenceName ) )
			{
				return null;
			}

			// Text that parses as a GUID is treated as a GUID lookup and is never compared with
			// names.
			if ( Guid.TryParse( referenceName, out Guid parameterGroupGuid ) )
			{
				return Find( parameterGroupGuid );
			}

			// When the text parses as an XML id, the lookup ends here whatever the result: a plain
			// id goes to Find(int), and a set flag returns null.
			if ( ParameterGroup.TryParseXmlId( referenceName, out Int32 referenceId, out Boolean xmlIdFlag ) )
			{
				if ( !xmlIdFlag )
				{
					return Find( referenceId );
				}

				return null;
			}

			// Falls back to a linear scan; the first case-insensitive match in dictionary order
			// wins, so "files" matches a reference named "Files".
			foreach ( ReferenceInfo reference in _allReferences.Values )
			{
				if ( String.Compare( reference.Name, referenceName, true ) == 0 )
				{
					return reference;
				}
			}

			return null;
		}

		/// <summary>
		/// Находит папку в справочнике по ее имени.
		/// </summary>
		/// <param name="name">Имя папки.</param>
		/// <returns>Папка справочника <see cref="ReferenceCatalogFolder" /> или <see langword="null" />, если папка с указанным именем не была найдена.</returns>
		public ReferenceCatalogFolder FindFolderByName( String name )
		{
			// Exact, case-sensitive match over the sorted list; with duplicate names the first in
			// sort order is returned.
			return GetFolders().FirstOrDefault( f => f.Name == name );
		}

		/// <summary>
		/// Находит папку в справочнике по полному пути (полное имя папки). Отделять имена папок в пути следует символом "\".
		/// </summary>
		/// <param name="fullName">Полное имя папки.</param>
		/// <returns>Папка справочника <see cref="ReferenceCatalogFolder" /> или <see langword="null" />, если папка с указанным полным именем не была найдена.</returns>
		public ReferenceCatalogFolder FindFolder( String fullName )
		{
			ReferenceCatalogFolder folder = RootFolder;

			// Null or empty path returns the root folder itself, which is null before the first
			// load.
			if ( String.IsNullOrEmpty( fullName ) )
			{
				return folder;
			}

			// Each segment is matched among the direct children of the previous folder; "A\B" goes
			// root, then child A, then A's child B.
			String[] names = fullName.Split( '\\' );

			for ( Int32 i = 0; i < names.Length; i++ )
			{
				String name = names[ i ];

				// Matching ignores case; an empty segment, as from a leading or trailing
				// backslash, looks for a child whose name is empty.
				folder = folder.Folders.FirstOrDefault( f => String.Compare( f.Name, name, true ) == 0 );

				// Any missing segment ends the walk with null rather than returning a partial
				// path.
				if ( folder == null )
				{
					return null;
				}
			}

			return folder;
		}

		/// <summary>
		/// Находит папку в справочнике по ее идентификатору-GUID.
		/// </summary>
		/// <param name="folderGuid">идентификатор-GUID папки.</param>
		/// <returns>Папка справочника <see cref="ReferenceCatalogFolder" /> или <see langword="null" />, если папка с указанным идентификатором не была найдена.</returns>
		public ReferenceCatalogFolder FindFolder( Guid folderGuid )
		{
			// Linear scan over a fresh sorted copy of all folders; an unknown GUID gives null.
			return GetFolders().FirstOrDefault( f => f.Guid == folderGuid );
		}

		/// <summary>
		/// Регистрирует класс служебного справочника в системе.
		/// </summary>
		/// <param name="parameterGroupGuid">Идентификатор-GUID служебного справочника, для которого регистрируется класс.</param>
		/// <param name="classObjectGuid">Идентификатор-GUID объекта классификатора, соответствующего служебному справочнику. Если равен <see cref="Guid.Empty" />, то проверки на объект классификатора в служебном справочнике не выполняются.</param>
		/// <param name="specialReferenceObjectType">Тип класса, реализующего логику работы объектов служебного справочника.</param>
		public static void RegisterSpecialReferenceObject( Guid parameterGroupGuid, Guid classObjectGuid, Type specialReferenceObjectType )
		{
			if ( specialReferenceObjectType == null )
			{
				throw new ArgumentNullException( nameof( specialReferenceObjectType ) );
			}

			// Calling GetGenericTypeDefinition on an open generic type returns that same type, so
			// this is the open SpecialReferenceObject<> definition.
			Type referenceBaseType = typeof( SpecialReferenceObject<> ).GetGenericTypeDefinition();

			Boolean inherited = false;

			// Walks the base class chain only, so the given type must derive from some
			// SpecialReferenceObject<T>; the type itself is not checked.
			for ( Type baseType = specialReferenceObjectType.BaseType; baseType != null && baseType != typeof( Object ); baseType = baseType.BaseType )
			{
				if ( baseType.IsGenericType && baseType.GetGenericTypeDefinition() == referenceBaseType )
				{
					inherited = true;
					break;
				}
			}

			if ( !inherited )
			{
				// The message is built from a resource template with the given type and the
				// required base type.
				throw new ArgumentException( String.Format( Strings.Messages.TypeInheritanceError, specialReferenceObjectType, typeof( SpecialReferenceObject<> ) ) );
			}

			// When a connection exists, the reference's cached description is cleared so the newly
			// registered class takes effect; a GUID not in the catalog is skipped by the
			// null-conditional call.
			if ( ServerGateway.IsConnected )
			{
				ServerGateway.Connection.ReferenceCatalog.Find( parameterGroupGuid )?.ClearDescription();
			}

			Internal.ReferenceManager.RegisterSpecialReferenceObjectType( parameterGroupGuid, classObjectGuid, specialReferenceObjectType );
		}

		/// <summary>
		/// Регистрирует служебный справочник в системе.
		/// </summary>
		/// <param name="parameterGroupGuid">Идентификатор-GUID объекта классификатора, соответствующего служебному справочнику.</param>
		/// <param name="referenceFactory">Фабрика, создающая экземпляры класса, реализующего функциональность служебного справочника.</param>
		public static void RegisterSpecialReference( Guid parameterGroupGuid, SpecialReferenceFactory referenceFactory )
		{
			// Same description reset as RegisterSpecialReferenceObject, but for a factory; the
			// factory must not be null.
			if ( referenceFactory == null )
			{
				throw new ArgumentNullException( nameof( referenceFactory ) );
			}

			if ( ServerGateway.IsConnected )
			{
				ServerGateway.Connection.ReferenceCatalog.Find( parameterGroupGuid )?.ClearDescription();
			}

			Internal.ReferenceManager.Register( parameterGroupGuid, referenceFactory );
		}

		/// <summary>
		/// Process-wide registry keyed by provider GUID; every access locks the dictionary itself.
		/// </summary>
		private static readonly Dictionary<Guid, ISystemEventHandlerProvider> _eventHandlers = new Dictionary<Guid, ISystemEventHandlerProvider>();
		/// <summary>
		/// Static, so loads of different connections share this one lock.
		/// </summary>
		private static readonly Object _loadSync = new Object();

		/// <summary>
		/// Returns a snapshot list of every provider that supports the group, taken under the lock
		/// so later registrations do not change it.
		/// </summary>
		public static List<ISystemEventHandlerProvider> GetSystemEventHandlers( Guid parameterGroupGuid )
		{
			lock ( _eventHandlers )
			{
				return _eventHandlers.Values.Where( handler => handler.SupportsParameterGroup( parameterGroupGuid ) ).ToList();
			}
		}

		/// <summary>
		/// Returns null both for an unknown handler id and for a known handler that does not
		/// support the given group.
		/// </summary>
		internal static ISystemEventHandlerProvider GetSystemEventHandler( Guid handlerId, Guid parameterGroupGuid )
		{
			lock ( _eventHandlers )
			{
				if ( !_eventHandlers.TryGetValue( handlerId, out ISystemEventHandlerProvider handler ) || !handler.SupportsParameterGroup( parameterGroupGuid ) )
				{
					return null;
				}

				return handler;
			}
		}

		/// <summary>
		/// Регистрирует поставщика обработчиков системных событий справочников.
		/// </summary>
		/// <param name="handler">Поставщик обработчиков системных событий.</param>
		/// <returns><see langword="true" /> если поставщик обработчиков системных событий был успешно зарегистрирован, иначе <see langword="false" />, если поставщик обработчиков системных событий с таким идентификатором-GUID уже зарегистрирован.</returns>
		public static Boolean RegisterSystemEventHandler( ISystemEventHandlerProvider handler )
		{
			// A null provider throws; a duplicate GUID does not throw but returns false.
			if ( handler == null )
			{
				throw new ArgumentNullException( nameof( handler ) );
			}

			lock ( _eventHandlers )
			{
				// The first provider registered with a GUID stays; later ones with the same GUID
				// are ignored.
				if ( _eventHandlers.ContainsKey( handler.Guid ) )
				{
					return false;
				}

				_eventHandlers.Add( handler.Guid, handler );
			}

			return true;
		}

        /// <summary>
        /// Получает признак того, установлены ли компоненты PDM.
        /// </summary>
        /// <returns><see langword="true" />, если компоненты PDM установлены, иначе <see langword="false" />.</returns>
        public Boolean IsPDMInstalled
        {
			 // Computed on first read and then cached; PrepareLoad clears it, so the next read
			 // after a reload checks again.
			 get
			 {
				if ( _isPDMInstalled is Boolean isPDMInstalled )
				{
					return isPDMInstalled;
				}

				// All five system references must resolve; evaluation stops at the first missing
				// one.
				isPDMInstalled = Find( SystemParameterGroups.ApplicabilityInProducts ) != null &&
					             Find( SystemParameterGroups.ProductsClassifier   ) != null &&
					             Find( SystemParameterGroups.StructureTypes       ) != null &&
					             Find( SystemParameterGroups.DesignContexts       ) != null &&
					             Find( SystemParameterGroups.TypicalConfigurationSettings ) != null;

				_isPDMInstalled = isPDMInstalled;

				return isPDMInstalled;
			 }
        }

        /// <summary>
        /// Reports whether all five data exchange references exist; the result is cached and
        /// nothing in this class clears it.
        /// </summary>
        public Boolean IsDataExchangeInstalled
        {
			 get
			 {
				if ( _isDataExchangeInstalled is Boolean isDataExchangeInstalled )
				{
					return isDataExchangeInstalled;
				}

				// Short-circuit AND: a missing first group skips the other four lookups.
				isDataExchangeInstalled = Find( SystemParameterGroups.MasterDataBindings   ) != null &&
							              Find( SystemParameterGroups.MasterDataServers    ) != null &&
					                      Find( SystemParameterGroups.MasterDataTasks      ) != null &&
					                      Find( SystemParameterGroups.WebServices          ) != null &&
					                      Find( SystemParameterGroups.ServerDataTransfers  ) != null;

				_isDataExchangeInstalled = isDataExchangeInstalled;

				return isDataExchangeInstalled;
			 }
		}

		/// <summary>
		/// Requires all three library references; the cached result is kept for the life of the
		/// catalog.
		/// </summary>
		public Boolean IsLibraryInstalled
		{
			 get
			 {
				if ( _isLibraryInstalled is Boolean isLibraryInstalled )
				{
					return isLibraryInstalled;
				}

				isLibraryInstalled = Find( SystemParameterGroups.Libraries                ) != null &&
				                     Find( SystemParameterGroups.LibraryElementsUsageRules) != null &&
					                 Find( SystemParameterGroups.RestrictiveLists         ) != null;

				_isLibraryInstalled = isLibraryInstalled;

				return isLibraryInstalled;
			 }
		}

		/// <summary>
		/// Depends on a single reference; cached like the other flags.
		/// </summary>
		public Boolean IsNSIClassifierInstalled
		{
			 get
			 {
				if ( _isNSIClassifierInstalled is Boolean isNSIClassifierInstalled )
				{
					return isNSIClassifierInstalled;
				}

				isNSIClassifierInstalled = Find( SystemParameterGroups.NSIClassifier ) != null;

				_isNSIClassifierInstalled = isNSIClassifierInstalled;

				return isNSIClassifierInstalled;
			 }
		}

		/// <summary>
		/// Depth-first walk that records a folder and all its descendants; assigning through the
		/// indexer overwrites a repeated id instead of throwing.
		/// </summary>
		private static void GetFolders( ReferenceCatalogFolder folder, Dictionary<Int32, ReferenceCatalogFolder> folders )
		{
			folders[ folder.Id ] = folder;

			// ToArray takes a snapshot of the child list before descending into it.
			foreach ( ReferenceCatalogFolder childFolder in folder.Folders.ToArray() )
			{
				GetFolders( childFolder, folders );
			}
		}

		/// <summary>
		/// Adds one reference outside a full load; an id already present is ignored, so a repeat
		/// call does nothing.
		/// </summary>
		internal void AddReference( ReferenceInfo reference )
		{
			if ( _allReferences.ContainsKey( reference.Id ) )
				return;

			_allReferences.Add( reference.Id, reference );

			if ( reference.Parent != null )
			{
				// Keeps the parent folder's list in step with the dictionary and sorts only that
				// folder with the flags (true, false).
				reference.Parent.AddReference( reference );
				reference.Parent.Sort( true, false );
			}
		}

		/// <summary>
		/// Removing an id that is not present does nothing, but the reference must have a non-null
		/// Parent.
		/// </summary>
		internal void RemoveReference( ReferenceInfo reference )
		{
			_allReferences.Remove( reference.Id );

			reference.Parent.RemoveReference( reference );
		}

		#region Устаревшие элементы

		/// <summary>
		/// Корневая папка справочника.
		/// </summary>
		[Obsolete( "Use ServerConnection.ReferenceCatalog.RootFolder" )]
		public static ReferenceCatalogFolder Root => ServerGateway.Connection.ReferenceCatalog.RootFolder;

		/// <summary>
		/// Static wrappers forward to the catalog of ServerGateway.Connection, which must be set.
		/// </summary>
		[Obsolete( "Use ServerConnection.ReferenceCatalog.Load()" )]
		public static void Reload() => ServerGateway.Connection.ReferenceCatalog.Load();

		[Obsolete( "Use ServerConnection.ReferenceCatalog.GetReferences()" )]
		public static List<ReferenceInfo> GetAllReferences() => ServerGateway.Connection.ReferenceCatalog.GetReferences();

		[Obsolete( "Use ServerConnection.ReferenceCatalog.Find()" )]
		public static ReferenceInfo FindReference( Int32 referenceId ) => ServerGateway.Connection.ReferenceCatalog.Find( referenceId );

		[Obsolete( "Use ServerConnection.ReferenceCatalog.Find()" )]
		public static ReferenceInfo FindReference( Guid referenceGuid ) => ServerGateway.Connection.ReferenceCatalog.Find( referenceGuid );

		[Obsolete( "Use ServerConnection.ReferenceCatalog.Find()" )]
		public static ReferenceInfo FindReference( SpecialReference reference ) => ServerGateway.Connection.ReferenceCatalog.Find( reference );

		[Obsolete( "Use ServerConnection.ReferenceCatalog.Find()" )]
		public static ReferenceInfo FindReference( String referenceName ) => ServerGateway.Connection.ReferenceCatalog.Find( referenceName );

		/// <summary>
		/// Reports locked both when the reference is missing and when its activity status is not
		/// Normal.
		/// </summary>
		[Obsolete]
		public static Boolean IsLocked( Int32 referenceId ) => !( ServerGateway.Connection.ReferenceCatalog.Find( referenceId ) is ReferenceInfo reference ) || reference.ActivityStatus != GroupActivityStatus.Normal;

		[Obsolete]
		public static Boolean IsLocked( Guid referenceGuid ) => !( ServerGateway.Connection.ReferenceCatalog.Find( referenceGuid ) is ReferenceInfo reference ) || reference.ActivityStatus != GroupActivityStatus.Normal;

		[Obsolete]
		public static Boolean IsLocked( SpecialReference reference ) => !( FindReference( reference ) is ReferenceInfo info ) || info.ActivityStatus != GroupActivityStatus.Normal;

		/// <summary>
		/// Creates a builder for the given folder without checking the folder for null.
		/// </summary>
		[Obsolete]
		public static ReferenceBuilder CreateReferenceBuilder( ReferenceCatalogFolder folder ) => new ReferenceBuilder( folder );

		/// <summary>
		/// A null parent throws ArgumentNullException before any folder is created.
		/// </summary>
		[Obsolete( "Use ReferenceCatalogFolder.CreateFolder" )]
		public static ReferenceCatalogFolder CreateFolder( String name, ReferenceCatalogFolder parent ) => parent != null ? parent.CreateFolder( name ) : throw new ArgumentNullException( nameof( parent ) );

		[Obsolete( "Use ReferenceCatalogFolder.Rename" )]
		public static void RenameFolder( ReferenceCatalogFolder folder, String name )
		{
			if ( folder == null )
			{
				throw new ArgumentNullException( nameof( folder ) );
			}

			folder.Rename( name );
		}

		[Obsolete( "Use ReferenceCatalogFolder.Delete" )]
		public static void DeleteFolder( ReferenceCatalogFolder folder )
		{
			if ( folder == null )
			{
				throw new ArgumentNullException( nameof( folder ) );
			}

			folder.Delete();
		}

		/// <summary>
		/// Both arguments are checked before the move, so a null new parent fails before anything
		/// is changed.
		/// </summary>
		[Obsolete( "Use ReferenceCatalogFolder.MoveTo" )]
		public static void MoveFolder( ReferenceCatalogFolder folder, ReferenceCatalogFolder newParent )
		{
			if ( folder == null )
			{
				throw new ArgumentNullException( nameof( folder ) );
			}

			if ( newParent == null )
			{
				throw new ArgumentNullException( nameof( newParent ) );
			}

			folder.MoveTo( newParent );
		}

		#endregion Устаревшие элементы
	}
}
