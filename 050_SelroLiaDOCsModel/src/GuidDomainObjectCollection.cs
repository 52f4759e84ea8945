using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model
{
	using SelroLia.DOCs.Model.Internal;

	/// <summary>
	/// Представляет список объектов <see cref="GuidDomainObject"/>.
	/// </summary>
	/// <typeparam name="T">Тип объектов в списке. Должен отвечать базовому классу для всех объектов в списке.</typeparam>
	public class GuidDomainObjectCollection<T> : DomainObjectCollection<T> where T : GuidDomainObject
	{
		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="connection">Соединение с сервером.</param>
		/// <param name="collection">Список объектов, заполняющих создаваемый список объектов.</param>
		public GuidDomainObjectCollection(ServerConnection connection, IEnumerable<T> collection) : base(collection)
		{
			// The connection is required, because Guid lookups go through its Guid-to-Id cache.
			Connection = connection ?? throw new ArgumentNullException(nameof(connection));
		}

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="connection">Соединение с сервером.</param>
		/// <param name="collection">Список объектов, заполняющих создаваемый список объектов.</param>
		public GuidDomainObjectCollection(ServerConnection connection, IDictionary<int, T> collection) : base(collection)
		{
			Connection = connection ?? throw new ArgumentNullException(nameof(connection));
		}

		/// <summary>
		/// Соединение с сервером.
		/// </summary>
		public ServerConnection Connection { get; }

		/// <summary>
		/// Поиск объекта по Guid.
		/// </summary>
		/// <param name="guid">Guid объекта.</param>
		/// <returns>Найденный объект. null - если объект не был найден.</returns>
		public new T Find(Guid guid)
		{
			// The cache is given the base Find as a fallback for Guids it has not mapped yet.
			return Connection.GuidToIdCache.Find(guid, this, Find);
		}

		/// <summary>
		/// Определяет индекс, по которому заданный объект находится в данном списке.
		/// </summary>
		/// <param name="guid">Guid объекта.</param>
		/// <returns>The index.</returns>
		public new int IndexOf(Guid guid)
		{
			// If the Guid has no cached Id, it searches by Guid instead. The Find call there may
			// also fill the cache.
			if (!Connection.GuidToIdCache.GetId(guid, out int id))
				return IndexOf(Find(guid));

			return IndexOf(id);
		}

		/// <summary>
		/// Возвращает признак того, содержится ли объект с указанным id в данном списке.
		/// </summary>
		/// <param name="guid">Guid объекта.</param>
		/// <returns>true - если объект с указанным guid содержится в данном списке, false - если не содержится.</returns>
		public new bool Contains(Guid guid)
		{
			// Uses the same cache-miss fallback as IndexOf.
			if (!Connection.GuidToIdCache.GetId(guid, out int id))
				return Contains(Find(guid));

			return Contains(id);
		}
	}

	/// <summary>
	/// Сравнивает два объекта <see cref="GuidDomainObject"/>.
	/// </summary>
	public class GuidDomainObjectComparer : IComparer<GuidDomainObject>, IEqualityComparer<GuidDomainObject>
	{
		/// <summary>
		/// Конструктор.
		/// </summary>
		public GuidDomainObjectComparer()
		{
		}

		/// <summary>
		/// Сравнивает два объекта фильтра.
		/// </summary>
		/// <returns>Меньше нуля - если x меньше y; 0 - если x равно y; больше нуля - если x больше y.</returns>
		public int Compare(GuidDomainObject x, GuidDomainObject y)
		{
			// Nulls sort after every non-null item, and two nulls compare as equal.
			if (x == null)
				return (y != null) ? 1 : 0;

			if (y == null)
				return -1;

			// Orders only by Guid and ignores Id.
			return x.Guid.CompareTo(y.Guid);
		}

		/// <summary>
		/// Сравнивает два объекта фильтра на равенство.
		/// </summary>
		/// <returns>true - если объекты равны; false - если объекты не равны.</returns>
		public bool Equals(GuidDomainObject x, GuidDomainObject y)
		{
			// Equality depends only on Guid, so it can disagree with GuidDomainObject.Equals,
			// which also checks Id.
			return Compare(x, y) == 0;
		}

		/// <summary>
		/// Вычисляет хэш-код для объекта.
		/// </summary>
		/// <param name="obj">Объект, для которого требуется вычислить хэш-код.</param>
		/// <returns>Хэш-код.</returns>
		public int GetHashCode(GuidDomainObject obj)
		{
			// Hashes by Guid, matching Equals above, which compares only by Guid.
			return obj.Guid.GetHashCode();
		}

		/// <inheritdoc cref="GuidDomainObjectComparer" />
		public static readonly GuidDomainObjectComparer Instance = new GuidDomainObjectComparer();
	}
}
