using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Events;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Signatures;
using SelroLia.DOCs.Model.Stages;
using SelroLia.DOCs.Model.Structure;
using Res=SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	public abstract class ObjectAccessor : MarshalByRefObject, IProxyValue
	{
		/// <summary>
		/// Nesting depth of BeginChanges calls on this wrapper. Save and CancelChanges each lower
		/// it by one. Context.OnStartChanging fires only when it goes from 0 to 1, and
		/// OnEndChanging fires only when it falls back to 0.
		/// </summary>
		private int _changeCounter;

		/// <summary>
		/// Объект для работы с доступами объекта
		/// </summary>
		private AccessAccessor accessAccessor;

		/// <summary>
		/// Исходный объект для возможности работы с копией
		/// </summary>
		internal ObjectAccessor _sourceObject;

		/// <summary>
		/// Создаёт новый экземпляр класса Объект-обёртка над обычным объектом
		/// </summary>
		/// <param name="source">Исходный объект</param>
		protected ObjectAccessor( ObjectAccessor source )
		{
			_sourceObject = source;

			Initialize( _sourceObject.Object, _sourceObject.Context, _sourceObject.HierarchyLink );
		}

		/// <summary>
		/// Создаёт новый экземпляр класса объект-обёртка над обычным объектом
		/// </summary>
		/// <param name="object">Объект</param>
		/// <param name="context">Контекст</param>
		protected ObjectAccessor( ReferenceObject @object, MacroContext context, ComplexHierarchyLink hierarchyLink = null )
		{
			this.Initialize( @object, context, hierarchyLink );
		}

		/// <summary>
		/// Инициализирует поля класса
		/// </summary>
		private void Initialize( ReferenceObject @object, MacroContext context, ComplexHierarchyLink hierarchyLink )
		{
			this.Object = @object;
			this.Context = context;
			this.HierarchyLink = hierarchyLink;

			// Every wrapper is registered with the context, including copies that share the source
			// wrapper's object.
			this.Context.Register( this );
		}

		#region Внутренние члены

		internal ReferenceObject Object
		{
			get;
			private set;
		}

		internal ComplexHierarchyLink HierarchyLink
		{
			get;
			private set;
		}

		/// <summary>
		/// Вызывается макросами после создания объекта
		/// </summary>
		public void OnCreated()
		{
			// A newly created object counts as already being edited once, so one Save or
			// CancelChanges ends the edit and tells the context.
			_changeCounter = 1;
			Context.OnStartChanging( this );
		}

		// To get object wrappers works correctly and have a infinity lifetime
		public override object InitializeLifetimeService()
		{
			return null;
		}

		protected internal MacroContext Context
		{
			get;
			private set;
		}

		/// <summary>
		/// Вернуть группу ссылочных параметров по имени связи
		/// </summary>
		/// <param name="linkName">Имя связи</param>
		/// <returns></returns>
		private ParameterGroup GetLinkGroup( string linkName )
		{
			// Relations are searched by name. A link that is not found throws and names this
			// object's class.
			if( linkName == null )
			{
				throw new ArgumentNullException( "linkName" );
			}

			// Ищем связь
			return Object.Class.GetRelations().Find( linkName )
				?? throw new ArgumentException( String.Format( Res.Messages.ClassDoesNotContainLinkError, linkName, Object.Class ), nameof( linkName ) );
		}

		/// <summary>
		/// Отменяет все внесённые в объект изменения
		/// </summary>
		internal void CancelAllChanges()
		{
			// A copy made through the protected copy constructor keeps no edit state of its own.
			// Every edit-state call is routed to the source wrapper, so the counter that matters
			// sits on the source.
			if( _sourceObject != null )
			{
				_sourceObject.CancelAllChanges();
				return;
			}

			// Runs once per open level, because each BeginChanges call added one. A counter of 2
			// issues CancelChanges and UndoCheckOut up to twice, each guarded by its own state
			// check so the extra passes do nothing.
			for( int i = 0; i < _changeCounter; i++ )
			{
				if( Object.Changing )
				{
					Object.CancelChanges();
				}

				// Checkout is undone here only when running on the server. On the client it is
				// left in place.
				if( DynamicMacro.ExecutionPlace == ExecutionPlace.Server && Object.CanUndoCheckOut )
				{
					Object.UndoCheckOut();
				}
			}

			// After the loop the wrapper is reset to not editing, whatever the counter was before.
			// Context.OnEndChanging is not called from here.
			_changeCounter = 0;
		}

		#endregion

		#region Методы и свойства для реализации возможностей макросов

		private void SetOwnerObjectUser<T>( T owner )
			where T : ObjectAccessor
		{
			if( owner == null )
			{
				throw new ArgumentNullException( nameof( owner ) );
			}

			// Only user records can be set as owner. Any other object throws, with the argument
			// name used as the message.
			UserReferenceObject ownerObject = owner.Object as UserReferenceObject ?? throw new InvalidOperationException( nameof( owner ) );
			Object?.SetOwnerUser( ownerObject );
		}

		private T GetOwner<T>( CreateInstanceDelegate<T> objectCreator )
			where T : ObjectAccessor
		{
			// The reference must support the owner parameter, or the read throws.
			if( !Object.Reference.ParameterGroup.SupportsOwner )
			{
				throw new InvalidOperationException( String.Format( Res.Messages.ReferenceDoesNotSupportOwnerParameter, Object.Reference.Name ) );
			}

			return objectCreator.Invoke( Object.SystemFields.Owner, Context );
		}

		/// <summary>
		/// Создаёт и возвращает объект списка объектов (таблицы).
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="objectListName">Имя (Name) таблицы.</param>
		/// <param name="objectClassName">Тип (Class) объекта. Если не указан, то будет выбран первый попавшийся класс, по которому можно создавать объекты.</param>
		/// <param name="objectCreator"> </param>
		/// <returns></returns>
		private T CreateListObject<T>( string objectListName, string objectClassName, CreateInstanceDelegate<T> objectCreator )
			where T : ObjectAccessor
		{
			if( objectListName == null )
			{
				throw new ArgumentNullException( nameof( objectListName ) );
			}

			ParameterGroup otnGroup = this.Object.Class.OneToManyTables.Find( objectListName )
				?? throw new ArgumentException( nameof( objectListName ) );

			// An empty class name picks the first non-abstract class of the table, so the result
			// depends on the order of the classes.
			ClassObject linkedObjectClass = String.IsNullOrEmpty( objectClassName )
				? otnGroup.Classes.GetNotAbstractClasses().FirstOrDefault()
				: otnGroup.Classes.Find( objectClassName );

			if( linkedObjectClass == null )
			{
				throw new ArgumentException( nameof( objectClassName ) );
			}

			ClassObject linkedClass = linkedObjectClass;

			// The owner object enters edit mode before the row is created, since a new list row
			// needs its master in edit mode.
			this.OnChanging();
			ReferenceObject linkedObject = this.Object.CreateListObject( otnGroup, linkedClass );

			T result = objectCreator.Invoke( linkedObject, this.Context );
			// The new row counts as one open edit, so it needs its own Save.
			result.OnCreated();

			return result;
		}

		/// <summary>
		/// Создаёт новый объект, копию существующего
		/// </summary>
		/// <param name="parentObject">Родительский объект скопированного объекта</param>
		/// <param name="skipParameters">Имена и идентификаторы параметров, которые не будут копироваться</param>
		/// <returns>Копия объекта</returns>
		private T CreateCopy<T>( string className, T parentObject, CreateInstanceDelegate<T> objectCreator, params string[] skipParameters )
			where T : ObjectAccessor
		{
			// With no parent given, the copy goes under this object's own parent, which is null
			// for a root object.
			ReferenceObject createCopyForParent = parentObject == null ? this.ParentObject?.Object : parentObject.Object;
			ClassObject createCopyForClass = null;
			if( !String.IsNullOrEmpty( className ) )
			{
				createCopyForClass = this.Object.Reference.Classes.Find( className ) ?? throw new ArgumentException( nameof( className ) );
			}

			List<Guid> skipParametersGuids = new List<Guid>();
			foreach( string paramName in skipParameters )
			{
				// Each entry is read first as a GUID, then as a parameter name, then as a
				// parameter group name. A name that matches none of them throws, and the copy is
				// not created.
				Guid.TryParse( paramName, out Guid parameterGuid );
				if( parameterGuid == Guid.Empty )
				{
					Parameter parameter = this.Object.ParameterValues.FirstOrDefault( p => p.ParameterInfo.Name == paramName );
					if( parameter != null )
					{
						parameterGuid = parameter.ParameterInfo.Guid;
					}
				}

				if( parameterGuid == Guid.Empty )
				{
					ParameterGroup pg = this.Object.Class.ParameterGroups.FirstOrDefault( p => p.Name == paramName );
					if( pg != null )
					{
						parameterGuid = pg.Guid;
					}
				}

				if( parameterGuid == Guid.Empty )
				{
					throw new ArgumentException( String.Format( Res.Messages.ParameterOrGroupNotFoundError, paramName ), nameof( skipParameters ) );
				}

				skipParametersGuids.Add( parameterGuid );
			}

			// A null class keeps the original class.
			ReferenceObject @object = this.Object.CreateCopy( createCopyForClass, createCopyForParent, skipParametersGuids, true, true );
			T result = objectCreator.Invoke( @object, this.Context );
			result.OnCreated();

			return result;
		}

		/// <summary>
		/// Создаёт новый объект, полную копию существующего
		/// </summary>
		/// <param name="objectCreator">Функция создания объекта-обёртки</param>
		/// <param name="copyLinks">Имена и идентификаторы связей, которые нужно копировать</param>
		/// <returns>Копия объекта</returns>
		private T CreateFullCopy<T>( CreateInstanceDelegate<T> objectCreator, params string[] copyLinks )
			where T : ObjectAccessor
		{
			List<Guid> createCopyLinkGuidList = new List<Guid>();
			foreach( string linkName in copyLinks )
			{
				// Each link is read as a GUID or as a link name. Unlike CreateCopy, the result is
				// not marked as created, so it has no open edit.
				Guid.TryParse( linkName, out Guid linkGuid );
				if( linkGuid == Guid.Empty )
				{
					ParameterGroup parameterGroup = this.Object.Class.GetLinks().FirstOrDefault( link => link.Name == linkName );
					if( parameterGroup != null )
					{
						linkGuid = parameterGroup.Guid;
					}
				}

				if( linkGuid == Guid.Empty )
				{
					throw new ArgumentException( String.Format( Res.Messages.LinkNotFoundByNameError, linkName ), nameof( copyLinks ) );
				}

				createCopyLinkGuidList.Add( linkGuid );
			}

			ReferenceObject @object = this.Object.CreateFullCopy( createCopyLinkGuidList, null, null );
			return objectCreator.Invoke( @object, this.Context );
		}

		/// <summary>
		/// Возвращает или задаёт значение указанного параметра текущего объекта
		/// </summary>
		/// <param name="parameter">Имя параметра</param>
		/// <returns></returns>
		public DynamicType this[string parameter]
		{
			get
			{
				return this.Parameter[parameter];
			}
			set
			{
				this.Parameter[parameter] = value;
			}
		}

		/// <summary>
		/// Возвращает дочерние объекты
		/// </summary>
		/// <returns></returns>
		private TList GetChildren<T, TList>()
			where T : ObjectAccessor
			where TList : ObjectAccessorList<T>, new()
		{
			TList list = new TList();
			list.Initialize( this.Object.Children, this.Context, this.Object.Children.Parent );
			return list;
		}

		/// <summary>
		/// Возвращает список всех дочерних объектов текущего объекта
		/// </summary>
		/// <returns></returns>
		private TList GetAllChildren<T, TList>()
			where T : ObjectAccessor
			where TList : ObjectAccessorList<T>, new()
		{
			TList list = new TList();
			list.Initialize( this.Object.Children.RecursiveLoad(), this.Context, this.Object.Children.Parent );
			return list;
		}

		/// <summary>
		/// Возвращает список всех родительских объектов текущего объекта
		/// </summary>
		/// <returns>Коллекцию родительских объектов</returns>
		private TList GetAllParents<T, TList>()
			where T : ObjectAccessor
			where TList : ObjectAccessorList<T>, new()
		{
			TList result = new TList();

			if( Object.Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.None )
			{
				// A non-hierarchical reference gives an empty list, not an exception.
				Object.Reference.RecursiveLoad( new[] { Object }, RelationLoadSettings.RecursiveLoadDirection.Parents, null )
					.ForEach( p => result.Add( result.CreateAccessor( p, null, this.Context ) ) );
			}

			Context.Register( result );
			return result;
		}

		/// <summary>
		/// Возвращает коллекцию родительских объектов текущего объекта
		/// </summary>
		/// <returns></returns>
		private TList GetParents<T, TList>()
			where T : ObjectAccessor
			where TList : ObjectAccessorList<T>, new()
		{
			if( Object.Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex )
			{
				throw new InvalidOperationException( Res.Messages.ParentsGettingError );
			}

			TList list = new TList();
			list.Initialize( Object.Parents, Context );

			return list;
		}

		/// <summary>
		/// Возвращает коллекцию подключений к дочерним объектам текущего объекта
		/// </summary>
		/// <returns></returns>
		private TList GetChildHierarchyLinks<T, TList>()
			where T : HierarchyLinkAccessor
			where TList : HierarchyLinkAccessorList<T>, new()
		{
			TList hierarchyLinkList = new TList();
			hierarchyLinkList.Initialize( Object.Children.GetHierarchyLinks(), Context );

			return hierarchyLinkList;
		}

		/// <summary>
		/// Возвращает коллекцию подключений ко всем дочерним объектам текущего объекта
		/// </summary>
		/// <returns></returns>
		private TList GetAllChildHierarchyLinks<T, TList>()
			where T : HierarchyLinkAccessor
			where TList : HierarchyLinkAccessorList<T>, new()
		{
			TList hierarchyLinkList = new TList();
			hierarchyLinkList.Initialize( Object.Children.RecursiveLoadHierarchyLinks( -1 ), Context );

			return hierarchyLinkList;
		}

		/// <summary>
		/// Возвраает коллекцию подключений к родительским объектам текущего объекта
		/// </summary>
		/// <returns></returns>
		private TList GetParentHierarchyLinks<T, TList>()
			where T : HierarchyLinkAccessor
			where TList : HierarchyLinkAccessorList<T>, new()
		{
			TList hierarchyLinkList = new TList();
			hierarchyLinkList.Initialize( Object.Parents.GetHierarchyLinks(), Context );

			return hierarchyLinkList;
		}

		/// <summary>
		/// Возвращает подключение к указанному родительскому объекту текущего объекта
		/// </summary>
		/// <param name="parent">Родительский объект</param>
		/// <returns>Найденное/NULL</returns>
		private TLink GetParentHierarchyLink<TLink, TObject>( TObject parent, HierarchyLinkAccessor.CreateInstanceDelegate<TLink> hierarchyLinkCreator )
			where TLink : HierarchyLinkAccessor
			where TObject : ObjectAccessor
		{
			if( parent == null )
			{
				throw new ArgumentNullException( nameof( parent ) );
			}

			ReferenceObject parentObject = parent.Object;
			// Returns a wrapper made from null when the given object is not a direct parent. The
			// same holds in the child lookup.
			ComplexHierarchyLink hierarchyLink = this.Object.Parents?.GetHierarchyLinks().FirstOrDefault( hl => hl.ParentObject == parentObject );
			return hierarchyLinkCreator.Invoke( hierarchyLink, Context );
		}

		/// <summary>
		/// Возвращает подключение к указанному дочернему объекту текущего объекта
		/// </summary>
		/// <param name="child">Дочерний объект</param>
		/// <returns>Найденное/NULL</returns>
		private TLink GetChildHierarchyLink<TLink, TObject>( TObject child, HierarchyLinkAccessor.CreateInstanceDelegate<TLink> hierarchyLinkCreator )
			where TLink : HierarchyLinkAccessor
			where TObject : ObjectAccessor
		{
			if( child == null )
			{
				throw new ArgumentNullException( nameof( child ) );
			}

			ReferenceObject childObject = child.Object;
			ComplexHierarchyLink hierarchyLink = this.Object.Children?.GetHierarchyLinks().FirstOrDefault( hl => hl.ChildObject == childObject );
			return hierarchyLinkCreator.Invoke( hierarchyLink, Context );
		}

		/// <summary>
		/// Задаёт родительский объект объекту
		/// </summary>
		/// <param name="parent">Родительский объект</param>
		private void SetParentObject<T>( T parent )
			where T : ObjectAccessor
		{
			this.OnChanging();
			this.Object.SetParent( parent?.Object );
		}

		/// <summary>
		/// Возвращает корневой объект ветви, в которой расположен данный объект
		/// </summary>
		/// <returns>Корневой объект</returns>
		private T GetRootObject<T>( CreateInstanceDelegate<T> objectCreator )
			 where T : ObjectAccessor
		{
			ParameterGroup parameterGroup = this.Object.Reference.ParameterGroup;
			// Only a simple hierarchy is searched. A root object or a non-hierarchical reference
			// gives null, not the object itself.
			if( parameterGroup.HierarchyType != ReferenceHierarchyType.Simple || this.Object.Parent == null )
			{
				// Не иерархический или объект является корневым
				return null;
			}

			using( Filter filter = new Filter( parameterGroup ) )
			{
				// The root is the object that has no parent and has this object's Id among all its
				// descendants.
				filter.Terms.AddTerm( parameterGroup.ParentParameterInfo, ComparisonOperator.IsNull, null );

				ReferencePath referencePath = new ReferencePath( parameterGroup );
				referencePath.AddAllChildObjects();
				referencePath.AddParameter( parameterGroup[SystemParameterType.ObjectId] );
				filter.Terms.AddTerm( referencePath, ComparisonOperator.Equal, this.Id );

				ReferenceObject result = this.Object.Reference.FindOne( filter );

				return objectCreator.Invoke( result, Context );
			}
		}

		/// <summary>
		/// Добавляет подпись определенного вида на объект от имени определенного пользователя
		/// </summary>
		/// <param name="signatureType">Тип подписи</param>
		/// <param name="user">Пользователь, от имени которого ставится подпись</param>
		/// <returns>Признак успешного размещения подписи</returns>
		private bool AddSignatureObject<T>( string signatureType, T user )
			where T : ObjectAccessor
		{
			if( !Object.Reference.ParameterGroup.SupportsSignature )
			{
				throw new ArgumentException( Res.Messages.ObjectNotSupportSignatures );
			}

			User signUser = user?.Object as User;

			// When the type is not found an ArgumentNullException is thrown, even though the
			// argument itself was not null.
			SignatureType foundSignatureType = Object.Signatures.Types.FirstOrDefault( st => st.Name == signatureType )
				?? throw new ArgumentNullException( nameof( signatureType ), Res.Messages.SignatureTypeNotFound );

			int signatureTypeId = foundSignatureType.Id;
			// A null or non-user argument maps to user id 0, so an existing signature of that type
			// with user id 0 is matched and rewritten.
			int userId = signUser?._baseObject.Id ?? 0;

			//Если подписи нет, то добавляем ее
			if( Object.Signatures.FirstOrDefault( s => s.TypeId == signatureTypeId && s.UserId == userId ) is not Signature foundedSignature )
			{
				return Object.Signatures.Add( foundSignatureType, signUser ) != null;
			}
			else
			{
				// A signature locked by its user is never overwritten, and the call returns false.
				if( foundedSignature.State == SignatureState.UserLocked )
				{
					return false;
				}

				//иначе перезаписываем подпись
				foundedSignature.UserId = signUser?._baseObject.Id ?? 0;
				return foundedSignature.Edit();
			}
		}

		/// <summary>
		/// Устанавливает подпись определенного вида на объект
		/// </summary>
		/// <param name="signatureType">Тип подписи</param>
		/// <param name="user">Пользователь, от имени которого ставится подпись (или NULL, если нужно ставить подпись от имени текущего пользователя)</param>
		/// <param name="resolution">Резолюция</param>
		/// <returns></returns>
		private bool SetSignatureObject<T>( string signatureType, T user, string resolution )
			where T : ObjectAccessor
		{
			if( !Object.Reference.ParameterGroup.SupportsSignature )
			{
				throw new ArgumentException( Res.Messages.ObjectNotSupportSignatures );
			}

			// A null user means the current connection's user. A non-null argument that is not a
			// user throws.
			User setSignatureUser = user == null
				? Context.Connection.ClientView.GetUser()
				: user.Object as User ?? throw new ArgumentException( Res.Messages.UserNotSelected, nameof( user ) );

			SignatureType signatureTypeObject = Object.Signatures.Types.FirstOrDefault( st => st.Name == signatureType )
				?? throw new ArgumentNullException( nameof( signatureType ), Res.Messages.SignatureTypeNotFound );

			return Object.SetSignature( setSignatureUser, signatureTypeObject, resolution, false );
		}

		/// <summary>
		/// Выполнить переход объекта в новую стадию
		/// </summary>
		/// <param name="stageName">Имя стадии</param>
		/// <param name="ignoreSchemeStage">Игнорировать схему переходов</param>
		/// <returns>Результат изменения стадии: true - если успешно/false - если ошибка</returns>
		internal bool ChangeObjectStage( string stageName, string comment, bool ignoreSchemeStage )
		{
			Stage stage = Stage.Find( Context.Connection, stageName )
				?? throw new ArgumentException( string.Format( Res.Messages.StageDoesNotExistError, stageName ), nameof( stageName ) );

			ReferenceObject[] objectArray = new[] { Object };

			// Set skips the transition scheme, while Change follows it. Success means at least one
			// object came back.
			if( ignoreSchemeStage )
			{
				return stage.Set( objectArray, comment ).FirstOrDefault() != null;
			}

			return stage.Change( objectArray, comment ).FirstOrDefault() != null;
		}

		internal void RaiseObjectEvent( string eventName )
		{
			ParameterGroup parameterGroup = Object.Reference.ParameterGroup;

			ParameterGroupEvent parameterGroupEvent = parameterGroup.EventHandlers.Events.Find( eventName )
				?? throw new ArgumentException( string.Format( Res.Messages.ParameterGroupDoesNotContainEvent, parameterGroup.Type, parameterGroup, eventName ), nameof( eventName ) );

			// System events are refused for scripts. Other events run with a new context built
			// from this object and its hierarchy link.
			if( parameterGroupEvent.IsSystem )
			{
				throw new ArgumentException( string.Format( Res.Messages.SystemEventCannotBeInitializedByMacro, eventName ), nameof( eventName ) );
			}

			MacroContext objectContext = new MacroContext( this.Object, this.HierarchyLink );
			parameterGroup.EventHandlers.RaiseEvent( parameterGroupEvent, objectContext, this.Object.Reference );
		}

		#endregion

		#region Методы и свойства для использования в другом AccessorObject'е

		protected virtual T CastFrom<T>( CreateInstanceDelegate<T> objectCreator )
			where T : ObjectAccessor
		{
			return objectCreator.Invoke( Object, Context );
		}

		public virtual T CastTo<T>( Func<ReferenceObject, bool> objectValidate, Func<ObjectAccessor, MacroContext, T> objectCreator )
			where T : ObjectAccessor
		{
			// Returns default when the validation fails. Otherwise it wraps this wrapper, which
			// becomes the source of a copy that shares its edit state.
			if( !objectValidate.Invoke( this.Object ) )
			{
				return default( T );
			}

			return objectCreator.Invoke( this, Context );
		}

		public T To<T>()
			where T : ReferenceObject
		{
			return Object as T;
		}

		#endregion

		#region Методы и свойства, недоступные в завершённом AccessorObject'е

		/// <summary>
		/// Начинает редактирование объекта, переводит его <see cref="ReferenceObject.Changing">в режим редактирования</see>.
		/// </summary>
		protected internal void OnChanging()
		{
			// A row of a one-to-many table cannot be edited alone. Its master object is put into
			// edit mode first, through a new wrapper, and that can recurse up a chain of masters.
			if( !this.Object.IsMaster && this.Object.Reference.LinkInfo.IsTableOneToMany )
			{
				ReferenceObject master = this.Object.MasterObject;
				if( !master.Changing )
				{
					AccessorCreator.CreateObject( master, this.Context ).OnChanging();
				}
			}
			// BeginChanges is called only if the object is not already in edit mode, so repeated
			// OnChanging calls do not raise the depth.
			if( !Object.Changing )
			{
				BeginChanges();
			}
		}

		#endregion

		public static explicit operator ReferenceObject( ObjectAccessor accessor )
		{
			return accessor?.Object;
		}

		#region Переопределённые методы System.Object'а

		public override string ToString()
		{
			return Object.ToString();
		}

		public override Int32 GetHashCode()
		{
			return Object.GetHashCode();
		}

		/// <summary>
		/// Two wrappers are equal when they wrap the same object. A value that is not a wrapper
		/// uses reference equality.
		/// </summary>
		public override Boolean Equals( Object obj )
		{
			ObjectAccessor other = obj as ObjectAccessor;
			if( other == null )
			{
				return base.Equals( obj );
			}

			return this.Object.Equals( other.Object );
		}

		#endregion // Переопределённые методы System.Object'а
		
		#region Английские члены

		/// <summary>
		/// Возвращает&задаёт значение указанного параметра текущего объекта
		/// </summary>
		[Info( Language.EN, "Parameter", "Parameter[\"parameterName\"]" )]
		public ParameterAccessor Parameter
		{
			get
			{
				// Each read makes a new accessor bound to the current hierarchy link.
				return new ParameterAccessor( this, SelroLia.DOCs.Model.Macros.ObjectModel.HierarchyLink.CreateInstance( this.HierarchyLink, Context ), false );
			}
		}
		
		/// <summary>
		/// Целочисленный идентификатор объекта
		/// </summary>
		[Info( Language.EN )]
		public int Id
		{
			get
			{
				return Object.Id;
			}
		}
		
		/// <summary>
		/// Уникальный неизменный для любой версии объекта глобальный идентификатор, определенный системой
		/// </summary>
		[Info( Language.EN )]
		public Guid Guid
		{
			get
			{
				return Object.Guid;
			}
		}
		
		/// <summary>
		/// Пользователь-автор
		/// </summary>
		[Info( Language.EN )]
		public UserRefObj Author
		{
			get
			{
				return UserRefObj.CreateInstance( Object.SystemFields.Author, Context );
			}
		}
		
		/// <summary>
		/// Пользователь-владелец
		/// </summary>
		[Info( Language.EN )]
		public RefObj Owner
		{
			get
			{
				return GetOwner( RefObj.CreateInstance );
			}
		}

		/// <summary>
		/// Родительский объект
		/// </summary>
		[Info( Language.EN, "Parent Object" )]
		public RefObj ParentObject
		{
			get
			{
				return RefObj.CreateInstance( Object.Parent, Context );
			}
			set
			{
				SetParentObject( value );
			}
		}

		/// <summary>
		/// Новый родительский объект. Доступен из точек макросов, где задание еще не сохранено или запущено только для отображения (НОВОЕ)
		/// </summary>
		[Info( Language.EN, "New Parent Object" )]
		public RefObj NewParentObject
		{
			get
			{
				return RefObj.CreateInstance( Object.NewParent, Context );
			}
		}

		/// <summary>
		/// Родительские объекты. Объекты, подключенные к данному объекту выше в иерархии
		/// </summary>
		[Info( Language.EN, "Parent Objects" )]
		public RefObjList ParentObjects
		{
			get
			{
				return GetParents<RefObj, RefObjList>();
			}
		}

		/// <summary>
		/// Дочерние объекты. Объекты, подключенные к данному объекту ниже в иерархии
		/// </summary>
		[Info( Language.EN, "Child Objects" )]
		public RefObjList ChildObjects
		{
			get
			{
				return GetChildren<RefObj, RefObjList>();
			}
		}

		/// <summary>
		/// Все дочерние объекты. Объекты, подключенные по иерчаии к данному объекту ниже (рекурсивно по всем дочерним объектам)
		/// </summary>
		[Info( Language.EN, "All Child Objects" )]
		public RefObjList AllChildObjects
		{
			get
			{
				return GetAllChildren<RefObj, RefObjList>();
			}
		}

		/// <summary>
		/// Все родительские объекты. Объекты, подключенные по иерархии к данному объекту выше (рекурсивно по всем родительским объектам)
		/// </summary>
		[Info( Language.EN, "All Parent Objects" )]
		public RefObjList AllParentObjects
		{
			get
			{
				return GetAllParents<RefObj, RefObjList>();
			}
		}

		/// <summary>
		/// Объект-владелец. Ссылается на исходный объект для копии, родительский объект для одно-множественных объектов, корневой объект в составе которого находится этот объект
		/// </summary>
		[Info( Language.EN, "Master Object" )]
		public RefObj MasterObject
		{
			get
			{
				return RefObj.CreateInstance( Object.MasterObject, Context );
			}
		}

		/// <summary>
		/// Объект корневого элемента, в состав которого входит текущий объект
		/// </summary>
		[Info( Language.EN, "Root Object" )]
		public RefObj RootObject
		{
			get
			{
				return this.GetRootObject( RefObj.CreateInstance );
			}
		}

		/// <summary>
		/// Доступ к связанному объекту по имени связи
		/// </summary>
		[Info( Language.EN, "Linked Object", "LinkedObject[\"linkName\"]" )]
		public LinkedObjectAccessor<RefObj> LinkedObject
		{
			get
			{
				return new LinkedObjectAccessor<RefObj>( this, RefObj.CreateInstance );
			}
		}

		/// <summary>
		/// Доступ к спику связанных объектов по имени связи для связи у множество
		/// </summary>
		[Info( Language.EN, "Linked Objects", "LinkedObjects[\"linkName\"]" )]
		public LinkedObjectsAccessor<RefObj, RefObjList> LinkedObjects
		{
			get
			{
				return new LinkedObjectsAccessor<RefObj, RefObjList>( this );
			}
		}

		/// <summary>
		/// Доступ к связанному подключенному объекту по имени связи (только для связанных объектов с типом подключения - множество ко многим с указанием глубина подключения)
		/// </summary>
		[Info( Language.EN, "Linked Hierarchy Link", "LinkedHierarchyLink[\"linkName\"]" )]
		public LinkedHiearchyLinkAccessor<HierarchyLink> LinkedHierarchyLink
		{
			get
			{
				return new LinkedHiearchyLinkAccessor<HierarchyLink>( this, SelroLia.DOCs.Model.Macros.ObjectModel.HierarchyLink.CreateInstance );
			}
		}

		/// <summary>
		/// Доступ к связанным подключенным объектам по имени связи (только для связанны объектов с типом подключения - множество ко многим с указанием глубина подключения)
		/// </summary>
		[Info( Language.EN, "Linked Hierarchy Links", "LinkedHierarchyLinks[\"linkName\"]" )]
		public LinkedHierarchyLinksAccessor<HierarchyLink, HierarchyLinkList> LinkedHierarchyLinks
		{
			get
			{
				return new LinkedHierarchyLinksAccessor<HierarchyLink, HierarchyLinkList>( this );
			}
		}

		/// <summary>
		/// Дочерние подключения. Подключения к дочерним объектам текущего объекта
		/// </summary>
		[Info( Language.EN, "Child Hierarchy Links" )]
		public HierarchyLinkList ChildHierarchyLinks
		{
			get
			{
				return GetChildHierarchyLinks<HierarchyLink, HierarchyLinkList>();
			}
		}

		/// <summary>
		/// Все дочерние подключения. Подключения ко всем дочерним объектам текущего объекта по иерархии (включая дочерние объекты до глубины указанной в подключении к данному объекту)
		/// </summary>
		[Info( Language.EN, "All Child Hierarchy Links" )]
		public HierarchyLinkList AllChildHierarchyLinks
		{
			get
			{
				return GetAllChildHierarchyLinks<HierarchyLink, HierarchyLinkList>();
			}
		}

		/// <summary>
		/// Родительские подключения. Подключения к родительским объектам текущего объекта
		/// </summary>
		[Info( Language.EN, "Parent Hierarchy Links" )]
		public HierarchyLinkList ParentHierarchyLinks
		{
			get
			{
				return GetParentHierarchyLinks<HierarchyLink, HierarchyLinkList>();
			}
		}

		/// <summary>
		/// Возвращает подключение до указанного дочернего объекта
		/// </summary>
		/// <param name="childObj">Дочерний объект</param>
		/// <returns></returns>
		[Info( Language.EN, "Get Child Link" )]
		public HierarchyLink GetChildLink( RefObj childObj )
		{
			return GetChildHierarchyLink( childObj, SelroLia.DOCs.Model.Macros.ObjectModel.HierarchyLink.CreateInstance );
		}

		/// <summary>
		/// Возвращает подключение до указанного родительского объекта
		/// </summary>
		/// <param name="parentObj">Родительский объект</param>
		/// <returns></returns>
		[Info( Language.EN, "Get Parent Link" )]
		public HierarchyLink GetParentLink( RefObj parentObj )
		{
			return GetParentHierarchyLink( parentObj, SelroLia.DOCs.Model.Macros.ObjectModel.HierarchyLink.CreateInstance );
		}
		
		/// <summary>
		/// Справочник, к которому принадлежит текущий объект
		/// </summary>
		[Info( Language.EN )]
		public ReferenceAccessor Reference
		{
			get
			{
				return new ReferenceAccessor( this.Object.Reference.ParameterGroup.ReferenceGroup.ReferenceInfo, Context );
			}
		}
		
		/// <summary>
		/// Класс объекта
		/// </summary>
		[Info( Language.EN )]
		public ClassRefObj Class
		{
			get
			{
				return ClassRefObj.CreateInstance( Object.Class, Context );
			}
		}
		
		/// <summary>
		/// Подключает к указанной связи указанный объект
		/// </summary>
		/// <param name="linkName">Имя связи</param>
		/// <param name="refObj">Подключаемый объект</param>
		[Info( Language.EN, "Add Link" )]
		public void AddLink( string linkName, ObjectAccessor refObj )
		{
			// A null object makes this call do nothing, and edit mode is not started. The same
			// holds in RemoveLink.
			if( refObj == null )
			{
				return;
			}

			// Edit mode is entered before the link name is checked, so an unknown name throws with
			// the object already being edited.
			this.OnChanging();

			ParameterGroup linkParameterGroup = this.GetLinkGroup( linkName );
			// A to-one link replaces the current value, while a to-many link adds to the list.
			if( linkParameterGroup.IsLinkToOne )
			{
				this.Object.SetLinkedObject( linkParameterGroup, refObj.Object );
			}
			else
			{
				this.Object.AddLinkedObject( GetLinkGroup( linkName ), refObj.Object );
			}
		}
		
		/// <summary>
		/// Отключает от указанной связи указанный объект
		/// </summary>
		/// <param name="linkName">Имя связи</param>
		/// <param name="refObj">Отключаемый объект</param>
		[Info( Language.EN, "Remove Link" )]
		public void RemoveLink( string linkName, ObjectAccessor refObj )
		{
			if( refObj == null )
			{
				return;
			}

			this.OnChanging();
			Object.RemoveLinkedObject( GetLinkGroup( linkName ), refObj.Object );
		}
		
		/// <summary>
		/// Устанавливает указанную связь в пустое значение
		/// </summary>
		/// <param name="linkName">Имя связи</param>
		[Info( Language.EN, "Remove Link" )]
		public void RemoveLink( string linkName )
		{
			// Edit mode is entered even when the link name turns out to be wrong.
			this.OnChanging();
			this.Object.SetLinkedObject( GetLinkGroup( linkName ), null );
		}
		
		/// <summary>
		/// Переводит объект в режим редактирования, т.е. все изменения, сделанные в объекте, будут записаны в базу данных только после вызова функции Объект.ПрименитьИзменения. Если пользователь, редактирующий объект, не захочет записывать в базу данных его изменения, то ему нужно будет вызвать функцию Объект.ОтменитьИзменения
		/// </summary>
		[Info( Language.EN, "Begin Changes" )]
		public void BeginChanges()
		{
			BeginChangesCore( false );
		}

		
		/// <summary>
		/// Переводит объект в режим редактирования, т.е. все изменения, сделанные в объекте, будут записаны в базу данных только после вызова функции Объект.ПрименитьИзменения. Если пользователь, редактирующий объект, не захочет записывать в базу данных его изменения, то ему нужно будет вызвать функцию Объект.ОтменитьИзменения
		/// </summary>
		[Info( Language.EN, "Begin Changes Keeping Signatures" )]
		public void BeginChangesKeepingSignatures()
		{
			BeginChangesCore( true );
		}

		private void BeginChangesCore( bool canSetSignaturesNotActual )
		{
			// Checkout happens before the copy check and before the stage and object work below,
			// so a copy wrapper checks out the shared object and then its source wrapper skips the
			// checkout.
			if( Object.Reference.ParameterGroup.SupportsDesktop && !Object.IsCheckedOutByCurrentUser )
			{
				SelroLia.DOCs.Model.Desktop.Desktop.CheckOut( Object, false, null, canSetSignaturesNotActual );
			}

			if( _sourceObject != null )
			{
				_sourceObject.BeginChanges();
				return;
			}

			// A stale object is reloaded before edit mode starts. If the reload returns a new
			// instance, this wrapper switches to it, while other wrappers of the same record keep
			// the old one.
			if( Object.IsNotActual )
			{
				Object.Reload( out var newObject );
				if( newObject != null )
					Object = newObject;
			}

			Object.BeginChanges( true );
			++_changeCounter;

			// Only the outermost BeginChanges tells the context. Nested calls only raise the
			// depth, so 3 BeginChanges calls need 3 Save calls before OnEndChanging fires.
			if( _changeCounter == 1 )
			{
				Context.OnStartChanging( this );
			}
		}
		
		/// <summary>
		/// Переводит объект в режим редактирования, т.е. все изменения, сделанные в объекте, будут записаны в базу данных только после вызова функции Объект.ПрименитьИзменения. Если пользователь, редактирующий объект, не захочет записывать в базу данных его изменения, то ему нужно будет вызвать функцию Объект.ОтменитьИзменения. Тип объекта можно указать какой-либо другой (из доступных для данной группы параметров)
		/// </summary>
		/// <param name="className">Класс для копирований объектов</param>
		[Info( Language.EN, "Begin Changes Class" )]
		public void BeginChangesClass( string className )
		{
			// Unlike BeginChangesCore, this checks out directly through Object.CheckOut and passes
			// no keep-signatures flag.
			if( Object.Reference.ParameterGroup.SupportsDesktop && !Object.IsCheckedOutByCurrentUser )
			{
				Object.CheckOut( false );
			}

			if( _sourceObject != null )
			{
				_sourceObject.BeginChangesClass( className );
				return;
			}

			var classObject = Object.Reference.Classes.Find( className );

			// BeginChanges with a class returns a different object, which replaces the wrapped
			// object. A class name that is not found passes null through to Find's caller.
			Object = Object.BeginChanges( classObject );

			++_changeCounter;

			if( _changeCounter == 1 )
				Context.OnStartChanging( this );
		}
		
		/// <summary>
		/// Выполняет проверку объекта в БД. Если измененный объект используется в дженерик-макросах, то после выполнения операции объект будет автоматически проставлен в режим редактирования, при этом его рабочая версия будет хранить в себе последние внесенные изменения.
		/// </summary>
		/// <param name="comment">Комментарий к изменениям</param>
		/// <param name="showDialog">Флаг, обозначающий, будет ли показан диалог подтверждения с комментарием</param>
		/// <param name="keepCheckedOut">Продолжать ли редактирование объекта после сохранения его в базе</param>
		[Info( Language.EN, "Check In" )]
		public void CheckIn( string comment, bool showDialog = false, bool keepCheckedOut = false )
		{
			// An open edit is saved before check-in. Save closes only one nesting level, so deeper
			// nesting is left open.
			if( Changing )
			{
				Save();
			}

			Object.CheckIn( comment, showDialog, keepCheckedOut );
		}
		
		/// <summary>
		/// Устанавливает пользователя-владельца
		/// </summary>
		/// <param name="user">Пользователь</param>
		[Info( Language.EN, "Set Owner User" )]
		public void SetOwnerUser( RefObj user )
		{
			SetOwnerObjectUser( user );
		}
		
		/// <summary>
		/// Записывает в базу данных все изменения, сделанные в объекте
		/// </summary>
		[Info( Language.EN )]
		public void Save()
		{
			if( _sourceObject != null )
			{
				_sourceObject.Save();
				return;
			}

			// Saving when no edit is open is an error, not a no-op, so every Save needs a matching
			// BeginChanges, OnChanging or OnCreated.
			if( _changeCounter == 0 )
			{
				throw new InvalidOperationException( String.Format( Res.Messages.ObjectIsNotInEditModeError, this.Object ) );
			}

			// When the object belongs to a save set, the whole set is committed together instead
			// of this object alone.
			if( this.Object.SaveSet == null )
			{
				this.Object.EndChanges();
			}
			else
			{
				this.Object.SaveSet.EndChanges();
			}

			// One Save closes one nesting level. With a depth of 2, the first Save commits but the
			// wrapper still counts as editing.
			--_changeCounter;
			if( _changeCounter == 0 )
			{
				Context.OnEndChanging( this );
			}
		}
		
		/// <summary>
		/// Отменяет все изменения, сделанные в объекте
		/// </summary>
		/// <param name="undoCheckOut">Отменить изменения на рабочем столе</param>
		[Info( Language.EN, "Cancel Changes" )]
		public void CancelChanges( bool undoCheckOut = false )
		{
			if( _sourceObject != null )
			{
				_sourceObject.CancelChanges( undoCheckOut );
				return;
			}
			if( _changeCounter == 0 )
			{
				throw new InvalidOperationException( String.Format( Res.Messages.ObjectIsNotInEditModeError, this.Object ) );
			}

			if( this.Object.SaveSet == null )
			{
				this.Object.CancelChanges();
			}
			else
			{
				this.Object.SaveSet.CancelChanges();
			}

			// One cancel closes one level. Checkout is undone only when the last level closes, and
			// only if undoCheckOut was asked for.
			--_changeCounter;
			if( _changeCounter == 0 )
			{
				Context.OnEndChanging( this );
				if( undoCheckOut && Object.CanUndoCheckOut )
					Object.UndoCheckOut();
			}
		}
		
		/// <summary>
		/// Создаёт и возвращает объект списка объектов (таблицы).
		/// </summary>
		/// <param name="objectListName">Имя (Name) таблицы.</param>
		/// <param name="className">Тип (Class) объекта</param>
		[Info( Language.EN, "Create List Object" )]
		public RefObj CreateListObject( string objectListName, string className )
		{
			return this.CreateListObject( objectListName, className, RefObj.CreateInstance );
		}
		
		/// <summary>
		/// Создаёт и возвращает объект списка объектов (таблицы).
		/// </summary>
		/// <param name="objectListName">Имя (Name) таблицы.</param>
		[Info( Language.EN, "Create List Object" )]
		public RefObj CreateListObject( string objectListName )
		{
			return this.CreateListObject( objectListName, String.Empty, RefObj.CreateInstance );
		}

		/// <summary>
		/// Редактируется ли объект
		/// </summary>
		[Info( Language.EN )]
		public bool Changing
		{
			get { return this.Object.Changing; }
		}
		
		/// <summary>
		/// Добавлен ли объект (новый объект, который еще не сохранен)
		/// </summary>
		[Info( Language.EN )]
		public bool IsAdded
		{
			get
			{
				return Object.IsNew;
			}
		}
		
		/// <summary>
		/// Удален ли объект
		/// </summary>
		[Info( Language.EN )]
		public bool IsDeleted
		{
			get
			{
				return Object.IsDeleted;
			}
		}
		
		/// <summary>
		/// Удаляет объект, сохраняя изменения в базе данных. Возвращает признак удачного выполнения этой операции
		/// </summary>
		[Info( Language.EN )]
		public bool Delete()
		{
			// When the desktop is not supported, the object is deleted straight away. Otherwise
			// deletion goes through checkout: a checkout held by another user gives false, and the
			// current user's own checkout is undone and redone with true.
			if( !Object.Reference.ParameterGroup.SupportsDesktop )
			{
				Object.Delete();
				return true;
			}

			if( Object.IsCheckedOut )
			{
				if( !Object.IsCheckedOutByCurrentUser )
				{
					return false;
				}

				Object.UndoCheckOut();
			}

			// The true flag makes this checkout the deletion step.
			Object.CheckOut( true );
			return true;
		}
		
		/// <summary>
		/// Создает новый экземпляр объекта, копию текущего. Копии всех дочерних объектов будут созданы автоматически. Если для редактирования копии объекта нужно подключить к нему родительский объект, то это нужно сделать не при помощи функции ДобавитьРодителя, а при помощи установки в копии объекта свойства РодительскийОбъект
		/// </summary>
		[Info( Language.EN )]
		public RefObj Copy()
		{
			// The copy goes under the current parent, which is passed in explicitly.
			return CreateCopy( null, ParentObject, RefObj.CreateInstance );
		}
		
		/// <summary>
		/// Создает новый экземпляр объекта, копию текущего. Копии всех дочерних объектов будут созданы автоматически. Если для редактирования копии объекта нужно подключить к нему родительский объект, то это нужно сделать не при помощи функции ДобавитьРодителя, а при помощи установки в копии объекта свойства РодительскийОбъект
		/// </summary>
		/// <param name="className">Тип объекта для создания копии (по умолчанию создается объект того же класса, что и оригинал)</param>
		/// <param name="parentObject">Родительский объект для установки копии объекта</param>
		/// <param name="skipParameters">Неомбходимо скопировать все параметры кроме указанных. Укажите идентификаторы или имена параметров и подструктур, которые следует исключить</param>
		[Info( Language.EN, "Copy (class name, parent object, skip parameters)" )]
		public RefObj Copy( string className, RefObj parentObject = null, params string[] skipParameters )
		{
			return CreateCopy( className, parentObject, RefObj.CreateInstance, skipParameters );
		}
		
		/// <summary>
		/// Создает новый объект - копию текущего со всеми процедурами
		/// </summary>
		/// <param name="copyLinks">Входящие связи объекта, которые нужно ко
		/// 
		/// пировать. Укажите идентификаторы или имена связей.
		/// <para>По умолчанию имя родительской связи входит в список копируемых связей</para>
		/// </param>
		[Info( Language.EN, "Full Copy" )]
		public RefObj FullCopy( params string[] copyLinks )
		{
			return CreateFullCopy( RefObj.CreateInstance, copyLinks );
		}
		
		/// <summary>
		/// Подписи
		/// </summary>
		[Info( Language.EN, "Signatures", "Signatures[\"signatureType\"]" )]
		public SignatureObjList Signatures
		{
			get
			{
				return new SignatureObjList( this );
			}
		}

		/// <summary>
		/// Добавляет подпись определенного вида на объект от имени определенного пользователя
		/// </summary>
		/// <param name="signatureType">Идентификатор типа подписи</param>
		/// <param name="user">Идентификатор пользователя, от имени которого ставится подпись</param>
		[Info( Language.EN, "Add Signature" )]
		public bool AddSignature( string signatureType, RefObj user )
		{
			return AddSignatureObject( signatureType, user );
		}
		
		/// <summary>
		/// Устанавливает подпись определенного вида на объект
		/// </summary>
		/// <param name="signatureType">Тип подписи</param>
		/// <param name="resolution">Резолюция</param>
		[Info( Language.EN, "Set Signature (signature type, resolution)" )]
		public bool SetSignature( string signatureType, string resolution )
		{
			return SetSignatureObject( signatureType, null as RefObj, resolution );
		}
		
		/// <summary>
		/// Устанавливает подпись определенного вида на объект
		/// </summary>
		/// <param name="signatureType">Тип подписи</param>
		/// <param name="user">Пользователь, от имени которого ставится подпись (или NULL, если нужно ставить подпись от имени текущего пользователя)</param>
		/// <param name="resolution">Резолюция</param>
		[Info( Language.EN, "Set Signature (signature type, user, resolution)" )]
		public bool SetSignature( string signatureType, RefObj user, string resolution )
		{
			return SetSignatureObject( signatureType, user, resolution );
		}
		
		/// <summary>
		/// Выполняет переход объекта в указанную стадию
		/// </summary>
		/// <param name="stageName">Стадия, в которую нужно перевести объект</param>
		/// <param name="ignoreSchemeStage">Игнорировать схему переходов</param>
		[Info( Language.EN, "Change Stage" )]
		public bool ChangeStage( string stageName, bool ignoreSchemeStage = false )
		{
			return ChangeObjectStage( stageName, String.Empty, ignoreSchemeStage );
		}
		
		/// <summary>
		/// Выполняет переход объекта в указанную стадию
		/// </summary>
		/// <param name="stageName">Стадия, в которую нужно перевести объект</param>
		/// <param name="comment">Комментарий</param>
		/// <param name="ignoreSchemeStage">Игнорировать схему переходов</param>
		[Info( Language.EN, "Change Stage" )]
		public bool ChangeStage( string stageName, string comment, bool ignoreSchemeStage = false )
		{
			return ChangeObjectStage( stageName, comment, ignoreSchemeStage );
		}
		
		/// <summary>
		/// Фиксирует событие, указанное объекту
		/// </summary>
		/// <param name="eventName">Имя события</param>
		[Info( Language.EN, "Raise Event" )]
		public void RaiseEvent( string eventName )
		{
			RaiseObjectEvent( eventName );
		}
		
		/// <summary>
		/// Взят ли объект на редактирование
		/// </summary>
		[Info( Language.EN, "Is Checked Out" )]
		public bool IsCheckedOut
		{
			get
			{
				return Object.IsCheckedOut;
			}
		}
		
		/// <summary>
		/// Взят ли объект на редактирование текущим пользователем
		/// </summary>
		[Info( Language.EN, "Is Checked Out By Current User" )]
		public bool IsCheckedOutByCurrentUser
		{
			get
			{
				return Object.IsCheckedOutByCurrentUser;
			}
		}
		
		/// <summary>
		/// Объект для работы с доступами объекта
		/// </summary>
		[Info( Language.EN, "Access" )]
		public AccessAccessor Access
		{
			get
			{
				// Created on first use and reused for the lifetime of this wrapper.
				return accessAccessor ?? ( accessAccessor = new AccessAccessor( this ) );
			}
		}
		
		/// <summary>
		/// Назначить доступ
		/// </summary>
		/// <param name="user">Пользователь</param>
		/// <param name="accessName">Доступ</param>
		/// <param name="accessDirection">Направление доступа</param>
		[Info( Language.EN, "Set access" )]
		[Obsolete( "Use Access.Set method" )]
		public void SetAccess( RefObj user, string accessName, AccessDirectionObj accessDirection )
		{
			Access.Set( user, accessName, accessDirection );
		}
		
		/// <summary>
		/// Назначить доступ
		/// </summary>
		/// <param name="userFullName">Полное имя пользователя</param>
		/// <param name="accessName">Доступ</param>
		/// <param name="accessDirection">Направление доступа</param>
		[Info( Language.EN, "Set access" )]
		[Obsolete( "Use Access.Set method" )]
		public void SetAccess( string userFullName, string accessName, AccessDirectionObj accessDirection )
		{
			Access.Set( userFullName, accessName, accessDirection );
		}
		
		/// <summary>
		/// Удалить доступ
		/// </summary>
		/// <param name="user">Пользователь</param>
		/// <param name="accessName">Доступ</param>
		[Info( Language.EN, "Delete access" )]
		[Obsolete( "Use Access.Delete method" )]
		public void DeleteAccess( RefObj user, string accessName )
		{
			Access.Delete( user, accessName );
		}
		
		/// <summary>
		/// Удалить доступ
		/// </summary>
		/// <param name="userFullName">Полное имя пользователя</param>
		/// <param name="accessName">Доступ</param>
		[Info( Language.EN, "Delete access" )]
		[Obsolete( "Use Access.Delete method" )]
		public void DeleteAccess( string userFullName, string accessName )
		{
			Access.Delete( userFullName, accessName );
		}
		
		/// <summary>
		/// Удалить все доступы
		/// </summary>
		[Info( Language.EN, "Delete all accesses" )]
		[Obsolete( "Use Access.DeleteAll method" )]
		public void DeleteAllAccesses()
		{
			Access.DeleteAll();
		}
		
		/// <summary>
		/// Гиперссылка в поле свойство
		/// </summary>
		[Info( Language.EN, "Property hyperlink" )]
		public String PropertyHyperlink
		{
			get
			{
				return Object.GetPropertyHyperlink( null );
			}
		}
		
		/// <summary>
		/// Гиперссылка в поле гипермонтаж
		/// </summary>
		[Info( Language.EN, "Hyperlink" )]
		public String Hyperlink
		{
			get
			{
				return Object.GetHyperlink( null );
			}
		}
		
		#endregion // Английские члены

		#region Русские члены

		/// <summary>
		/// Возвращает&задаёт значение указанного параметра текущего объекта
		/// </summary>
		[Info( Language.RU, "Параметр", "Параметр[\"имяПараметра\"]", Key = "Parameter" )]
		public ParameterAccessor Параметр
		{
			get
			{
				return new ParameterAccessor( this, Подключение.CreateInstance( this.HierarchyLink, Context ), false );
			}
		}
		
		/// <summary>
		/// Целочисленный идентификатор объекта
		/// </summary>
		[Info( Language.RU, Key = "Id" )]
		public Int32 Идентификатор
		{
			get
			{
				return Object.Id;
			}
		}
		
		/// <summary>
		/// Уникальный неизменный для любой версии объекта глобальный идентификатор, определенный системой
		/// </summary>
		[Info( Language.RU, Key = "Guid" )]
		public Guid ГлобальныйИдентификатор
		{
			get
			{
				return Object.Guid;
			}
		}
		
		/// <summary>
		/// Пользователь-автор
		/// </summary>
		[Info( Language.RU, Key = "Author" )]
		public Пользователь Автор
		{
			get
			{
				return Пользователь.CreateInstance( Object.SystemFields.Author, Context );
			}
		}
		
		/// <summary>
		/// Пользователь-владелец
		/// </summary>
		[Info( Language.RU, "Пользователь-владелец", Key = "Owner" )]
		public Объект ПользовательВладелец
		{
			get
			{
				return GetOwner( Объект.CreateInstance );
			}
		}
		
		/// <summary>
		/// Родительский объект
		/// </summary>
		[Info( Language.RU, "Родительский объект", Key = "ParentObject" )]
		public Объект РодительскийОбъект
		{
			get
			{
				return Объект.CreateInstance( Object.Parent, Context );
			}
			set
			{
				SetParentObject( value );
			}
		}
		
		/// <summary>
		/// Новый родительский объект. Доступен из точек макросов, где задание еще не сохранено или запущено только для отображения (НОВОЕ)
		/// </summary>
		[Info( Language.RU, "Новый родительский объект", Key = "NewParentObject" )]
		public Объект НовыйРодительскийОбъект
		{
			get
			{
				return Объект.CreateInstance( Object.NewParent, Context );
			}
		}
		
		/// <summary>
		/// Родительские объекты. Объекты, подключенные к данному объекту выше в иерархии
		/// </summary>
		[Info( Language.RU, "Родительские объекты", Key = "ParentObjects" )]
		public Объекты РодительскиеОбъекты
		{
			get
			{
				return GetParents<Объект, Объекты>();
			}
		}
		
		/// <summary>
		/// Дочерние объекты. Объекты, подключенные к данному объекту ниже в иерархии
		/// </summary>
		[Info( Language.RU, "Дочерние объекты", Key = "ChildObjects" )]
		public Объекты ДочерниеОбъекты
		{
			get
			{
				return GetChildren<Объект, Объекты>();
			}
		}
		
		/// <summary>
		/// Все дочерние объекты. Объекты, подключенные по иерчаии к данному объекту ниже (рекурсивно по всем дочерним объектам)
		/// </summary>
		[Info( Language.RU, "Все дочерние объекты", Key = "AllChildObjects" )]
		public Объекты ВсеДочерниеОбъекты
		{
			get
			{
				return GetAllChildren< Объект, Объекты >();
			}
		}
		
		/// <summary>
		/// Все родительские объекты. Объекты, подключенные по иерархии к данному объекту выше (рекурсивно по всем родительским объектам)
		/// </summary>
		[Info( Language.RU, "Все родительские объекты", Key = "AllParentObjects" )]
		public Объекты ВсеРодительскиеОбъекты
		{
			get
			{
				return GetAllParents<Объект, Объекты>();
			}
		}

		/// <summary>
		/// Объект-владелец. Ссылается на исходный объект для копии, родительский объект для одно-множественных объектов, корневой объект в составе которого находится этот объект
		/// </summary>
		[Info( Language.RU, Key = "MasterObject" )]
		public Объект Владелец
		{
			get
			{
				return Объект.CreateInstance( Object.MasterObject, Context );
			}
		}

		/// <summary>
		/// Объект корневого элемента, в состав которого входит текущий объект
		/// </summary>
		[Info( Language.RU, "Корневой объект", Key = "RootObject" )]
		public Объект КорневойОбъект
		{
			get
			{
				return this.GetRootObject( Объект.CreateInstance );
			}
		}

		/// <summary>
		/// Доступ к связанному объекту по имени связи
		/// </summary>
		[Info( Language.RU, "Связанный объект", "СвязанныйОбъект[\"имяСвязи\"]", Key = "LinkedObject" )]
		public LinkedObjectAccessor<Объект> СвязанныйОбъект
		{
			get
			{
				return new LinkedObjectAccessor<Объект>( this, Объект.CreateInstance );
			}
		}

		/// <summary>
		/// Доступ к спику связанных объектов по имени связи для связи у множество
		/// </summary>
		[Info( Language.RU, "Связанные объекты", "СвязанныеОбъекты[\"имяСвязи\"]", Key = "LinkedObjects" )]
		public LinkedObjectsAccessor<Объект, Объекты> СвязанныеОбъекты
		{
			get
			{
				return new LinkedObjectsAccessor<Объект, Объекты>( this );
			}
		}

		/// <summary>
		/// Доступ к связанному подключенному объекту по имени связи (только для связанных объектов с типом подключения - множество ко многим с указанием глубина подключения)
		/// </summary>
		[Info( Language.RU, "Связанное подключение", "СвязанноеПодключение[\"имяСвязи\"]", Key = "LinkedHierarchyLink" )]
		public LinkedHiearchyLinkAccessor<Подключение> СвязанноеПодключение
		{
			get
			{
				return new LinkedHiearchyLinkAccessor<Подключение>( this, Подключение.CreateInstance );
			}
		}

		/// <summary>
		/// Доступ к связанным подключенным объектам по имени связи (только для связанны объектов с типом подключения - множество ко многим с указанием глубина подключения)
		/// </summary>
		[Info( Language.RU, "Связанные подключения", "СвязанныеПодключения[\"имяСвязи\"]", Key = "LinkedHierarchyLinks" )]
		public LinkedHierarchyLinksAccessor<Подключение, Подключения> СвязанныеПодключения
		{
			get
			{
				return new LinkedHierarchyLinksAccessor<Подключение, Подключения>( this );
			}
		}

		/// <summary>
		/// Дочерние подключения. Подключения к дочерним объектам текущего объекта
		/// </summary>
		[Info( Language.RU, "Дочерние подключения", Key = "ChildHierarchyLinks" )]
		public Подключения ДочерниеПодключения
		{
			get
			{
				return GetChildHierarchyLinks<Подключение, Подключения>();
			}
		}
		
		/// <summary>
		/// Все дочерние подключения. Подключения ко всем дочерним объектам текущего объекта по иерархии (включая дочерние объекты до глубины указанной в подключении к данному объекту)
		/// </summary>
		[Info( Language.RU, "Все дочерние подключения", Key = "AllChildHierarchyLinks" )]
		public Подключения ВсеДочерниеПодключения
		{
			get
			{
				return GetAllChildHierarchyLinks<Подключение, Подключения>();
			}
		}
		
		/// <summary>
		/// Родительские подключения. Подключения к родительским объектам текущего объекта
		/// </summary>
		[Info( Language.RU, "Родительские подключения", Key = "ParentHierarchyLinks" )]
		public Подключения РодительскиеПодключения
		{
			get
			{
				return GetParentHierarchyLinks<Подключение, Подключения>();
			}
		}
		
		/// <summary>
		/// Возвращает родительское подключение до указанного родительского объекта
		/// </summary>
		/// <param name="родительскийОбъект">Родительский объект</param>
		/// <returns>Подключение к указанному родительскому объекту</returns>
		[Info( Language.RU, "Вернуть родительское подключение", Key = "GetParentLink" )]
		public Подключение ВернутьРодительскоеПодключение( Объект родительскийОбъект )
		{
			return GetParentHierarchyLink( родительскийОбъект, Подключение.CreateInstance );
		}
		
		/// <summary>
		/// Возвращает дочернее подключение до указанного дочернего объекта
		/// </summary>
		/// <param name="дочернийОбъект">Дочерний объект</param>
		/// <returns></returns>
		[Info( Language.RU, "Вернуть дочернее подключение", Key = "GetChildLink" )]
		public Подключение ВернутьДочернееПодключение( Объект дочернийОбъект )
		{
			return GetChildHierarchyLink( дочернийОбъект, Подключение.CreateInstance );
		}
		
		/// <summary>
		/// Справочник, к которому принадлежит текущий объект
		/// </summary>
		[Info( Language.RU, Key = "Reference" )]
		public ReferenceAccessor Справочник
		{
			get
			{
				return Reference;
			}
		}
		
		/// <summary>
		/// Класс объекта
		/// </summary>
		[Info( Language.RU, Key = "Class" )]
		public ТипОбъекта Тип
		{
			get
			{
				return ТипОбъекта.CreateInstance( Object.Class, Context );
			}
		}
		
		/// <summary>
		/// Подключает к указанной связи указанный объект
		/// </summary>
		/// <param name="имяСвязи">Имя связи</param>
		/// <param name="объект">Подключаемый объект</param>
		[Info( Language.RU, "Подключить (имя связи, объект)", Key = "AddLink" )]
		public void Подключить( String имяСвязи, ObjectAccessor объект )
		{
			AddLink( имяСвязи, объект );
		}
		
		/// <summary>
		/// Отключает от указанной связ указанный объект
		/// </summary>
		/// <param name="имяСвязи">Имя связи</param>
		/// <param name="объект">Отключаемый объект</param>
		[Info( Language.RU, "Отключить (имя связи, объект)", Key = "RemoveLink" )]
		public void Отключить( String имяСвязи, ObjectAccessor объект )
		{
			RemoveLink( имяСвязи, объект );
		}
		
		/// <summary>
		/// Устанавливает указанную связь в пустое значение
		/// </summary>
		/// <param name="имяСвязи">Имя связи</param>
		[Info( Language.RU, "Отключить (имя связи)", Key = "RemoveLink" )]
		public void Отключить( String имяСвязи )
		{
			RemoveLink( имяСвязи );
		}
		
		/// <summary>
		/// Переводит объект в режим редактирования, т.е. все изменения, сделанные в объекте, будут записаны в базу данных только после вызова функции Объект.ПрименитьИзменения. Если пользователь, редактирующий объект, не захочет записывать в базу данных его изменения, то ему нужно будет вызвать функцию Объект.ОтменитьИзменения
		/// </summary>
		[Info( Language.RU, Key = "BeginChanges" )]
		public void Изменить()
		{
			BeginChanges();
		}
		
		/// <summary>
		/// Переводит объект в режим редактирования, т.е. все изменения, сделанные в объекте, будут записаны в базу данных только после вызова функции Объект.ПрименитьИзменения. Если пользователь, редактирующий объект, не захочет записывать в базу данных его изменения, то ему нужно будет вызвать функцию Объект.ОтменитьИзменения
		/// </summary>
		[Info( Language.RU, Key = "BeginChangesKeepingSignatures" )]
		public void ИзменитьСохранивПодписи()
		{
			BeginChangesKeepingSignatures();
		}

		/// <summary>
		/// Переводит объект в режим редактирования, т.е. все изменения, сделанные в объекте, будут записаны в базу данных только после вызова функции Объект.ПрименитьИзменения. Если пользователь, редактирующий объект, не захочет записывать в базу данных его изменения, то ему нужно будет вызвать функцию Объект.ОтменитьИзменения. Тип объекта можно указать какой-либо другой (из доступных для данной группы параметров)
		/// </summary>
		/// <param name="тип">Тип объекта</param>
		[Info( Language.RU, "Изменить тип", Key = "BeginChangesClass" )]
		public void ИзменитьТип( String тип )
		{
			BeginChangesClass( тип );
		}
		
		/// <summary>
		/// Выполняет проверку объекта в БД. Если измененный объект используется в дженерик-макросах, то после выполнения операции объект будет автоматически проставлен в режим редактирования, при этом его рабочая версия будет хранить в себе последние внесенные изменения.
		/// </summary>
		/// <param name="комментарий">Комментарий к изменениям</param>
		/// <param name="показатьДиалогПодтверждения">Флаг, обозначающий, будет ли показан диалог подтверждения с комментарием</param>
		/// <param name="оставитьВРедактировании">Продолжать ли редактирование объекта после сохранения его в базе</param>
		[Info( Language.RU, "Применить изменения", Key = "CheckIn" )]
		public void ПрименитьИзменения( String комментарий, bool показатьДиалогПодтверждения = false, bool оставитьВРедактировании = false )
		{
			CheckIn( комментарий, показатьДиалогПодтверждения, оставитьВРедактировании );
		}
		
		/// <summary>
		/// Устанавливает пользователя-владельца
		/// </summary>
		/// <param name="пользователь">Пользователь, которому нужно задать</param>
		[Info( Language.RU, "Задать пользователя владельца", Key = "SetOwnerUser" )]
		public void ЗадатьПользователяВладельца( Объект пользователь )
		{
			SetOwnerObjectUser( пользователь );
		}
		
		/// <summary>
		/// Записывает в базу данных все изменения, сделанные в объекте
		/// </summary>
		[Info( Language.RU, Key = "Save" )]
		public void Сохранить()
		{
			Save();
		}
		
		/// <summary>
		/// Отменяет все изменения, сделанные в объекте
		/// </summary>
		/// <param name="отменитьИзмененияНаРабочемСтоле">Отменить изменения на рабочем столе</param>
		[Info( Language.RU, "Отменить изменения", Key = "CancelChanges" )]
		public void ОтменитьИзменения( bool отменитьИзмененияНаРабочемСтоле = false )
		{
			CancelChanges( отменитьИзмененияНаРабочемСтоле );
		}

		/// <summary>
		/// Создаёт и возвращает объект списка объектов (таблицы).
		/// </summary>
		/// <param name="имяСпискаОбъектов">Имя (Name) таблицы.</param>
		/// <param name="тип">Тип (Class) объекта</param>
		[Info( Language.RU, "Создать объект списка", Key = "CreateListObject" )]
		public Объект СоздатьОбъектСписка( String имяСпискаОбъектов, String тип )
		{
			return CreateListObject( имяСпискаОбъектов, тип, Объект.CreateInstance );
		}
		
		/// <summary>
		/// Создаёт и возвращает объект списка объектов (таблицы).
		/// </summary>
		/// <param name="имяСпискаОбъектов">Имя (Name) таблицы.</param>
		[Info( Language.RU, "Создать объект списка", Key = "CreateListObject" )]
		public Объект СоздатьОбъектСписка( String имяСпискаОбъектов )
		{
			return CreateListObject( имяСпискаОбъектов, String.Empty, Объект.CreateInstance );
		}

		/// <summary>
		/// Редактируется ли объект
		/// </summary>
		[Info( Language.RU, Key = "Changing" )]
		public Boolean Редактируется
		{
			get { return this.Changing; }
		}
		
		/// <summary>
		/// Добавлен ли объект (новый объект, который еще не сохранен)
		/// </summary>
		[Info( Language.RU, Key = "IsAdded" )]
		public Boolean Добавлен
		{
			get
			{
				return IsAdded;
			}
		}
		
		/// <summary>
		/// Удален ли объект
		/// </summary>
		[Info( Language.RU, Key = "IsDeleted" )]
		public Boolean Удален
		{
			get
			{
				return IsDeleted;
			}
		}
		
		/// <summary>
		/// Удаляет объект, сохраняя изменения в базе данных. Возвращает признак удачного выполнения этой операции
		/// </summary>
		[Info( Language.RU, Key = "Delete" )]
		public Boolean Удалить()
		{
			return Delete();
		}
		
		/// <summary>
		/// Создает новый экземпляр объекта, копию текущего. Копии всех дочерних объектов будут созданы автоматически. Если для редактирования копии объекта нужно подключить к нему родительский объект, то это нужно сделать не при помощи функции ДобавитьРодителя, а при помощи установки в копии объекта свойства РодительскийОбъект
		/// </summary>
		[Info( Language.RU, Key = "Copy" )]
		public Объект Копия()
		{
			// Same as Copy: the copy is placed under the current parent.
			return CreateCopy( null, РодительскийОбъект, Объект.CreateInstance );
		}
		
		/// <summary>
		/// Создает новый экземпляр объекта, копию текущего. Копии всех дочерних объектов будут созданы автоматически. Если для редактирования копии объекта нужно подключить к нему родительский объект, то это нужно сделать не при помощи функции ДобавитьРодителя, а при помощи установки в копии объекта свойства РодительскийОбъект
		/// </summary>
		/// <param name="тип">Тип объекта для создания копии (по умолчанию создается объект того же класса, что и оригинал)</param>
		/// <param name="родительскийОбъект">Родительский объект для установки копии объекта</param>
		/// <param name="пропущенныеПараметры">Неомбходимо скопировать все параметры кроме указанных. Укажите идентификаторы или имена параметров и подструктур, которые следует исключить</param>
		[Info( Language.RU, "Копия (имя типа, родительский объект, пропущенные параметры)", Key = "Copy" )]
		public Объект Копия( String тип, Объект родительскийОбъект = null, params String[] пропущенныеПараметры )
		{
			return CreateCopy( тип, родительскийОбъект, Объект.CreateInstance, пропущенныеПараметры );
		}
		
		/// <summary>
		/// Создает новый объект - копию текущего со всеми процедурами
		/// </summary>
		/// <param name="копируемыеСвязи">Входящие связи объекта, которые нужно ко
		/// 
		/// пировать. Укажите идентификаторы или имена связей.
		/// <para>По умолчанию имя родительской связи входит в список копируемых связей</para>
		/// </param>
		[Info( Language.RU, "Полная копия", Key = "FullCopy" )]
		public Объект ПолнаяКопия( params String[] копируемыеСвязи )
		{
			return CreateFullCopy( Объект.CreateInstance, копируемыеСвязи );
		}
		
		/// <summary>
		/// Подписи
		/// </summary>
		[Info( Language.RU, "Подписи", "Подписи[\"типПодписи\"]", Key = "Signatures" )]
		public Подписи Подписи
		{
			get
			{
				return new Подписи( this );
			}
		}

		/// <summary>
		/// Добавляет подпись определенного вида на объект от имени определенного пользователя
		/// </summary>
		/// <param name="типПодписи">Идентификатор типа подписи</param>
		/// <param name="пользователь">Идентификатор пользователя, от имени которого ставится подпись</param>
		[Info( Language.RU, "Добавить подпись", Key = "AddSignature" )]
		public Boolean ДобавитьПодпись( String типПодписи, Объект пользователь )
		{
			return AddSignatureObject( типПодписи, пользователь );
		}
		
		/// <summary>
		/// Устанавливает подпись определенного вида на объект
		/// </summary>
		/// <param name="типПодписи">Тип подписи</param>
		/// <param name="резолюция">Резолюция</param>
		[Info( Language.RU, "Подписать (тип подписи, резолюция)", Key = "SetSignature" )]
		public Boolean Подписать( String типПодписи, String резолюция )
		{
			return SetSignatureObject( типПодписи, null as RefObj, резолюция );
		}
		
		/// <summary>
		/// Устанавливает подпись определенного вида на объект
		/// </summary>
		/// <param name="типПодписи">Тип подписи</param>
		/// <param name="пользователь">Пользователь, от имени которого ставится подпись (или NULL, если нужно ставить подпись от имени текущего пользователя)</param>
		/// <param name="резолюция">Резолюция</param>
		[Info( Language.RU, "Подписать (тип подписи, пользователь, резолюция)", Key = "SetSignature" )]
		public Boolean Подписать( String типПодписи, Объект пользователь, String резолюция )
		{
			return SetSignatureObject( типПодписи, пользователь, резолюция );
		}
		
		/// <summary>
		/// Выполняет переход объекта в указанную стадию
		/// </summary>
		/// <param name="стадия">Стадия, в которую нужно перевести объект</param>
		/// <param name="игнорироватьСхемуПереходов">Игнорировать схему переходов</param>
		[Info( Language.RU, "Изменить стадию", Key = "ChangeStage" )]
		public Boolean ИзменитьСтадию( String стадия, Boolean игнорироватьСхемуПереходов = false )
		{
			return ChangeObjectStage( стадия, String.Empty, игнорироватьСхемуПереходов );
		}
		
		/// <summary>
		/// Выполняет переход объекта в указанную стадию
		/// </summary>
		/// <param name="стадия">Стадия, в которую нужно перевести объект</param>
		/// <param name="комментарий">Комментарий</param>
		/// <param name="игнорироватьСхемуПереходов">Игнорировать схему переходов</param>
		[Info( Language.RU, "Изменить стадию", Key = "ChangeStage" )]
		public Boolean ИзменитьСтадию( String стадия, String комментарий, Boolean игнорироватьСхемуПереходов = false )
		{
			return ChangeObjectStage( стадия, комментарий, игнорироватьСхемуПереходов );
		}
		
		/// <summary>
		/// Фиксирует событие, указанное объекту
		/// </summary>
		/// <param name="событие">Имя события</param>
		[Info( Language.RU, "Инициировать событие", Key = "RaiseEvent" )]
		public void ИнициироватьСобытие( String событие )
		{
			RaiseObjectEvent( событие );
		}
		
		/// <summary>
		/// Взят ли объект на редактирование
		/// </summary>
		[Info( Language.RU, "Взят на редактирование", Key = "IsCheckedOut" )]
		public Boolean ВзятНаРедактирование
		{
			get
			{
				return IsCheckedOut;
			}
		}
		
		/// <summary>
		/// Взят ли объект на редактирование текущим пользователем
		/// </summary>
		[Info( Language.RU, "Взят на редактирование текущим пользователем", Key = "IsCheckedOutByCurrentUser" )]
		public Boolean ВзятНаРедактированиеТекущимПользователем
		{
			get
			{
				return IsCheckedOutByCurrentUser;
			}
		}
		
		/// <summary>
		/// Объект для работы с доступами объекта
		/// </summary>
		[Info( Language.RU, "Объект для работы с доступами", Key = "Access" )]
		public AccessAccessor Доступ
		{
			get
			{
				return Access;
			}
		}
		
		/// <summary>
		/// Назначить доступ
		/// </summary>
		/// <param name="пользователь">Пользователь</param>
		/// <param name="доступ">Доступ</param>
		/// <param name="направлениеДоступа">Направление доступа</param>
		[Info( Language.RU, "Назначить доступ", Key = "SetAccess" )]
		[Obsolete("Используйте Доступ.Назначить")]
		public void НазначитьДоступ( Объект пользователь, String доступ, НаправлениеДоступа направлениеДоступа )
		{
			Доступ.Назначить( пользователь, доступ, направлениеДоступа );
		}
		
		/// <summary>
		/// Назначить доступ
		/// </summary>
		/// <param name="пользователь">Полное имя пользователя</param>
		/// <param name="доступ">Доступ</param>
		/// <param name="направлениеДоступа">Направление доступа</param>
		[Info( Language.RU, "Назначить доступ", Key = "SetAccess" )]
		[Obsolete("Используйте Доступ.Назначить")]
		public void НазначитьДоступ( String пользователь, String доступ, НаправлениеДоступа направлениеДоступа )
		{
			Доступ.Назначить( пользователь, доступ, направлениеДоступа );
		}
		
		/// <summary>
		/// Удалить доступ
		/// </summary>
		/// <param name="пользователь">Пользователь</param>
		/// <param name="доступ">Доступ</param>
		[Info( Language.RU, "Удалить доступ", Key = "DeleteAccess" )]
		[Obsolete("Используйте Доступ.Удалить")]
		public void УдалитьДоступ( Объект пользователь, String доступ )
		{
			Доступ.Удалить( пользователь, доступ );
		}
		
		/// <summary>
		/// Удалить доступ
		/// </summary>
		/// <param name="пользователь">Полное имя пользователя</param>
		/// <param name="доступ">Доступ</param>
		[Info( Language.RU, "Удалить доступ", Key = "DeleteAccess" )]
		[Obsolete("Используйте Доступ.Удалить")]
		public void УдалитьДоступ( String пользователь, String доступ )
		{
			// Calls the English Delete on the same access object as the other Russian overloads.
			Доступ.Delete( пользователь, доступ );
		}
		
		/// <summary>
		/// Удалить все доступы
		/// </summary>
		[Info( Language.RU, "Удалить все доступы", Key = "DeleteAllAccesses" )]
		[Obsolete( "Используйте Доступ.УдалитьВсе" )]
		public void УдалитьВсеДоступы()
		{
			Доступ.УдалитьВсе();
		}
		
		/// <summary>
		/// Гиперссылка в поле свойство
		/// </summary>
		[Info( Language.RU, "Ссылка на свойства", Key = "PropertyHyperlink" )]
		public String СсылкаНаСвойства
		{
			get
			{
				return PropertyHyperlink;
			}
		}
		
		/// <summary>
		/// Гиперссылка в поле гипермонтаж
		/// </summary>
		[Info( Language.RU, "Ссылка на запись", Key = "Hyperlink" )]
		public String СсылкаНаЗапись
		{
			get
			{
				return Hyperlink;
			}
		}
		
		#endregion // Русские члены

		#region IProxyValue Member

		object IProxyValue.GetRealValue()
		{
			return this.Object;
		}

		#endregion

		/// <summary>
		/// Builds a wrapper for a stored object, and for a null object as well. The hierarchy link
		/// is optional.
		/// </summary>
		protected internal delegate T CreateInstanceDelegate<T>( ReferenceObject @object, MacroContext context, ComplexHierarchyLink link = null )
			where T : ObjectAccessor;
	}
}
