using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Представляет специальный справочник, объекты которого создаются плагином.
	/// </summary>
	/// <typeparam name="TObject">Тип объектов, которые должен создавать плагин. Необходимо, чтобы он был производным от <see cref="ReferenceObject"/>.</typeparam>
	public abstract class SpecialReference<TObject> : Reference, ISupportReferenceObjectInstanceCreator
		where TObject : ReferenceObject
	{
		private ReferenceObjectInstanceCreator _referenceObjectInstanceCreator;

		/// <summary>
		/// Создает объект справочника заданного класса.
		/// </summary>
		/// <param name="classObject">Класс создаваемого объекта.</param>
		/// <returns>Созданный объект справочника.</returns>
		protected abstract TObject CreateReferenceObjectForClass(ClassObject classObject);

		#region Конструктор

		/// <summary>
		/// Конструктор справочника.
		/// </summary>
		/// <param name="masterGroup">Структура параметров.</param>
		protected SpecialReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{
		}

		/// <summary>
		/// Uses the global connection; the constructors that take an explicit connection are the
		/// alternative.
		/// </summary>
		[Obsolete]
		protected SpecialReference(Guid referenceId)
			: this(GetDescription(ServerGateway.Connection, referenceId))
		{
		}

		[Obsolete]
		protected SpecialReference(Structure.SpecialReference reference)
			: this(GetDescription(ServerGateway.Connection, reference))
		{
		}

		protected SpecialReference(ServerConnection connection, Guid referenceId)
			: this(GetDescription(connection, referenceId))
		{
		}

		protected SpecialReference(ServerConnection connection, Structure.SpecialReference reference)
			: this(GetDescription(connection, reference))
		{
		}

		/// <summary>
		/// Write-only; the creator can be set but never read back through this interface.
		/// </summary>
		ReferenceObjectInstanceCreator ISupportReferenceObjectInstanceCreator.Creator
		{
			set => _referenceObjectInstanceCreator = value;
		}

		private static ParameterGroup GetDescription(ServerConnection connection, Structure.SpecialReference reference)
		{
			if (connection == null)
				throw new ArgumentNullException(nameof(connection));

			// Null connection is rejected first; a description not found in the catalog becomes
			// InvalidOperationException, so the constructor never receives a null group.
			var info = connection.ReferenceCatalog.Find(reference);

			if (info == null)
				throw new InvalidOperationException(String.Format(Strings.Messages.ReferenceNotFoundException, reference));

			return info.Description;
		}

		private static ParameterGroup GetDescription(ServerConnection connection, Guid referenceId)
		{
			if (connection == null)
				throw new ArgumentNullException(nameof(connection));

			// Same rule as above, keyed by identifier.
			var info = connection.ReferenceCatalog.Find(referenceId);

			if (info == null)
				throw new InvalidOperationException(String.Format(Strings.Messages.ReferenceNotFoundException, referenceId));

			return info.Description;
		}

		#endregion

		#region Свойства и методы

		/// <summary>
		/// Объекты справочника.
		/// </summary>
		new public ReferenceObjectCollection<TObject> Objects => (ReferenceObjectCollection<TObject>)base.Objects;

		/// <summary>
		/// Создает объект справочника с классом по умолчанию.
		/// </summary>
		/// <returns>Созданный объект справочника.</returns>
		new public TObject CreateReferenceObject()
		{
			// The "as" cast turns an object of a type not derived from TObject into null instead
			// of throwing, so callers must handle null here just as for a missing object.
			return base.CreateReferenceObject() as TObject;
		}

		/// <summary>
		/// Создает объект справочника с заданным классом.
		/// </summary>
		/// <param name="classObject">Класс создаваемого объекта.</param>
		/// <returns>Созданный объект справочника.</returns>
		new public TObject CreateReferenceObject(ClassObject classObject)
		{
			return base.CreateReferenceObject(classObject) as TObject;
		}

		/// <summary>
		/// Создает объект справочника с классом по умолчанию и задает родительский объект для созданного объекта.
		/// </summary>
		/// <param name="parentObject">Родительский объект.</param>
		/// <returns>Созданный объект справочника.</returns>
		new public TObject CreateReferenceObject(ReferenceObject parentObject)
		{
			return base.CreateReferenceObject(parentObject) as TObject;
		}

		/// <summary>
		/// Создает объект справочника с заданным классом и задает родительский объект для созданного объекта.
		/// </summary>
		/// <param name="parentObject">Родительский объект.</param>
		/// <param name="classObject">Класс создаваемого объекта.</param>
		/// <returns>Созданный объект справочника.</returns>
		new public TObject CreateReferenceObject(ReferenceObject parentObject, ClassObject classObject)
		{
			return base.CreateReferenceObject(parentObject, classObject) as TObject;
		}

		[Obsolete("Use CreateRevisionsContainer(ReferenceObject parentObject, ClassObject classObject, ReferenceObject sourceObject) instead")]
		new public TObject CreateRevisionsContainer(ReferenceObject parentObject, ClassObject classObject, Guid revisionsContainerGuid)
		{
			return base.CreateRevisionsContainer(parentObject, classObject, revisionsContainerGuid) as TObject;
		}

		new public TObject CreateRevisionsContainer(ReferenceObject parentObject, ClassObject classObject, ReferenceObject sourceObject)
		{
			return base.CreateRevisionsContainer(parentObject, classObject, sourceObject) as TObject;
		}

		protected internal sealed override ReferenceObject CreateInstanceOfReferenceObject(ClassObject classObject)
		{
			// The creator assigned through ISupportReferenceObjectInstanceCreator takes
			// precedence; CreateReferenceObjectForClass runs when no creator is set or when the
			// creator returns null. The method is sealed so derived references cannot bypass the
			// creator.
			return _referenceObjectInstanceCreator?.CreateInstanceOfReferenceObject(this, classObject, ParameterGroup.Guid) ?? CreateReferenceObjectForClass(classObject);
		}

		internal override ComplexHierarchyLink CreateInstanceOfComplexHierarchyLink()
		{
			// A derived class may supply its own hierarchy link; returning null falls back to the
			// base link.
			var complexHierarchyLink = CreateComplexHierarchyLink();

			if (complexHierarchyLink != null)
				return complexHierarchyLink;

			return base.CreateInstanceOfComplexHierarchyLink();
		}

		internal override void ValidateReferenceObjectType(Type type)
		{
			// Checks assignability rather than exact type, so subclasses of TObject are accepted.
			// The type name is put into the error message.
			if (!typeof(TObject).IsAssignableFrom(type))
				throw new InvalidOperationException(String.Format(Strings.Messages.SpecialReferenceDoesNotSupportObjectClassError, Name, type.Name));
		}

		internal override void ValidateReferenceObjectType(ReferenceObject referenceObject)
		{
			if (referenceObject is TObject)
				return;

			// Here the object itself is checked. A null argument fails the "is" test and then
			// throws NullReferenceException when GetType is called.
			throw new InvalidOperationException(String.Format(Strings.Messages.SpecialReferenceDoesNotSupportObjectClassError, Name, referenceObject.GetType().Name));
		}

		/// <summary>
		/// The collection is created with the element type TObject, so the cast in Objects succeeds
		/// only for collections built here.
		/// </summary>
		internal override ReferenceObjectCollection CreateReferenceObjectCollection(ObjectLoaderBase loader)
		{
			return new ReferenceObjectCollection<TObject>(loader);
		}

		internal override Type GetReferenceObjectType()
		{
			return typeof(TObject);
		}

		/// <summary>
		/// При переопределении в производном классе возвращает компаратор, который будет использован для сортировки объектов справочника после создания объекта справочника в памяти.
		/// </summary>
		/// <returns>Компаратор, который будет использован для сортировки объктов справочника после их создания в памяти.</returns>
		public virtual IComparer<TObject> GetAfterLoadSortComparer()
		{
			// Null means no sorting after load.
			return null;
		}

		/// <summary>
		/// При переопределении в производном классе возвращает объект, соответствующий специальным иерархическим связям.
		/// </summary>
		/// <returns>Объект, соответствующий специальным иерархическим связям.</returns>
		protected virtual ComplexHierarchyLink CreateComplexHierarchyLink()
		{
			return null;
		}

		/// <summary>
		/// Находит объект по его системному номеру.
		/// </summary>
		/// <param name="objectId">Системный номер искомого объекта справочника.</param>
		/// <returns>
		/// Найденный объект справочника или <code>null</code> в случае, когда объект не найден.
		/// </returns>
		new public TObject Find(int objectId)
		{
			return base.Find(objectId) as TObject;
		}

		/// <summary>
		/// Асинхронно находит объект по его системному номеру.
		/// </summary>
		/// <param name="objectId">Системный номер искомого объекта справочника.</param>
		/// <param name="token">Токен отмены.</param>
		/// <returns>Задача, по завершению которой можно получить найденный объект справочника.</returns>
		new public async ValueTask<TObject> FindAsync(int objectId, CancellationToken token = default)
		{
			// ConfigureAwait(false) keeps the continuation off the captured context, so callers
			// that block on the result do not deadlock on a UI context. A result that is not a
			// TObject becomes null.
			return await base.FindAsync(objectId, token).ConfigureAwait(false) as TObject;
		}

		/// <summary>
		/// Находит объект по его системному номеру.
		/// </summary>
		/// <param name="objectId">Системный номер искомого объекта справочника.</param>
		/// <param name="ignoreLinks">
		///     Если true, связи объекта не будут заполнены.
		///     Рекомендуется установить этот флаг true, когда нет необходимости в загрузке связей объекта,
		///     так как это позволит значительно быстрее загрузить объект.
		/// </param>
		/// <returns>
		/// Найденный объект справочника или <code>null</code> в случае, когда объект не найден.
		/// </returns>
		new public TObject Find(int objectId, bool ignoreLinks)
		{
			return base.Find(objectId, ignoreLinks) as TObject;
		}

		/// <summary>
		/// Асинхронно находит объект по его системному номеру.
		/// </summary>
		/// <param name="objectId">Системный номер искомого объекта справочника.</param>
		/// <param name="ignoreLinks">
		///     Если true, связи объекта не будут заполнены.
		///     Рекомендуется установить этот флаг true, когда нет необходимости в загрузке связей объекта,
		///     так как это позволит значительно быстрее загрузить объект.
		/// </param>
		/// <param name="token">Токен отмены.</param>
		/// <returns>Задача, по завершению которой можно получить найденный объект справочника.</returns>
		new public async ValueTask<TObject> FindAsync(int objectId, bool ignoreLinks, CancellationToken token = default)
		{
			return await base.FindAsync(objectId, ignoreLinks, token).ConfigureAwait(false) as TObject;
		}

		/// <summary>
		/// Находит объект по его глобальному уникальному идентифиатору.
		/// </summary>
		/// <param name="objectGuid">Глобальный уникальный идентификатор искомого объекта справочника.</param>
		/// <returns>
		/// Найденный объект справочника или <code>null</code> в случае, когда объект не найден.
		/// </returns>
		new public TObject Find(Guid objectGuid)
		{
			return base.Find(objectGuid) as TObject;
		}

		/// <summary>
		/// Асинхронно находит объект по его глобальному уникальному идентифиатору.
		/// </summary>
		/// <param name="objectGuid">Глобальный уникальный идентификатор искомого объекта справочника.</param>
		/// <param name="token">Токен отмены.</param>
		/// <returns>Задача, по завершению которой можно получить найденный объект справочника.</returns>
		new public async ValueTask<TObject> FindAsync(Guid objectGuid, CancellationToken token = default)
		{
			return await base.FindAsync(objectGuid, token).ConfigureAwait(false) as TObject;
		}

		/// <summary>
		/// Находит объект, значение указанного параметра которого удовлетворяет заданному условию.
		/// </summary>
		/// <param name="parameter">Параметр, по которому выполняется поиск.</param>
		/// <param name="op">Оператор сравнения.</param>
		/// <param name="value">Значение, с которым сравнивается значение указанного параметра.</param>
		/// <returns>
		/// Найденный объект справочника или <code>null</code> в случае, когда объект не найден.
		/// </returns>
		new public TObject FindOne(ParameterInfo parameter, Model.Search.ComparisonOperator op, object value)
		{
			return base.FindOne(parameter, op, value) as TObject;
		}

		/// <summary>
		/// Асинхронно находит объект, значение указанного параметра которого удовлетворяет заданному условию.
		/// </summary>
		/// <param name="parameter">Параметр, по которому выполняется поиск.</param>
		/// <param name="op">Оператор сравнения.</param>
		/// <param name="value">Значение, с которым сравнивается значение указанного параметра.</param>
		/// <param name="token">Токен отмены.</param>
		/// <returns>Задача, по завершению которой можно получить найденный объект справочника.</returns>
		new public async ValueTask<TObject> FindOneAsync(ParameterInfo parameter, Model.Search.ComparisonOperator op, object value, CancellationToken token = default)
		{
			return await base.FindOneAsync(parameter, op, value, token).ConfigureAwait(false) as TObject;
		}

		/// <summary>
		/// Находит объект, в котором значение атрибута "Идентифицирующий параметр" равно значению указанного параметра.
		/// </summary>
		/// <param name="parameter">Параметр, по которому выполняется поиск.</param>
		/// <param name="value">Значение, с которым сравнивается значение указанного параметра.</param>
		/// <returns>
		/// Найденный объект справочника или <code>null</code> в случае, когда объект не найден.
		/// </returns>
		new public TObject FindOne(ParameterInfo parameter, object value)
		{
			return base.FindOne(parameter, value) as TObject;
		}

		/// <summary>
		/// Асинхронно находит объект, в котором значение атрибута "Идентифицирующий параметр" равно значению указанного параметра.
		/// </summary>
		/// <param name="parameter">Параметр, по которому выполняется поиск.</param>
		/// <param name="value">Значение, с которым сравнивается значение указанного параметра.</param>
		/// <param name="token">Токен отмены.</param>
		/// <returns>Задача, по завершению которой можно получить найденный объект справочника.</returns>
		new public async ValueTask<TObject> FindOneAsync(ParameterInfo parameter, object value, CancellationToken token = default)
		{
			return await base.FindOneAsync(parameter, value, token).ConfigureAwait(false) as TObject;
		}

		/// <summary>
		/// Находит объект, значение параметра "Идентифицирующий параметр" которого удовлетворяет заданному условию.
		/// </summary>
		/// <param name="uniqueValue">Значение, с которым сравнивается значение параметра "Идентифицирующий параметр".</param>
		/// <returns>
		/// Найденный объект справочника или <code>null</code> в случае, когда объект не найден.
		/// </returns>
		public virtual TObject Find(string uniqueValue)
		{
			// Lookup by the unique value has no base implementation here; a derived reference must
			// override this to support it.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Sealed so that the base lookup by unique value always goes through the overridable
		/// Find(string); without an override it throws NotSupportedException.
		/// </summary>
		internal sealed override ReferenceObject FindCore(string uniqueValue)
		{
			return Find(uniqueValue);
		}

		/// <summary>
		/// Асинхронно находит объект, значение параметра "Идентифицирующий параметр" которого удовлетворяет заданному условию.
		/// </summary>
		/// <param name="uniqueValue">Значение, с которым сравнивается значение параметра "Идентифицирующий параметр".</param>
		/// <param name="token">Токен отмены.</param>
		/// <returns>Задача, по завершению которой можно получить найденный объект справочника.</returns>
		public virtual ValueTask<TObject> FindAsync(string uniqueValue, CancellationToken token = default)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Awaits and returns the derived FindAsync result, so a derived class that does not
		/// override FindAsync(string) makes this throw NotSupportedException as well.
		/// </summary>
		internal sealed override async ValueTask<ReferenceObject> FindCoreAsync(string uniqueValue, CancellationToken token = default)
		{
			return await FindAsync(uniqueValue, token).ConfigureAwait(false);
		}

		/// <summary>
		/// Находит объект, значение указанного параметра которого равно указанному значению.
		/// </summary>
		/// <param name="parameterGuid">Глобальный уникальный идентификатор параметра, по которому выполняется поиск.</param>
		/// <param name="value">Значение, которому должен соответствовать объект справочника.</param>
		/// <returns>
		/// Найденный объект справочника или <code>null</code> в случае, когда объект не найден.
		/// </returns>
		new public TObject FindOne(Guid parameterGuid, object value)
		{
			return base.FindOne(parameterGuid, value) as TObject;
		}

		/// <summary>
		/// Асинхронно находит объект, значение указанного параметра которого равно указанному значению.
		/// </summary>
		/// <param name="parameterGuid">Глобальный уникальный идентификатор параметра, по которому выполняется поиск.</param>
		/// <param name="value">Значение, которому должен соответствовать объект справочника.</param>
		/// <param name="token">Токен отмены.</param>
		/// <returns>Задача, по завершению которой можно получить найденный объект справочника.</returns>
		new public async ValueTask<TObject> FindOneAsync(Guid parameterGuid, object value, CancellationToken token = default)
		{
			return await base.FindOneAsync(parameterGuid, value, token).ConfigureAwait(false) as TObject;
		}

		/// <summary>
		/// Находит объект, который удовлетворяет заданным условиям.
		/// </summary>
		/// <param name="filter">Условия, которые должен удовлетворять искомый объект.</param>
		/// <param name="formulaContext">Настройки среды, в которой выполнялись внешние формулы, использованные в условиях. Если формулы не использовались, параметр можно опустить или задать значение <code>null</code>.</param>
		/// <returns>
		/// Найденный объект справочника или <code>null</code> в случае, когда объект не найден.
		/// </returns>
		new public TObject FindOne(Model.Search.Filter filter, Model.Macros.MacroContext formulaContext = null)
		{
			return base.FindOne(filter, formulaContext) as TObject;
		}

		/// <summary>
		/// Асинхронно находит объект, который удовлетворяет заданным условиям.
		/// </summary>
		/// <param name="filter">Условия, которые должен удовлетворять искомый объект.</param>
		/// <param name="formulaContext">Настройки среды, в которой выполнялись внешние формулы, использованные в условиях.</param>
		/// <param name="token">Токен отмены.</param>
		/// <returns>Задача, по завершению которой можно получить найденный объект справочника.</returns>
		new public async ValueTask<TObject> FindOneAsync(Model.Search.Filter filter, Model.Macros.MacroContext formulaContext = null, CancellationToken token = default)
		{
			return await base.FindOneAsync(filter, formulaContext, token).ConfigureAwait(false) as TObject;
		}

		#endregion
	}
}
