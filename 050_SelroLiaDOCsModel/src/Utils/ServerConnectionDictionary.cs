using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Model.Utils
{
	/// <summary>
	/// Словарь, с ключами, привязанными к ServerConnection.
	/// </summary>
	/// <typeparam name="T">Тип элементов словаря.</typeparam>
	public sealed class ServerConnectionDictionary<T> : IDictionary<ServerConnection, T>
	{
		/// <summary>
		/// The lock below makes compound steps such as check-then-add atomic, which the concurrent
		/// dictionary alone would not.
		/// </summary>
		private readonly ConcurrentDictionary<ServerConnection, T> _dictionary = new ConcurrentDictionary<ServerConnection, T>();
		private readonly object _sync = new object();

		private void RemoveClosedConnection()
		{
			lock (_sync)
			{
				// Keys are copied to a list first so removal does not run against the live key
				// collection being walked.
				_dictionary.Keys.ToList().ForEach(connection =>
				{
					if (!connection.IsConnected)
					{
						_dictionary.TryRemove(connection, out _);
					}
				});
			}
		}
		
		/// <summary>
		/// Возвращает значение для соединения <paramref name="connection"/>.
		/// </summary>
		/// <param name="connection"><see cref="ServerConnection"/> - соединение с сервером, по которому осуществляется доступ к значению</param>
		/// <returns>Значение свойства.</returns>
		public T Get(ServerConnection connection)
		{
			// A null connection gives default(T) rather than an exception, and closed connections
			// are not pruned here.
			return connection != null && _dictionary.TryGetValue(connection, out var val) ? val : default;
		}

		/// <summary>
		/// Предоставляет значение соединения, добавляя его при необходимости.
		/// Поведение метода атомарно и потокобезопасно.
		/// </summary>
		/// <param name="connection"><see cref="ServerConnection"/> - соединение с сервером</param>
		/// <param name="valueFactory"><see cref="Func{T}"/> - генератор значения, если свойство отсутствует в коллекции</param>
		/// <returns>Текущее значение свойства в указанном соединении или новое, если оно отсутствует.</returns>
		public T GetOrAdd(ServerConnection connection, Func<T> valueFactory)
		{
			// A null connection returns default without calling the factory; the check comes
			// before the factory null check.
			if (connection == null)
			{
				return default;
			}

			if (valueFactory == null)
			{
				throw new ArgumentNullException("valueGenerator");
			}

			lock (_sync)
			{
				if (_dictionary.TryGetValue(connection, out T val))
				{
					return val;
				}

				// The factory runs inside the lock, so it is called at most once per missing key,
				// but it must not reenter this dictionary from another thread.
				val = valueFactory.Invoke();

				return _dictionary.TryAdd(connection, val) ? val : default;
			}
		}

		/// <summary>
		/// Добавляет значение для заданного соединения.
		/// </summary>
		/// <param name="connection"><see cref="ServerConnection"/> - соединение с сервером</param>
		/// <param name="value">Значение свойства.</param>
		public void Add(ServerConnection connection, T value)
		{
			if (connection == null)
			{
				return;
			}

			lock (_sync)
			{
				// This call overwrites an existing value, while the explicit ICollection Add keeps
				// the first value.
				_dictionary.AddOrUpdate(connection, value, (c, v) => value);
			}
		}

		/// <summary>
		/// Возвращает значение, определяющее наличие указанного соединения.
		/// </summary>
		/// <param name="connection"><see cref="ServerConnection"/> - соединение с сервером, элементы которого ищутся в словаре</param>
		/// <returns>true - если указанное соединение содержится в словаре; в противном случае — <see langword="false"/>.</returns>
		public bool ContainsKey(ServerConnection connection)
		{
			return connection != null && _dictionary.ContainsKey(connection);
		}

		/// <summary>
		/// Получает <see cref="ICollection{T}"/>, содержащий ключи словаря <see cref="_dictionary"/> .
		/// </summary>
		public ICollection<ServerConnection> Keys
		{
			get
			{
				// Pruning runs before each read, so a key whose connection has closed disappears
				// from the returned collection.
				RemoveClosedConnection();
				return _dictionary.Keys;
			}
		}

		/// <summary>
		/// Предоставляет значения, связанные с <see cref="ServerConnection"/> указанным ключом.
		/// </summary>
		/// <param name="connection">Ключ словаря</param>
		/// <returns>Значение для заданного ключа</returns>
		public T this[ServerConnection connection]
		{
			get
			{
				RemoveClosedConnection();
				return _dictionary[connection];
			}
			set
			{
				// Assigning null is silently ignored, so it cannot be used to clear an entry; use
				// Remove instead.
				if (value == null)
				{
					return;
				}

				if (_dictionary.ContainsKey(connection))
				{
					lock (_sync)
					{
						_dictionary[connection] = value;
					}
				}
				else
				{
					Add(connection, value);
				}
			}
		}

		/// <summary>
		/// Удаляет значения ключа <see cref="ServerConnection"/> из словаря.
		/// </summary>
		/// <param name="connection"><see cref="ServerConnection"/> - соединение с сервером, значение которого требуется удалить</param>
		/// <returns><see langword="true"/>, если элемент был удален; в противном случае <see langword="false"/>. Этот метод также возвращает <see langword="false"/>, если ключ не был найден в исходном словаре.</returns>
		public bool Remove(ServerConnection connection)
		{
			if (connection == null)
			{
				return false;
			}

			lock (_sync)
			{
				return _dictionary.TryRemove(connection, out _);
			}
		}

		/// <summary>
		/// Пытается возвратить значение с заданным ключом из определенного <see cref="IDictionary{ServerConnection, T}"/>.
		/// </summary>
		/// <param name="connection">The key of the value to get.</param>
		/// <param name="value">When this method returns, contains the object from
		/// the <see cref="IDictionary{ServerConnection, T}"/> that has the specified key, or the default value of the type if the operation failed.</param>
		/// <returns>true - если объект, который реализует <see cref="IDictionary{ServerConnection, T}"/>, содержит элемент указанного ключа; в противном случае — <see langword="false"/>.</returns>
		public bool TryGetValue(ServerConnection connection, out T value)
		{
			// A null connection is passed straight to the concurrent dictionary here, unlike Get,
			// which guards against it.
			RemoveClosedConnection();
			return _dictionary.TryGetValue(connection, out value);
		}

		/// <summary>
		/// Предоставляет <see cref="ICollection{T}"/>, содержащий значения словаря <see cref="_dictionary"/>.
		/// </summary>
		public ICollection<T> Values
		{
			get
			{
				RemoveClosedConnection();
				return _dictionary.Values;
			}
		}

		/// <summary>
		/// TryAdd keeps an existing value, and a null key is silently ignored.
		/// </summary>
		void ICollection<KeyValuePair<ServerConnection, T>>.Add(KeyValuePair<ServerConnection, T> item)
		{
			if (item.Key == null)
			{
				return;
			}

			lock (_sync)
			{
				_dictionary.TryAdd(item.Key, item.Value);
			}
		}

		/// <summary>
		/// Удаляет все ключи и значения из <see cref="T:ServerConnectionDictionary"/>.
		/// </summary>
		public void Clear()
		{
			lock (_sync)
			{
				_dictionary.Clear();
			}
		}

		/// <summary>
		/// Определяет, содержится ли пара ключ-значение со значением <paramref name="item"/> в словаре.
		/// </summary>
		/// <param name="item">Сочетание ключа и значения, которое требуется найти в словаре</param>
		/// <returns><see langword="true"/>, если <paramref name="item"/> содержится в словаре, в противном случае — <see langword="false"/>.</returns>
		bool ICollection<KeyValuePair<ServerConnection, T>>.Contains(KeyValuePair<ServerConnection, T> item)
		{
			RemoveClosedConnection();
			return _dictionary.Contains(item);
		}

		/// <summary>
		/// Не поддерживается.
		/// </summary>
		/// <param name="array">Массив-приемник</param>
		/// <param name="arrayIndex">Индекс в массиве <paramref name="array"/>, с которого начинается копирование</param>
		void ICollection<KeyValuePair<ServerConnection, T>>.CopyTo(KeyValuePair<ServerConnection, T>[] array, int arrayIndex)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Получает количество элементов, содержащихся <see cref="T:ServerConnectionDictionary"/>.
		/// </summary>
		public int Count
		{
			get
			{
				RemoveClosedConnection();
				return _dictionary.Count;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="T:ServerConnectionDictionary"/> is read-only. This property will
		/// always return <see langword="false"/>.
		/// </summary>
		public bool IsReadOnly => false;

		/// <summary>
		/// Only the key is matched; the entry is removed even if its value differs from item.Value.
		/// </summary>
		bool ICollection<KeyValuePair<ServerConnection, T>>.Remove(KeyValuePair<ServerConnection, T> item)
		{
			if (item.Key == null)
			{
				return false;
			}

			lock (_sync)
			{
				return _dictionary.TryRemove(item.Key, out _);
			}
		}

		/// <summary>
		/// Возвращает перечислитель, который перебирает <see cref="T:ServerConnectionDictionary"/>.
		/// </summary>
		/// <returns>Перечислитель по <see cref="T:ServerConnectionDictionary"/>.</returns>
		public IEnumerator<KeyValuePair<ServerConnection, T>> GetEnumerator()
		{
			RemoveClosedConnection();
			return _dictionary.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			RemoveClosedConnection();
			return GetEnumerator();
		}
	}
}
