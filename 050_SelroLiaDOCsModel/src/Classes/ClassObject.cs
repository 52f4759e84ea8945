using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Configuration.Dialogs;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Events;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.Revisions;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Signatures;
using SelroLia.DOCs.Model.Stages;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Classes
{
	/// <summary>
	/// Представляет класс справочника или иной группы параметров.
	/// </summary>
	public class ClassObject : ParameterGroupManager, IComparable<ClassObject>, IComparable
	{
		/// <summary>
		/// Название атрибута класса, хранящего сведения о параметрах, подписываемых цифровой подписью.
		/// </summary>
		[Obsolete( "Use GetSigningParametersInfo()" )]
		public const string SigningParametersAttributeName = "SigningParameters";

		private ClassObjectCollection _childClasses;
		private ClassObjectCollection _childObjectClasses;
		private ClassObjectCollection _masterObjectClasses;
		internal IconImageHolder _iconHolder;
		private Scheme _scheme;
		private NomenclatureType _linkedNomenclatureType;
		private ClassObjectAttributes _attributes;
		private string _firstRevisionName;
		private RevisionNamingRuleObject _revisionNamingRule;
		private Dictionary<int, bool> _eventsInheritanceMap;

		private ObjectFormat _objectFormat;
		private ObjectFormatter _formatter;

		/// <summary>
		/// Инициализирует новый экземпляр класса.
		/// </summary>
		/// <param name="owner">Коллекция классов, которой принадлежит объект.</param>
		/// <exception cref="ArgumentNullException">
		/// <para>Значение параметра <paramref name="owner"/> равно <see langword="null"/>.</para>
		/// </exception>
		protected ClassObject( ClassTree owner )
			: this( owner, null )
		{
			if ( owner == null )
				throw new ArgumentNullException( "owner" );
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса на основе класса, заданного в параметре <paramref name="source"/>.
		/// </summary>
		/// <param name="owner">Коллекция классов, которой принадлежит объект.</param>
		/// <param name="source">Класс, на основе которого будет создан экземпляр класса.</param>
		internal ClassObject( ClassTree owner, Data.ClassObject source )
		{
			Classes = owner;
			Source = source;
		}

		internal virtual void Initialize( ClassObject baseClass, IDictionary<int, List<ClassObject>> childClassMap )
		{
			Base = baseClass;

			// The icon holder is reset on every reinitialization because the base class, and with
			// it the inherited icon, may have changed.
			_iconHolder.Reset();

			{
				DomainObjectCollection<ParameterGroup>.CreationHelper helper = new DomainObjectCollection<ParameterGroup>.CreationHelper();

				// A root class starts from the table's main group; a derived class starts with
				// everything its base already has, so inherited groups come before the class's own
				// ones.
				if ( Base == null )
					helper.Add( MainGroup );
				else
					helper.AddRange( Base.ParameterGroups );

				ParameterGroupCollection relations = Classes.Owner.GetRelations();
				foreach ( Guid groupGuid in Source.ParameterGroups )
				{
					// Guids already present from the base are skipped, and guids not found among
					// the table's relations are dropped without error, so stale or duplicate
					// entries in the source never throw.
					ParameterGroup parameterGroup = helper.Values.FirstOrDefault( g => g.Guid == groupGuid );
					if ( parameterGroup == null )
					{
						parameterGroup = relations.Find( groupGuid );
						if ( parameterGroup != null )
							helper.Add( parameterGroup );
					}
				}

				// ParameterGroups must be assigned before the nested child initialization below,
				// because each child copies Base.ParameterGroups from this instance.
				Initialize( ParameterGroups = new ParameterGroupCollection( MainGroup.Connection, helper ) );
			}

			{
				DomainObjectCollection<ParameterGroup>.CreationHelper helper = new DomainObjectCollection<ParameterGroup>.CreationHelper();

				if ( Base != null )
					helper.AddRange( Base.SwappedToSelfParameterGroups );

				ParameterGroupCollection relations = Classes.Owner.GetRelations();
				foreach ( Guid groupGuid in Source.SwappedToSelfParameterGroups )
				{
					ParameterGroup parameterGroup = helper.Values.FirstOrDefault( g => g.Guid == groupGuid );
					if ( parameterGroup == null )
					{
						parameterGroup = relations.Find( groupGuid );
						if ( parameterGroup != null )
							helper.Add( parameterGroup.GetSwappedLink() );
					}
				}

				SwappedToSelfParameterGroups = new ParameterGroupCollection( MainGroup.Connection, helper );
			}

			// Cached lazy collections and the attributes are dropped so they rebuild from the new
			// source; the scheme is kept only while the source still points at the same scheme id.
			_childObjectClasses = null;
			_childClasses = null;
			_masterObjectClasses = null;
			if ( _scheme != null && Source.SchemeId != _scheme.Id )
				_scheme = null;
			_attributes = null;

			// The child map is built once at the top call and passed down, so the whole subtree is
			// reinitialized recursively with the new base, without regrouping at each level.
			if ( childClassMap == null )
				childClassMap = Classes.GroupByBaseClass();
			if ( childClassMap.TryGetValue( Id, out List<ClassObject> childClasses ) )
				foreach ( ClassObject childClass in childClasses )
					childClass.Initialize( this, childClassMap );

			_objectFormat = null;
			_formatter = null;

			// Copied into a new dictionary so later local edits do not write into the source data;
			// a null source map stays null.
			_eventsInheritanceMap = Source.EventHandlersInheritance?.ToDictionary( x => x.Key, x => x.Value );
		}

		/// <summary>
		/// The async variant does all work synchronously and returns a completed task.
		/// </summary>
		internal virtual ValueTask InitializeAsync( ClassObject baseClass, IDictionary<int, List<ClassObject>> childClassMap, CancellationToken token )
		{
			Initialize( baseClass, childClassMap );
			return new ValueTask();
		}

		/// <summary>
		/// Adds the group here and then recursively to every derived class in the map; the Contains
		/// check ends the recursion in classes that already have it. With a null map only this
		/// class changes.
		/// </summary>
		internal void AddParameterGroup( ParameterGroup group, IDictionary<int, List<ClassObject>> childClassMap )
		{
			if ( ParameterGroups.Contains( group ) )
				return;

			ParameterGroups.Add( group );
			Source.ParameterGroups.Add( group.Guid );
			AddSlaveGroup( group );

			if ( childClassMap != null && childClassMap.TryGetValue( Id, out List<ClassObject> childClasses ) )
				foreach ( ClassObject childClass in childClasses )
					childClass.AddParameterGroup( group, childClassMap );
		}

		/// <summary>
		/// Mirrors AddParameterGroup: removes from this class and recursively from derived classes,
		/// stopping where the group is absent.
		/// </summary>
		internal void RemoveParameterGroup( ParameterGroup group, IDictionary<int, List<ClassObject>> childClassMap )
		{
			if ( !ParameterGroups.Contains( group ) )
				return;

			ParameterGroups.Remove( group );
			Source.ParameterGroups.Remove( group.Guid );
			RemoveSlaveGroup( group );

			if ( childClassMap != null && childClassMap.TryGetValue( Id, out List<ClassObject> childClasses ) )
				foreach ( ClassObject childClass in childClasses )
					childClass.RemoveParameterGroup( group, childClassMap );
		}

		/// <summary>
		/// Updates the base's child list only if it was already built; an unbuilt list will be
		/// computed later from the tree and include this class anyway.
		/// </summary>
		internal virtual void Add()
		{
			Classes.AddClass( this );
			if ( Base?._childClasses != null )
				Base._childClasses.Add( this );
		}

		internal virtual void Remove()
		{
			Classes.RemoveClass( this );
			if ( Base?._childClasses != null )
				Base._childClasses.Remove( this );
		}

		/// <summary>
		/// Получает коллекцию классов, которой принадлежит объект.
		/// </summary>
		public ClassTree Classes { get; private set; }

		internal Data.ClassObject Source { get; set; }

		/// <summary>
		/// Получает идентификатор класса.
		/// </summary>
		public override int Id => ( (Data.PrimaryKey)Source.Key ).Id;

		/// <summary>
		/// Возвращает ИД класса на сервере.
		/// </summary>
		/// <returns>ИД класса на сервере.</returns>
		internal virtual int GetServerId() => Id;

		/// <summary>
		/// Получает глобальный идентификатор класса.
		/// </summary>
		public override Guid Guid => Source.Key.Guid;

		/// <summary>
		/// Получает родительский класс.
		/// </summary>
		public ClassObject Base { get; internal set; }

		/// <summary>
		/// Получает дочерние классы.
		/// </summary>
		public ClassObjectCollection ChildClasses => _childClasses ?? ( _childClasses = new ClassObjectCollection( MainGroup.Connection, GetChildClasses() ) );

		internal virtual DomainObjectCollection<ClassObject>.CreationHelper GetChildClasses()
		{
			DomainObjectCollection<ClassObject>.CreationHelper childClasses = new DomainObjectCollection<ClassObject>.CreationHelper();
			// Children are found by the source's base id, not by the Base reference, so the result
			// reflects stored data even before Initialize has run.
			childClasses.AddRange( Classes.AllClasses.Where( c => c.Source.BaseClassId == Id ) );
			return childClasses;
		}

		/// <summary>
		/// Получает значение, определяющее, может ли объект класса содержать дочерние объекты.
		/// </summary>
		public virtual bool CanContainChildren => Classes.Owner.HasHierarchy && ChildObjectClasses.Count > 0;

		/// <summary>
		/// Получает объект иконки класса справочника.
		/// </summary>
		public virtual IconImage Icon
		{
			get
			{
				// A class that uses its base icon never loads its own. Otherwise, a loaded but
				// null icon falls back to the base class or table icon.
				if ( !UseBaseClassIcon && !_iconHolder.IsLoaded )
					_iconHolder.Set( IconLoader.Load( MainGroup.Connection, Data.IconType.ClassObject, Id ) );

				return _iconHolder.Icon ?? GetClassIcon( Base, Classes.Owner, UseBaseClassIcon );
			}
		}

		/// <summary>
		/// Получает флаг, загружена ли иконка класса.
		/// </summary>
		public bool IconLoaded
		{
			get
			{
				// With an inherited icon, the loaded state is that of the class the icon actually
				// comes from: the base class, or the table for a root class.
				if ( !UseBaseClassIcon )
					return _iconHolder.IsLoaded;

				return GetIsClassIconLoaded( Base, Classes.Owner );
			}
		}

		private static bool GetIsClassIconLoaded( ClassObject baseClass, ParameterGroup masterTable )
		{
			if ( baseClass != null )
				return baseClass.IconLoaded;

			return masterTable.IconHolder.IsLoaded;
		}

		internal static IconImage GetClassIcon( ClassObject baseClass, ParameterGroup masterTable, bool useBaseClassIcon )
		{
			if ( useBaseClassIcon && baseClass != null )
				return baseClass.Icon;

			return masterTable.Icon;
		}

		internal static ValueTask<IconImage> GetClassIconAsync( ClassObject baseClass, ParameterGroup masterTable, bool useBaseClassIcon, CancellationToken token )
		{
			if ( useBaseClassIcon && baseClass != null )
				return baseClass.GetIconAsync( token );

			return masterTable.GetIconAsync( token );
		}

		/// <summary>
		/// Получает иконку класса.
		/// </summary>
		/// <param name="token">Токен для отслеживания отмены операции.</param>
		/// <returns>Задача с иконкой класса.</returns>
		/// <exception cref="DamagedServerConfigurationException">
		/// Некорректная конфигурация сервера.
		/// </exception>
		public virtual async ValueTask<IconImage> GetIconAsync( CancellationToken token = default )
		{
			if ( !UseBaseClassIcon && !_iconHolder.IsLoaded )
			{
				byte[] data = await IconLoader.LoadAsync( MainGroup.Connection, Data.IconType.ClassObject, Id, token ).ConfigureAwait( false );
				_iconHolder.Set( data );
			}

			// The fallback matches the synchronous Icon: base class when inheriting and a base
			// exists, otherwise the table icon.
			return _iconHolder.Icon ?? ( UseBaseClassIcon && Base != null ? await Base.GetIconAsync( token ).ConfigureAwait( false ) : await Classes.Owner.GetIconAsync( token ).ConfigureAwait( false ) );
		}

		/// <summary>
		/// Получает имя класса.
		/// </summary>
		public virtual string Name => Source.Name;

		/// <summary>
		/// Получает комментарий класса.
		/// </summary>
		public string Comment => Source.Description;

		/// <summary>
		/// Получает значение, однозначно определяющее возможность сохранения и создания объекта класса без подтверждения сохранения.
		/// </summary>
		public bool SupportsSaveAndCreate => Source.SupportsSaveAndCreate;

		/// <summary>
		/// Получает значение, всегда или никогда отображать команду смены класса в вкладке <b>Свойства объекта</b>.
		/// Для класса без родительского класса незаданное значение считается равным <see langword="false"/>.
		/// </summary>
		public bool? ShowChangeCommandInObjectProperties
		{
			get
			{
				// Only a root class turns an unset value into false; a derived class returns null
				// so that GetShowChangeCommandWithInheritance can take the value from its base.
				if ( Source.ShowChangeCommandInObjectProperties == null && Base == null )
					return false;

				return Source.ShowChangeCommandInObjectProperties;
			}
		}

		/// <summary>
		/// Получает значение, определяющее абстрактность класса.
		/// </summary>
		public bool IsAbstract => Source.Abstract;

		/// <summary>
		/// Получает значение, определяющее наследование класса.
		/// </summary>
		public bool IsSealed => Source.Sealed;

		/// <summary>
		/// Получает значение, определяющее наследование иконки.
		/// </summary>
		public bool UseBaseClassIcon => Source.UseBaseClassIcon;

		/// <summary>
		/// Получает значение, определяющее, можно ли создать новый объект без указания родительского объекта.
		/// </summary>
		public bool CanCreateInRoot => Source.CanCreateInRoot;

		/// <summary>
		/// Получает значение, определяющее наследование правила формирования номера ревизии.
		/// </summary>
		public bool InheritRevisionNamingRule => Attributes.RevisionNamingRule?.IsInherit ?? true;

		/// <summary>
		/// Получает правило формирования номера ревизии для данного класса.
		/// </summary>
		public RevisionNamingRuleObject RevisionNamingRule
		{
			get
			{
				// Cached once resolved. When the table does not support revisions the result stays
				// null and is re-evaluated on every call.
				if ( _revisionNamingRule == null && MainGroup.SupportsRevisions )
				{
					if ( InheritRevisionNamingRule )
					{
						_revisionNamingRule = Base?.RevisionNamingRule ?? MainGroup.RevisionNamingRule;
					}
					else
					{
						// An explicit rule stores its guid in the attribute value; the rules
						// reference is reloaded before lookup so a newly created rule can be
						// found.
						Guid ruleGuid = (Guid)Attributes.RevisionNamingRule.Value;
						MainGroup.Connection.References.RevisionNamingRules.Objects.Reload();
						_revisionNamingRule = MainGroup.Connection.References.RevisionNamingRules.GetRevisionNamingRule( ruleGuid );
					}
				}

				return _revisionNamingRule;
			}
		}

		/// <summary>
		/// Cached on first read, including a null name from a missing rule, which is recomputed
		/// next time because the cache is still null.
		/// </summary>
		internal string FirstRevisionName => _firstRevisionName ?? ( _firstRevisionName = (string)RevisionNamingRule?.FirstRevisionName );

		/// <summary>
		/// Получает тип отображения диалогового окна <b>Свойства объекта</b> при просмотре и редактировании объекта.
		/// </summary>
		public PropertiesDisplayType PropertiesDisplayType => (PropertiesDisplayType)Source.PropertiesDisplayType;

		/// <summary>
		/// Получает значение, позволяющее создавать новый объект на основе существующего и копирования параметров объекта на сервере.
		/// </summary>
		public bool CreateFromPrototype => Source.CreateFromPrototype;

		/// <summary>
		/// Получает значение, определяющее имеет ли класс свойство "Скрыт".
		/// </summary>
		public virtual bool Hidden => Source.Hidden;

		/// <summary>
		/// Получает значение, определяющее, можно ли создавать объекты класса в клиентской программе.
		/// </summary>
		/// <value>
		/// <c>true</c>, если объекты указанного класса можно создавать в клиентской программе, иначе <c>false</c>.
		/// </value>
		/// <remarks>
		/// Класс объекта может быть недоступен для создания в клиентской программе, например, если класс является абстрактным
		/// или является скрытым.
		/// </remarks>
		/// <seealso cref="IsAbstract"/>
		public virtual bool CanCreateObjects => !IsAbstract && !Hidden;

		/// <summary>
		/// Получает значение, определяющее, можно ли редактировать класс.
		/// </summary>
		public bool CanEdit => Source.SystemType != Data.SystemObjectType.System;

		/// <summary>
		/// Получает значение, определяющее, можно ли удалить класс.
		/// </summary>
		public bool CanDelete => Source.SystemType == Data.SystemObjectType.NotSystem;

		/// <summary>
		/// Определяет, можно ли для текущего класса создать дочерний объект класса, заданного в параметре <paramref name="classObject"/>.
		/// </summary>
		/// <param name="classObject">Класс дочернего объекта, в результате проверки которого будет принято решение возможно ли создание дочернего объекта указанного класса.</param>
		/// <returns><c>true</c> – класс <paramref name="classObject"/> может быть дочерним для текущего класса, иначе <c>false</c>.</returns>
		public bool CanCreateChildObject( ClassObject classObject )
		{
			if ( classObject == null )
				throw new ArgumentNullException( "classObject" );

			return ChildObjectClasses.Contains( classObject );
		}

		/// <summary>
		/// Получает коллекцию классов, объекты которых может содержать объект данного класса.
		/// </summary>
		/// <See cref="ParameterGroup.ContainingTable"/>
		public ClassObjectCollection ChildObjectClasses
		{
			get => _childObjectClasses ?? ( _childObjectClasses = new ClassObjectCollection( MainGroup.Connection, GetChildObjectClasses() ) );

			internal set => _childObjectClasses = value;
		}

		/// <summary>
		/// Получает значение, когда <see langword="true"/> указывает что в текущем классе, для свойств установлен флаг унаследовать набор классов объектов-владельцев и <see cref="MasterObjectClasses"/> возвращает набор классов унаследованный от родительского класса.
		/// В противном случае <see cref="MasterObjectClasses"/> всегда возвращает свой набор классов.
		/// </summary>
		/// <value>
		/// Возвращает значение, определяющее можно ли или нет наследовать набор классов объектов-владельцев.
		/// </value>
		public bool InheritMasterObjectClasses => Source.InheritMasterObjectClasses;

		/// <summary>
		/// Получает набор классов объектов-владельцев, для свойств текущего класса.
		/// </summary>
		public ClassObjectCollection MasterObjectClasses
		{
			get
			{
				// Owner classes exist only for one-to-many tables; for any other table this
				// returns null, not an empty collection.
				if ( !Classes.Owner.IsTableOneToMany )
					return null;

				if ( _masterObjectClasses == null )
				{
					if ( InheritMasterObjectClasses )
					{
						if ( Base == null )
						{
							// A root class that inherits owner classes allows every class of the
							// master group.
							_masterObjectClasses = Classes.Owner.MasterGroup.Classes.AllClasses;
						}
						else
						{
							_masterObjectClasses = Base.MasterObjectClasses;
						}
					}
					else
					{
						var helper = new DomainObjectCollection<ClassObject>.CreationHelper();

						foreach ( Guid classGuid in Source.MasterObjectClasses )
						{
							var masterClass = Classes.Owner.MasterGroup.Classes.Find( classGuid );
							// Unknown guids are dropped and duplicates are kept once, by class id.
							if ( masterClass != null && !helper.ContainsKey( masterClass.Id ) )
								helper.Add( masterClass );
						}

						_masterObjectClasses = new ClassObjectCollection( MainGroup.Connection, helper );
					}
				}

				return _masterObjectClasses;
			}
		}

		public async ValueTask<RevisionNamingRuleObject> GetRevisionNamingRuleAsync( CancellationToken token = default )
		{
			if ( _revisionNamingRule == null && MainGroup.SupportsRevisions )
			{
				if ( InheritRevisionNamingRule )
				{
					_revisionNamingRule = Base == null ?
						await MainGroup.GetRevisionNamingRuleAsync( token ).ConfigureAwait( false ) :
						await Base.GetRevisionNamingRuleAsync( token ).ConfigureAwait( false );
				}
				else
				{
					Guid ruleGuid = (Guid)Attributes.RevisionNamingRule.Value;

					var reference = await MainGroup.Connection.References.GetRevisionNamingRulesAsync( token ).ConfigureAwait( false );
					await reference.Objects.ReloadAsync( token ).ConfigureAwait( false );

					_revisionNamingRule = await reference.GetRevisionNamingRuleAsync( ruleGuid, token ).ConfigureAwait( false );
				}
			}

			return _revisionNamingRule;
		}

		/// <summary>
		/// Walks up the bases until one sets the value explicitly. With no explicit value anywhere
		/// the result is false.
		/// </summary>
		public bool GetShowChangeCommandWithInheritance()
		{
			if ( !ShowChangeCommandInObjectProperties.HasValue )
				return Base?.GetShowChangeCommandWithInheritance() ?? false;

			return ShowChangeCommandInObjectProperties.Value;
		}

		internal virtual DomainObjectCollection<ClassObject>.CreationHelper GetChildObjectClasses()
		{
			var childObjectClasses = new DomainObjectCollection<ClassObject>.CreationHelper();
			foreach ( Guid classGuid in Source.ChildObjectClasses )
			{
				var childClass = Classes.Find( classGuid );
				// Unknown guids are dropped and duplicate ids are ignored, so a repeated or
				// deleted class in the source never throws.
				if ( childClass != null && !childObjectClasses.ContainsKey( childClass.Id ) )
					childObjectClasses.Add( childClass );
			}

			return childObjectClasses;
		}

		/// <summary>
		/// Получает группы параметров, которые непосредственно принадлежат классу.
		/// </summary>
		/// <returns>Коллекция параметров класса.</returns>
		public ParameterGroupCollection ParameterGroups { get; private set; }


		/// <summary>
		/// Получает группы параметров для обратной связи, которые непосредственно принадлежат классу.
		/// </summary>
		/// <returns>Коллекция групп параметров класса.</returns>
		public ParameterGroupCollection SwappedToSelfParameterGroups { get; private set; }

		/// <summary>
		/// Получает коллекцию групп параметров, не присоединенных к классу.
		/// </summary>
		/// <returns>Коллекция групп параметров.</returns>
		public ParameterGroupCollection GetUnattachedParameterGroups()
		{
			return new ParameterGroupCollection( MainGroup.Connection, Classes.Owner.GetRelations().Where( g => !ParameterGroups.Contains( g ) ) );
		}

		/// <summary>
		/// Получает атрибуты класса.
		/// </summary>
		public ClassObjectAttributes Attributes
		{
			get
			{
				if ( _attributes == null )
				{
					// Attributes are parsed once and made read-only, so changes made through this
					// instance cannot alter the cached values.
					_attributes = Classes.CreateClassObjectAttributes( this );
					_attributes.Deserialize( Source.Attributes );
					_attributes.IsReadOnly = true;
				}

				return _attributes;
			}
		}

		/// <summary>
		/// Получает перечень параметров, подписываемых цифровой подписью.
		/// </summary>
		[Obsolete( "Use GetSigningParametersInfo()" )]
		public string SigningParameters => GetSigningParametersData();

		/// <summary>
		/// Получает значение, определяющее, является ли унаследованным уникальный индекс объекта.
		/// </summary>
		/// <value>
		/// <c>false</c> – параметры уникального индекса объекта заданы локально, <c>true</c> – унаследованы
		/// </value>
		public bool IsUniqueIndexInherit => Classes.Owner.IsReference && Source.UniqueIndexId == 0;

		/// <summary>
		/// Получает уникальный индекс класса для таблиц <see cref="ParameterGroup.TableType"/> = <see cref="ParameterGroupTableType.ReferenceType"/> и <see cref="ParameterGroupTableType.OneToMany"/>.
		/// </summary>
		public UniqueIndex UniqueIndex
		{
			get
			{
				// Only reference and one-to-many tables have unique indexes. An explicit id that
				// matches no index yields null rather than falling back to the base.
				if ( !Classes.Owner.IsReference && !Classes.Owner.IsTableOneToMany )
					return null;

				if ( Source.UniqueIndexId > 0 )
					return Classes.Owner.Indexes.FirstOrDefault( i => i.Id == Source.UniqueIndexId );

				if ( Base != null )
					return Base.UniqueIndex;

				return Classes.Owner.UniqueIndex; // default unique index for table
			}
		}

		/// <summary>
		/// Получает диалог класса, построенный в десктопном приложении.
		/// </summary>
		public Dialog Dialog => Classes.Owner.Dialogs.GetClassDialog( this );

		/// <summary>
		/// Получает диалог класса, построенный в вебклиенте.
		/// </summary>
		public Dialog WebDialog => Classes.Owner.WebDialogs.GetClassDialog( this );

		/// <summary>
		/// Получает диалог связи класса, построенный в десктопном приложении.
		/// </summary>
		public Dialog HierarchyLinkDialog => Classes.Owner.HierarchyType != ReferenceHierarchyType.Complex ? null : Classes.Owner.HierarchyGroup.Dialogs.GetClassDialog( this );

		/// <summary>
		/// Получает диалог связи класса, построенный в вебклиенте.
		/// </summary>
		public Dialog HierarchyLinkWebDialog => Classes.Owner.HierarchyType != ReferenceHierarchyType.Complex ? null : Classes.Owner.HierarchyGroup.WebDialogs.GetClassDialog( this );

		/// <summary>
		/// Получает значение, определяющее, является ли поведение связанности в окне добавлении связи унаследованным.
		/// </summary>
		public bool IsSupportMultiAttachmentInherit => Base?.SupportMultiAttachment == true;

		/// <summary>
		/// Получает значение, определяющее, будет ли отображаться флаг <b>Подключить к объектам</b> в окне добавления.
		/// </summary>
		public bool SupportMultiAttachment
		{
			get
			{
				if ( Classes.Owner.HierarchyType != ReferenceHierarchyType.Complex )
					return false;

				// Tables with activity dates or design contexts always show the flag in complex
				// hierarchies, whatever the class setting.
				if ( Classes.Owner.SupportsActivityDates || Classes.Owner.SupportsDesignContexts )
					return true;

				return Source.SupportMultiAttachment || IsSupportMultiAttachmentInherit;
			}
		}

		/// <summary>
		/// Метод для создания настроек группы для класса.
		/// </summary>
		/// <param name="settingsId">Идентификатор для сохранения настроек группы.</param>
		/// <param name="group">Группа для сохранения / загрузки настроек.</param>
		/// <returns>Настройки для группы класса.</returns>
		public T GetGroupSettings<T>( Guid settingsId, ParameterGroup group ) where T : ClassGroupSettings, new()
		{
			if ( group == null )
				throw new ArgumentNullException( nameof( group ) );

			// Settings are accessible only for groups attached to this class, inherited ones
			// included; any other group throws ArgumentException.
			if ( !ParameterGroups.Contains( group ) )
				throw new ArgumentException( string.Format( Resources.Strings.Messages.ClassDoesNotContainItem, this, group ), nameof( group ) );

			return group.GetGroupSettings<T>( settingsId, Id );
		}

		/// <summary>
		/// Отменяемый метод для создания настроек группы для класса.
		/// </summary>
		/// <param name="settingsId">Идентификатор для сохранения настроек группы.</param>
		/// <param name="group">Группа для сохранения / загрузки настроек.</param>
		/// <param name="token">Токен для отслеживания отмены операции.</param>
		/// <returns>Задача с настройками для группы класса.</returns>
		/// <exception cref="DamagedServerConfigurationException">
		/// Некорректная конфигурация сервера.
		/// </exception>
		public ValueTask<T> GetGroupSettingsAsync<T>( Guid settingsId, ParameterGroup group, CancellationToken token = default ) where T : ClassGroupSettings, new()
		{
			if ( group == null )
				throw new ArgumentNullException( nameof( group ) );

			if ( !ParameterGroups.Contains( group ) )
				throw new ArgumentException( string.Format( Resources.Strings.Messages.ClassDoesNotContainItem, this, group ), nameof( group ) );

			return group.GetGroupSettingsAsync<T>( settingsId, Id, token );
		}

		/// <summary>
		/// Метод для сохранения настроек для группы класса.
		/// </summary>
		/// <param name="settingsId">Идентификатор для сохранения настроек группы.</param>
		/// <param name="group">Группа для сохранения / загрузки настроек.</param>
		/// <param name="settings">Настройки для сохранения</param>
		/// <returns><c>true</c> если настройки успешно сохранены, иначе <c>false</c></returns>
		public bool SetGroupSettings<T>( Guid settingsId, ParameterGroup group, T settings ) where T : ClassGroupSettings
		{
			if ( group == null )
				throw new ArgumentNullException( nameof( group ) );

			if ( !ParameterGroups.Contains( group ) )
				throw new ArgumentException( string.Format( Resources.Strings.Messages.ClassDoesNotContainItem, this, group ), nameof( group ) );

			return group.SetGroupSettings( settingsId, Id, settings );
		}

		/// <summary>
		/// Метод для сохранения настроек для группы класса.
		/// </summary>
		/// <param name="settingsId">Идентификатор для сохранения настроек группы.</param>
		/// <param name="group">Группа для сохранения / загрузки настроек.</param>
		/// <param name="settings">Настройки для сохранения</param>
		/// <param name="token">Токен для отслеживания отмены операции.</param>
		/// <returns>Задача со значением <c>true</c> если настройки успешно сохранены, иначе <c>false</c></returns>
		/// <exception cref="DamagedServerConfigurationException">
		/// Некорректная конфигурация сервера.
		/// </exception>
		public ValueTask<bool> SetGroupSettingsAsync<T>( Guid settingsId, ParameterGroup group, T settings, CancellationToken token = default ) where T : ClassGroupSettings
		{
			if ( group == null )
				throw new ArgumentNullException( nameof( group ) );

			if ( !ParameterGroups.Contains( group ) )
				throw new ArgumentException( string.Format( Resources.Strings.Messages.ClassDoesNotContainItem, this, group ), nameof( group ) );

			return group.SetGroupSettingsAsync( settingsId, Id, settings, token );
		}

		/// <summary>
		/// Метод для очистки настроек для группы класса.
		/// </summary>
		/// <param name="settingsId">Идентификатор для сохранения настроек группы.</param>
		/// <param name="group">Группа для сохранения / загрузки настроек.</param>
		/// <returns><c>true</c> если настройки успешно сохранены (перезаписаны), иначе <c>false</c></returns>
		public bool ClearGroupSettings( Guid settingsId, ParameterGroup group )
		{
			// Clearing writes a null settings object through the same checks as saving.
			return SetGroupSettings( settingsId, group, default( ClassGroupSettings ) );
		}

		/// <summary>
		/// Отменяемый метод для очистки настроек для группы класса.
		/// </summary>
		/// <param name="settingsId">Идентификатор для сохранения настроек группы.</param>
		/// <param name="group">Группа для сохранения / загрузки настроек.</param>
		/// <param name="token">Токен для отслеживания отмены операции.</param>
		/// <returns>Задача со значением <c>true</c> если настройки успешно сохранены (перезаписаны), иначе <c>false</c></returns>
		/// <exception cref="DamagedServerConfigurationException">
		/// Некорректная конфигурация сервера.
		/// </exception>
		public ValueTask<bool> ClearGroupSettingsAsync( Guid settingsId, ParameterGroup group, CancellationToken token = default )
		{
			return SetGroupSettingsAsync( settingsId, group, default( ClassGroupSettings ), token );
		}

		/// <summary>
		/// Получает значение, определяющее, является ли установленный для класса жизненный цикл унаследованным.
		/// </summary>
		public virtual bool IsSchemeInherit => Source.SchemeId == 0 && Scheme != null;

		/// <summary>
		/// Отменяемый метод, получает значение, определяющее, является ли установленный для класса жизненный цикл унаследованным.
		/// </summary>
		/// <param name="token">Токен для отслеживания отмены операции.</param>
		/// <returns>Задача со результатом - значение, определяющее, является ли установленный для класса жизненный цикл унаследованным.</returns>
		/// <exception cref="DamagedServerConfigurationException">
		/// Некорректная конфигурация сервера.
		/// </exception>
		public virtual async ValueTask<bool> GetIsSchemeInheritAsync( CancellationToken token = default )
		{
			bool isInherit = Source.SchemeId == 0;
			if ( isInherit )
				isInherit = await GetSchemeAsync( token ).ConfigureAwait( false ) != null;

			return isInherit;
		}

		/// <summary>
		/// Получает значение, определяющее, является ли установленная для класса начальная стадия унаследованным.
		/// </summary>
		public bool IsDefaultStageInherit
		{
			get
			{
				// With no scheme at all, the stage counts as inherited. Otherwise the scheme must
				// be inherited and the effective stage must equal the base's.
				return Scheme == null || IsSchemeInherit && DefaultStage == BaseDefaultStage;
			}
		}

		/// <summary>
		/// Отменяемый метод, получает значение, определяющее, является ли установленная для класса начальная стадия унаследованным.
		/// </summary>
		/// <param name="token">Токен для отслеживания отмены операции.</param>
		/// <returns>Задача со результатом - значение, определяющее, является ли установленная для класса начальная стадия унаследованным.</returns>
		/// <exception cref="DamagedServerConfigurationException">
		/// Некорректная конфигурация сервера.
		/// </exception>
		public async ValueTask<bool> GetIsDefaultStageInheritAsync( CancellationToken token = default )
		{
			if ( await GetSchemeAsync( token ).ConfigureAwait( false ) == null )
				return true;

			bool isSchemeInherit = await GetIsSchemeInheritAsync( token ).ConfigureAwait( false );
			var defaultStage = await GetDefaultStageAsync( token ).ConfigureAwait( false );
			var baseDefaultStage = await GetBaseDefaultStageAsync( token ).ConfigureAwait( false );

			return isSchemeInherit && defaultStage == baseDefaultStage;
		}

		private SchemeStage BaseDefaultStage => Base != null ? Base.DefaultStage : Classes.Owner.DefaultStage;

		private async ValueTask<SchemeStage> GetBaseDefaultStageAsync( CancellationToken token = default )
		{
			return Base == null ?
				await Classes.Owner.GetDefaultStageAsync( token ).ConfigureAwait( false ) :
				await Base.GetDefaultStageAsync( token ).ConfigureAwait( false );
		}


		/// <summary>
		/// Получает жизненный цикл, установленный для класса.
		/// </summary>
		public virtual Scheme Scheme => GetScheme();

		internal virtual Scheme GetScheme()
		{
			// An own scheme id is used only when the table supports stages; otherwise the lookup
			// falls through to the base and then the table default. Only the own scheme is cached
			// here.
			if ( Source.SchemeId > 0 && Classes.Owner.SupportsStages )
			{
				return _scheme ?? ( _scheme = Scheme.GetScheme( MainGroup.Connection, Source.SchemeId ) );
			}

			if ( Base != null )
				return Base.Scheme;

			return Classes.Owner.Scheme; // default scheme for table
		}

		/// <summary>
		/// Отменяемый метод, получает жизненный цикл, установленный для класса.
		/// </summary>
		/// <param name="token">Токен для отслеживания отмены операции.</param>
		/// <returns>Задача с жизненным циклом для класса.</returns>
		/// <exception cref="DamagedServerConfigurationException">
		/// Некорректная конфигурация сервера.
		/// </exception>
		public virtual async ValueTask<Scheme> GetSchemeAsync( CancellationToken token = default )
		{
			if ( Source.SchemeId > 0 && Classes.Owner.SupportsStages )
			{
				return _scheme ?? ( _scheme = await Scheme.GetSchemeAsync( MainGroup.Connection, Source.SchemeId, token ).ConfigureAwait( false ) );
			}

			return Base == null ?
				await Classes.Owner.GetSchemeAsync( token ).ConfigureAwait( false ) :
				await Base.GetSchemeAsync( token ).ConfigureAwait( false ); // default scheme for table
		}

		/// <summary>
		/// Получает начальную стадию жизненного цикла, установленный для класса.
		/// </summary>
		public SchemeStage DefaultStage => GetDefaultStage();

		internal virtual SchemeStage GetDefaultStage()
		{
			// An explicit stage id is looked up in the effective scheme, own or inherited; an id
			// not in that scheme gives null, not the base stage.
			if ( Source.DefaultStageId > 0 && Scheme != null )
				return Scheme?.Stages.FirstOrDefault( s => s.Stage.Id == Source.DefaultStageId );

			return BaseDefaultStage;
		}

		/// <summary>
		/// Отменяемый метод, получает начальную стадию жизненного цикла, установленный для класса.
		/// </summary>
		/// <param name="token">Токен для отслеживания отмены операции.</param>
		/// <returns>Задача с начальной стадией жизненного цикла, установленной для класса.</returns>
		/// <exception cref="DamagedServerConfigurationException">
		/// Некорректная конфигурация сервера.
		/// </exception>
		public virtual async ValueTask<SchemeStage> GetDefaultStageAsync( CancellationToken token = default )
		{
			var scheme = await GetSchemeAsync( token ).ConfigureAwait( false );

			if ( Source.DefaultStageId > 0 && scheme != null )
				return scheme?.Stages.FirstOrDefault( s => s.Stage.Id == Source.DefaultStageId );

			return await GetBaseDefaultStageAsync( token ).ConfigureAwait( false );
		}

		/// <summary>
		/// Метод возвращает коллекцию классов объектов иерархии которыми может быть
		/// заключен объект текущего класса.
		/// </summary>
		/// <returns>коллекцию классов объектов иерархии</returns>
		public ClassObjectCollection GetParentObjectClasses()
		{
			// Scans every class in the tree, so the cost grows with the tree size; each class's
			// child-object list is built on first access.
			return new ClassObjectCollection( MainGroup.Connection, Classes.AllClasses.Where( c => c.ChildObjectClasses.Contains( this ) ) );
		}

		/// <summary>
		/// Указывает, определена ли группа параметров для текущего класса в базовом классе.
		/// </summary>
		/// <param name="group">Группа, проверяемая на наследование. Например, "Папка".</param>
		/// <returns>Возвращает значение <see langword="true"/>, если группа определена в базовом классе, в противном случае — значение <see langword="false"/>.</returns>
		/// <exception cref="ArgumentNullException">
		/// <para>Значение параметра <paramref name="group"/> равно <see langword="null"/>.</para>
		/// </exception>
		public bool IsInherit( ParameterGroup group )
		{
			if ( group == null )
				throw new ArgumentNullException( "group" );

			return Base != null && Base.ParameterGroups.Contains( group );
		}

		/// <summary>
		/// Получает базовый класс для указанного класса, если он определен в указанной группе.
		/// </summary>
		/// <param name="group">Группа параметров, в которой определен класс. Например, класс "Документ" определен в группе параметров "Документы", а класс "Управляющая программа" определен в группе параметров "Трудовые ресурсы и техническое оснащение".</param>
		/// <returns>Базовый класс.</returns>
		public ClassObject GetBaseClassOfGroup( ParameterGroup group )
		{
			return GetBaseClassOfGroup( this, group );
		}

		/// <summary>
		/// Climbs while the base still has the group and returns the topmost class that has it;
		/// returns null when this class lacks the group.
		/// </summary>
		ClassObject GetBaseClassOfGroup( ClassObject currentClass, ParameterGroup group )
		{
			if ( !currentClass.ParameterGroups.Contains( group ) )
				return null;

			if ( currentClass.Base == null || !currentClass.Base.ParameterGroups.Contains( group ) )
				return currentClass;

			return GetBaseClassOfGroup( currentClass.Base, group );
		}

		/// <summary>
		/// Указывает, определен ли класс, заданный в параметре <paramref name="classObject"/>, для текущего класса в базовом классе.
		/// </summary>
		/// <param name="classObject">Проверяемый класс.</param>
		/// <returns>Возвращает значение <c>true</c>, если класс определен в базовом классе, в противном случае – значение <c>false</c>.</returns>
		/// <exception cref="ArgumentNullException">
		/// <para>Значение параметра <paramref name="classObject"/> равно <see langword="null"/>.</para>
		/// </exception>
		public bool IsInherit( ClassObject classObject )
		{
			if ( classObject == null )
				throw new ArgumentNullException( "classObject" );

			return IsInherit( classObject.Guid );
		}

		/// <summary>
		/// Указывает, определен ли класс, заданный в параметре <paramref name="classGuid"/>, для текущего класса в базовом классе.
		/// </summary>
		/// <param name="classGuid">Глобальный идентификатор проверяемого класса.</param>
		/// <returns>Возвращает значение <c>true</c>, если класс определен в базовом классе, в противном случае – значение <c>false</c>.</returns>
		public bool IsInherit( Guid classGuid ) => Guid == classGuid || Base != null && Base.IsInherit( classGuid );

		/// <summary>
		/// Указывает, определен ли класс, заданный в параметре <paramref name="className"/>, для текущего класса в базовом классе.
		/// </summary>
		/// <param name="className">Имя проверяемого класса.</param>
		/// <returns>Возвращает значение <c>true</c>, если класс определен в базовом классе, в противном случае – значение <c>false</c>.</returns>
		public bool IsInherit( string className ) => Name == className || Base != null && Base.IsInherit( className );

		/// <summary>
		/// Указывает, является ли класс, заданный в параметре <paramref name="classObject"/>, базовым для текущего класса.
		/// </summary>
		/// <param name="classObject">Проверяемый класс.</param>
		/// <returns>Возвращает значение <c>true</c>, если класс является базовым, в противном случае – значение <c>false</c>.</returns>
		/// <exception cref="ArgumentNullException">
		/// <para>Значение параметра <paramref name="classObject"/> равно <see langword="null"/>.</para>
		/// </exception>
		public bool IsBaseClassFor( ClassObject classObject )
		{
			if ( classObject == null )
				throw new ArgumentNullException( "classObject" );

			return classObject.IsInherit( this );
		}

		/// <summary>
		/// Получает значение, определяющее, была ли создана связанная классификация текущего класса объектов.
		/// </summary>
		[Obsolete]
		public bool HasLinkedNomenclatureType => MainGroup.SupportsDesktop && MainGroup.Guid != SystemParameterGroups.Nomenclature && LinkedNomenclatureType != null;

		/// <summary>
		/// Получает классификацию, созданную на основе текущего класса объектов.
		/// </summary>
		[Obsolete]
		public NomenclatureType LinkedNomenclatureType
		{
			get
			{
				// The result is cached only once found; a null result is searched again on each
				// access, with server queries each time.
				if ( _linkedNomenclatureType == null && MainGroup.SupportsDesktop && MainGroup.Guid != SystemParameterGroups.Nomenclature )
				{
					var nomenclatureReference = MainGroup.Connection.ReferenceCatalog.Find( SpecialReference.Nomenclature );
					if ( nomenclatureReference == null )
						return null;

					var synchroReference = MainGroup.Connection.References.NomParametersSynchro;
					if ( synchroReference == null )
						return null;

					using ( var filter = new Filter( synchroReference.ParameterGroup ) )
					{
						filter.Terms.AddTerm( NomParametersSynchroReferenceObject.FieldKeys.LinkedReference, ComparisonOperator.Equal, MainGroup.Guid );
						var nomParametersSynchroObjects = ( (Reference)synchroReference ).Find( filter ).OfType<NomParametersSynchroReferenceObject>().ToList();
						if ( nomParametersSynchroObjects.IsNullOrEmpty() )
							return null;

						// An exact match on this class wins. Otherwise the first synchronization
						// entry with inherited classes whose nomenclature class has this class's
						// guid among its descendants is used.
						var nomParametersSynchroObject = nomParametersSynchroObjects.FirstOrDefault( synchroObject => Guid == (Guid)synchroObject.LinkedReferenceClass );
						if ( nomParametersSynchroObject == null )
						{
							foreach ( var objectSynchro in nomParametersSynchroObjects )
							{
								if ( (bool)objectSynchro.UseLinkedInheritClasses )
								{
									var defaultClassMap = ( (NomenclatureType)nomenclatureReference.Classes.Find( (Guid)objectSynchro.NomenclatureClass ) ).GetAllChildClasses()
										.FirstOrDefault( childClass => childClass.Guid == Guid ) as NomenclatureType;

									if ( defaultClassMap != null )
									{
										_linkedNomenclatureType = defaultClassMap;
										break;
									}
								}
							}
						}
						else
						{
							_linkedNomenclatureType = (NomenclatureType)nomenclatureReference.Classes.Find( (Guid)nomParametersSynchroObject.NomenclatureClass );
						}
					}
				}

				return _linkedNomenclatureType;
			}
		}

		/// <summary>
		/// Получает значение, указывающее, наследуется ли возможность смены класса.
		/// </summary>
		public bool InheritCanChange => Source.CanChange == Data.ChangeClassType.Default;

		/// <summary>
		/// Получает значение, указывающее, можно ли сменить параметры класса.
		/// </summary>
		public bool CanChange
		{
			get
			{
				if ( InheritCanChange )
				{
					if ( Base != null )
						return Base.CanChange;

					return Classes.Owner.CanChangeClass; // default value for table
				}

				return Source.CanChange == Data.ChangeClassType.Allowed;
			}
		}

		/// <summary>
		/// Указывает, можно ли сменить параметры объекта, заданного классом <paramref name="other"/>, на параметры текущего объекта.
		/// </summary>
		/// <param name="other">Класс объекта, параметры которого можно сменить на параметры объекта, настроенного текущим классом.</param>
		/// <returns>Возвращает значение <see langword="true"/>, если параметры объекта, заданного классом <paramref name="other"/>, можно сменить на параметры текущего объекта, или значение <see langword="false"/>, если смена параметров невозможна.</returns>
		/// <exception cref="ArgumentNullException">
		/// <para>Значение параметра <paramref name="other"/> равно <see langword="null"/>.</para>
		/// </exception>
		public bool CanChangeTo( ClassObject other )
		{
			if ( other == null )
				throw new ArgumentNullException( "other" );

			// Both classes must allow changing; this is checked before the ancestor comparison, so
			// a disabled class never matches.
			if ( !CanChange || !other.CanChange )
				return false;

			// Each side climbs past classes that inherit the change setting to the nearest class
			// that sets it explicitly (or null at the root). The change is allowed only when both
			// meet at the same such class. For example, two children of a base with Enable and
			// both set to Inherit meet at that base.
			var baseThis = this;
			while ( baseThis != null && baseThis.InheritCanChange )
				baseThis = baseThis.Base;

			var baseOther = other;
			while ( baseOther != null && baseOther.InheritCanChange )
				baseOther = baseOther.Base;

			return baseThis == baseOther;
		}

		/// <summary>
		/// Возвращает текстовое представление класса.
		/// </summary>
		/// <returns>Строка, представляющая класс.</returns>
		public override string ToString() => Name;

		internal virtual string ToString( ObjectSerializationMode mode )
		{
			switch ( mode )
			{
				case ObjectSerializationMode.Id:
					return XmlId;

				case ObjectSerializationMode.Guid:
					return Guid.ToString();
			}

			return Name;
		}

		internal override ParameterGroup MainGroup => Classes.Owner;

		/// <summary>
		/// Возвращает коллекцию дочерних классов, наследованных от текущего класса.
		/// </summary>
		/// <returns>Коллекция дочерних классов, наследованных от текущего класса.</returns>
		public ClassObjectCollection GetAllChildClasses()
		{
			DomainObjectCollection<ClassObject>.CreationHelper classes = new DomainObjectCollection<ClassObject>.CreationHelper();
			AddChildClasses( classes );
			return new ClassObjectCollection( MainGroup.Connection, classes );
		}

		private void AddChildClasses( DomainObjectCollection<ClassObject>.CreationHelper collection )
		{
			foreach ( var child in ChildClasses )
			{
				collection.Add( child );
				child.AddChildClasses( collection );
			}
		}

		/// <summary>
		/// Returns false only when there is no map and the flag is being cleared, so the caller
		/// skips the server call because nothing changed locally. The license check runs first, so
		/// an unlicensed call throws even when clearing.
		/// </summary>
		private bool UpdateEventHandlersInheritanceMap( ParameterGroupEvent @event, bool? inheritEventHandlers )
		{
			if ( !MainGroup.Connection.HasLicense( Licensing.LicenseFunction.MacroDevelopment ) )
				throw new InvalidOperationException( Resources.Strings.Messages.NoLicenseToEditEventHandlers );

			if ( _eventsInheritanceMap == null )
			{
				if ( !inheritEventHandlers.HasValue )
					return false;

				// The map is created lazily on the first non-null flag, so a class whose source
				// had no inheritance data stays with a null map until a flag is set.
				_eventsInheritanceMap = new Dictionary<int, bool>();
			}

			// A null flag means "no explicit setting" and is stored as a missing key, never as a
			// stored null; GetEventHandlersInheritance then reports null for it.
			if ( !inheritEventHandlers.HasValue )
				_eventsInheritanceMap.Remove( @event.Id );
			else
				_eventsInheritanceMap[@event.Id] = inheritEventHandlers.Value;

			return true;
		}

		/// <summary>
		/// Устанавливает для события флаг наследования обработчиков для текущего класса.
		/// </summary>
		/// <param name="event">Устанавливаемое событие.</param>
		/// <param name="inheritEventHandlers">Значение флага.</param>
		public void SetEventHandlersInheritance( ParameterGroupEvent @event, bool? inheritEventHandlers )
		{
			if ( UpdateEventHandlersInheritanceMap( @event, inheritEventHandlers ) )
				MainGroup.Connection.Server.SetEventHandlersInheritance( Classes.Owner.Id, Id, @event.Id, inheritEventHandlers );
		}

		/// <summary>
		/// Устанавливает для события флаг наследования обработчиков для текущего класса.
		/// </summary>
		/// <param name="event">Устанавливаемое событие.</param>
		/// <param name="inheritEventHandlers">Значение флага.</param>
		public ValueTask SetEventHandlersInheritanceAsync( ParameterGroupEvent @event, bool? inheritEventHandlers, CancellationToken token = default )
		{
			return UpdateEventHandlersInheritanceMap( @event, inheritEventHandlers )
				? MainGroup.Connection.Server.SetEventHandlersInheritanceAsync( Classes.Owner.Id, Id, @event.Id, inheritEventHandlers, token )
				: default;
		}

		/// <summary>
		/// Получает значение флага наследования обработчиков для указанного события для текущего класса.
		/// </summary>
		/// <param name="event">Событие, для которого необходимо получить значение.</param>
		public bool? GetEventHandlersInheritance( ParameterGroupEvent @event )
		{
			return _eventsInheritanceMap != null && _eventsInheritanceMap.TryGetValue( @event.Id, out bool flag ) ? flag : (bool?)null;
		}

		public override List<ParameterGroupEventHandler> GetEventHandlers( ParameterGroupEvent @event = null )
		{
			List<ParameterGroupEventHandler> resultList = new List<ParameterGroupEventHandler>();

			// Keeps only handlers bound to the table as a whole or to this class or one of its
			// bases; handlers of sibling or child classes are never returned.
			var groups = MainGroup.EventHandlers
				.Where( x => x.Class == null || IsInherit( x.Class ) )
				.GroupBy( x => x.Event )
				.ToList();

			foreach ( var group in groups )
			{
				if ( @event != null && group.Key.Id != @event.Id )
					continue;

				// Walks from the most derived class toward the table level and collects handlers
				// at each step. A true flag always continues to the base. A false flag stops after
				// the current class's handlers. A missing flag stops only if this level had
				// handlers of its own, so a class with no handlers passes through to its base.
				foreach ( var classItem in GetEventInheritancePathToRoot( this, group.Key ) )
				{
					var res = group.Where( x => ( x.Class?.Id ?? 0 ) == classItem.id ).ToArray();
					resultList.AddRange( res );

					if ( classItem.flag == null )
					{
						if ( res.Length != 0 )
							break;

						continue;
					}

					if ( !classItem.flag.Value )
						break;
				}
			}

			return resultList;
		}

		/// <summary>
		/// Builds the chain this class → base → … → root, each with its own flag for the event,
		/// then a final (0, null) entry standing for handlers bound to no class (Class == null,
		/// matched as Id 0). For a class 7 with base 3 and root 1, the path is
		/// [(7,f7),(3,f3),(1,f1),(0,null)].
		/// </summary>
		static List<(int id, bool? flag)> GetEventInheritancePathToRoot( ClassObject classObject, ParameterGroupEvent @event )
		{
			List<(int, bool?)> path = new List<(int, bool?)>();

			for ( ; classObject != null; classObject = classObject.Base )
				path.Add( (classObject.Id, classObject.GetEventHandlersInheritance( @event )) );

			path.Add( (0, null) );

			return path;
		}

		/// <summary>
		/// Создаёт словарь параметров, присоединенных типом связи <b>Один к одному</b>.
		/// </summary>
		/// <returns>Словарь параметров.</returns>
		protected override IDictionary<int, ParameterInfo> CreateOneToOneParameters()
		{
			DomainObjectCollection<ParameterInfo>.CreationHelper oneToOne = new DomainObjectCollection<ParameterInfo>.CreationHelper();

			oneToOne.AddRange( MainGroup.Parameters.Where( CanCreateParameter ) ); // параметры из основной группы

			foreach ( var group in GetToOneTables() ) // параметры из групп параметров, присоединённых типом связи: один к одному
				oneToOne.AddRange( group.Parameters.Where( CanCreateParameter ) );

			return oneToOne;
		}

		private bool CanCreateParameter( ParameterInfo parameterInfo )
		{
			if ( !parameterInfo.IsExtended )
				return true;

			if ( !parameterInfo.IsLinkedToGroupClass( parameterInfo.Group.Id, Id ) )
				return Base?.CanCreateParameter( parameterInfo ) == true;

			return true;
		}

		/// <summary>
		/// Сравнивает текущий класс с другим классом и возвращает значение, указывающее, какой класс следует расположить первым при сортировке.
		/// </summary>
		/// <param name="other">Другой класс, сравниваемый с текущим классом.</param>
		/// <returns>Целое число со знаком, которое указывает, какой класс при сортировке следует размещать первым.</returns>
		public int CompareTo( ClassObject other )
		{
			// Orders by display name; null sorts after every class, and a non-class object passed
			// to CompareTo(object) is treated as null.
			if ( other != null )
				return String.Compare( ToString(), other.ToString() );

			return -1;
		}

		/// <summary>
		/// Сравнивает текущий класс с объектом, и возвращает значение, указывающее, какой класс следует расположить первым при сортировке.
		/// </summary>
		/// <param name="obj">Объект, сравниваемый с текущим классом.</param>
		/// <returns>Целое число со знаком, которое указывает, какой класс при сортировке следует размещать первым.</returns>
		public int CompareTo( object obj )
		{
			return CompareTo( obj as ClassObject );
		}

		/// <summary>
		/// Получает идентификатор класса с учетом системного удаления.
		/// </summary>
		public string XmlId => "{{#" + Id + "}}";

		/// <summary>
		/// Парсит идентификатор класса с учетом системного удаления.
		/// </summary>
		/// <param name="xmlId">Идентификатор класса.</param>
		/// <param name="id">Идентификатор класса.</param>
		/// <param name="deleted">Системно удален или нет.</param>
		/// <returns>Смогли ли мы корректно распарсить.</returns>
		public static bool TryParseXmlId( string xmlId, out int id, out bool deleted )
		{
			// Anchored at the start only, so trailing text after the closing braces is ignored. An
			// id outside the int range matches the pattern but fails TryParse, which returns
			// false.
			var match = new Regex( @"\A\{\{\#(?<deleted>d?)(?<id>-?\d+)}}" ).Match( xmlId );
			if ( match.Success )
			{
				deleted = match.Groups["deleted"].Value == "d";
				return Int32.TryParse( match.Groups["id"].Value, out id );
			}

			id = 0;
			deleted = false;
			return false;
		}

		/// <summary>
		/// Получает Id объекта для поиска с учетом системного удаления
		/// </summary>
		internal virtual int GetSearchId() => Id;

		/// <summary>
		/// Получает формат отображения объектов класса.
		/// </summary>
		/// <value>
		/// Возвращает формат отображения объектов класса. Возвращает <see langword="null"/>, если формат для класса не задан.
		/// </value>
		public ObjectFormat ObjectFormat
		{
			get
			{
				if ( _objectFormat == null && !string.IsNullOrEmpty( Source.ObjectFormat ) )
					_objectFormat = new ObjectFormat( MainGroup, Source.ObjectFormat );

				return _objectFormat;
			}
		}

		internal ObjectFormatter Formatter
		{
			get
			{
				if ( _formatter == null )
				{
					// A missing format or an Inherit format takes the formatter from the base
					// class, or the table for a root class; it is cached until Initialize resets
					// it.
					if ( ObjectFormat == null || ObjectFormat.Type == ObjectFormatType.Inherit )
						_formatter = Base != null ? Base.Formatter : MainGroup.Formatter;
					else
						_formatter = ObjectFormatter.Create( ObjectFormat );
				}

				return _formatter;
			}
		}

		/// <summary>
		/// Получает перечень Guid параметров подписываемых цифровой подписью.
		/// </summary>
		/// <returns>Коллекция Guid.</returns>
		/// <remarks>
		/// Параметры, отсутствующие среди параметров класса, убираются из перечня подписываемых.
		/// Если перечень пуст, возвращаются обязательные параметры, а при их отсутствии – параметр, отображаемый по умолчанию.
		/// </remarks>
		[Obsolete( "Use GetSigningParametersInfo()" )]
		public List<Guid> GetSigningParametersGuids()
		{
			// Listed guids not among this class's parameters are dropped. If none are left,
			// required parameters are used; if there are none, the table's default visible
			// parameter is returned.
			var guids = SelroLia.DOCs.Model.Signatures.DigitalSignatureContent.Parse( SigningParameters, out bool _ ).Where( OneToOneParameters.Contains ).ToList();
			if ( guids.IsNullOrEmpty() )
				guids = RequiredParameters.Select( parameter => parameter.Guid ).ToList();

			if ( !guids.IsNullOrEmpty() )
				return guids;

			return new List<Guid> { MainGroup.DefaultVisibleParameter.Guid };
		}

		public override SigningParametersInfo GetSigningParametersInfo()
		{
			if ( !MainGroup.SupportsSignature )
				return null;

			var data = GetSigningParametersData();
			// Empty data means no own list. The info comes from the base class or table, and the
			// returned object is marked as inherited.
			if ( string.IsNullOrEmpty( data ) )
			{
				var parent = Base;
				var parameters = parent == null ? MainGroup.GetSigningParametersInfo() : parent.GetSigningParametersInfo();
				parameters.IsInherit = true;
				return parameters;
			}

			return new SigningParametersInfo { SigningParameters = DigitalSignatureContent.Parse( data ) };
		}

		public async override Task<SigningParametersInfo> GetSigningParametersInfoAsync( CancellationToken token = default )
		{
			if ( !MainGroup.SupportsSignature )
				return null;

			var data = await GetSigningParametersDataAsync( token ).ConfigureAwait( false );
			if ( string.IsNullOrEmpty( data ) )
			{
				var parent = Base;
				var parameters = parent == null ? await MainGroup.GetSigningParametersInfoAsync( token ).ConfigureAwait( false ) : await parent.GetSigningParametersInfoAsync( token ).ConfigureAwait( false );
				parameters.IsInherit = true;
				return parameters;
			}

			return new SigningParametersInfo { SigningParameters = DigitalSignatureContent.Parse( data ) };
		}

		internal override string GetSigningParametersData()
		{
			if ( !MainGroup.SupportsSignature )
				return null;

			return MainGroup.Connection.Server.GetSigningParametersData( MainGroup.Id, Id );
		}

		internal async override Task<string> GetSigningParametersDataAsync( CancellationToken token = default )
		{
			return MainGroup.SupportsSignature
				? await MainGroup.Connection.Server.GetSigningParametersDataAsync( MainGroup.Id, Id, token ).ConfigureAwait( false )
				: null;
		}

		/// <summary>
		/// Устанавливает перечень параметров, подписываемых цифровой подписью.
		/// </summary>
		/// <param name="signingParameters">Коллекция Guid параметров</param>
		public override void SetSigningParameters( List<string> signingParameters )
		{
			// An empty list is sent as null, which clears the class's own list so that
			// GetSigningParametersInfo falls back to inheritance.
			string data = signingParameters.Count > 0 ? string.Join( DigitalSignatureContent.SigningParametersSeparator, signingParameters ) : null;
			MainGroup.Connection.Server.SetSigningParametersData( MainGroup.Id, Id, data );
		}

		public override async Task SetSigningParametersAsync( List<string> signingParameters, CancellationToken token = default )
		{
			string data = signingParameters.Count > 0 ? string.Join( DigitalSignatureContent.SigningParametersSeparator, signingParameters ) : null;
			await MainGroup.Connection.Server.SetSigningParametersDataAsync( MainGroup.Id, Id, data, token ).ConfigureAwait( false );
		}
	}
}
