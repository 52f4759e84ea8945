using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Database
{
	/// <summary>
	/// Контекст построения запросов: именованные значения, которые при отсутствии ключа могут
	/// запрашиваться у родительского контекста (<see cref="CanGetParentValue"/>, <see cref="GetParentValue"/>).
	/// Словарь значений создается при первой записи.
	/// </summary>
	public abstract class Context<TKey, TValue>
	{
		/// <summary>
		/// Собственные значения контекста (null, пока ничего не записано).
		/// </summary>
		protected Dictionary<TKey, TValue> Items { get; private set; }

		/// <summary>
		/// Есть родительский контекст, у которого можно запросить значение.
		/// </summary>
		public virtual bool CanGetParentValue => false;

		/// <summary>
		/// В контексте нет собственных значений.
		/// </summary>
		public virtual bool IsEmpty => Items == null || Items.Count == 0;

		public int Count => Items?.Count ?? 0;

		public IEnumerable<TKey> Keys => Items?.Keys ?? (IEnumerable<TKey>)Array.Empty<TKey>();

		/// <summary>
		/// Собственное значение ключа, иначе значение родителя; без родителя отсутствующий ключ дает
		/// <see cref="KeyNotFoundException"/>. Запись всегда идет в собственные значения.
		/// </summary>
		public virtual TValue this[TKey key]
		{
			get
			{
				if (Items != null && Items.TryGetValue(key, out var value))
					return value;

				if (CanGetParentValue)
					return GetParentValue(key);

				throw new KeyNotFoundException(Convert.ToString(key));
			}
			set
			{
				CreateItemsIfNeeds(4);
				Items[key] = value;
			}
		}

		public virtual TValue GetParentValue(TKey key) => throw new InvalidOperationException("No parent context");

		public virtual bool ContainsKey(TKey key) => Items?.ContainsKey(key) == true;

		public virtual bool ContainsValue(TValue value) => Items?.ContainsValue(value) == true;

		public virtual bool TryGetValue(TKey key, out TValue value)
		{
			value = default;
			return Items?.TryGetValue(key, out value) == true;
		}

		/// <summary>
		/// Adds an own value; a key already among the own values gives <see cref="ArgumentException"/>.
		/// </summary>
		public virtual void Add(TKey key, TValue value)
		{
			CreateItemsIfNeeds(4);
			Items.Add(key, value);
		}

		public virtual bool Remove(TKey key) => Items?.Remove(key) == true;

		public virtual void Clear() => Items?.Clear();

		protected void CreateItemsIfNeeds(int capacity)
		{
			if (Items == null)
				Items = new Dictionary<TKey, TValue>(capacity);
		}
	}
}
