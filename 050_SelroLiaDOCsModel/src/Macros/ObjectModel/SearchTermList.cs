using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	/// <summary>
	/// Список условий поиска
	/// </summary>
	/// <typeparam name="T">Тип</typeparam>
	public abstract class SearchTermList<T> : IList<T> where T : SearchTerm
	{
		/// <summary>
		/// The list is created lazily, so a list built with the parameterless constructor reports
		/// Count 0 instead of failing.
		/// </summary>
		private List<T> _terms;

		/// <summary>
		/// Initializes a new instance of the <see cref="SearchTermList{T}"/> class.
		/// </summary>
		protected SearchTermList()
		{
		}

		/// <summary>
		/// Every member goes through this property, so none of them ever sees a null list.
		/// </summary>
		private List<T> Terms => _terms ?? (_terms = new List<T>());

		/// <summary>
		/// Получает или задает значение элемента по указанному индексу.
		/// </summary>
		/// <param name="index">Индекс</param>
		/// <returns>Элемент, указанный по заданному индексу</returns>
		public T this[int index]
		{
			get => Terms[index];
			set => Terms[index] = value;
		}

		/// <summary>
		/// Возвращает количество элементов в коллекции.
		/// </summary>
		public int Count => Terms.Count;

		/// <summary>
		/// Получает значение, показывающее, доступна ли коллекция только для чтения.
		/// </summary>
		public bool IsReadOnly => false;

		/// <summary>
		/// Добавляет элемент в коллекцию.
		/// </summary>
		/// <param name="item">Добавляемый объект</param>
		public void Add(T item)
		{
			Terms.Add(item);
		}

		/// <summary>
		/// Удаляет все элементы из коллекции.
		/// </summary>
		public void Clear()
		{
			Terms.Clear();
		}

		/// <summary>
		/// Определяет, есть ли конкретный элемент в коллекции.
		/// </summary>
		/// <param name="item">Объект, который требуется проверить</param>
		/// <returns>
		/// <c>true</c>, если элемент <paramref name="item"/> найден в коллекции; в противном случае — <c>false</c>.
		/// </returns>
		public bool Contains(T item)
		{
			return Terms.Contains(item);
		}

		/// <summary>
		/// Выполняет копирование элементов коллекции в массив, начиная с указанного индекса массива.
		/// </summary>
		/// <param name="array">
		/// Массив, в который копируются элементы из коллекции. Для массива должна быть задана размерность, равная 1, с индексацией, начинающейся с нуля.
		/// </param>
		/// <param name="arrayIndex">Индекс в <paramref name="array"/>, с которого начинается копирование.</param>
		public void CopyTo(T[] array, int arrayIndex)
		{
			Terms.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Возвращает перечислитель, выполняющий итерацию в коллекции.
		/// </summary>
		/// <returns>
		/// Объект <see cref="T:System.Collections.Generic.IEnumerator`1"/>, который можно использовать для итерации коллекции.
		/// </returns>
		public IEnumerator<T> GetEnumerator()
		{
			return Terms.GetEnumerator();
		}

		/// <summary>
		/// Определяет индекс заданного элемента.
		/// </summary>
		/// <param name="item">Объект, который требуется найти в коллекции</param>
		/// <returns>
		/// Индекс элемента <paramref name="item"/>, если элемент найден в коллекции; в противном случае — -1.
		/// </returns>
		public int IndexOf(T item)
		{
			return Terms.IndexOf(item);
		}

		/// <summary>
		/// Вставляет элемент в коллекцию по заданному индексу.
		/// </summary>
		/// <param name="index">Отсчитываемый от нуля индекс, с которого необходимо вставить объект <paramref name="item"/></param>
		/// <param name="item">Вставляемый объект</param>
		public void Insert(int index, T item)
		{
			Terms.Insert(index, item);
		}

		/// <summary>
		/// Удаляет первый вхождение определенного объекта из коллекции.
		/// </summary>
		/// <param name="item">Объект, который необходимо удалить из коллекции</param>
		/// <returns>
		/// Значение true, если объект <paramref name="item"/> успешно удален из коллекции; в противном случае — значение false. Этот метод также возвращает значение false, если объект <paramref name="item"/> не найден в исходной коллекции.
		/// </returns>
		public bool Remove(T item)
		{
			return Terms.Remove(item);
		}

		/// <summary>
		/// Удаляет элемент коллекции, находящийся по указанному индексу.
		/// </summary>
		/// <param name="index">Отсчитываемый от нуля индекс удаляемого элемента</param>
		public void RemoveAt(int index)
		{
			Terms.RemoveAt(index);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Преобразует объект <see cref="SearchTermList{T}"/> в <see cref="Filter"/>
		/// </summary>
		/// <param name="reference">Метаинформация</param>
		public Filter ToFilter(ReferenceInfo reference)
		{
			var filter = new Filter(reference);
			foreach (var term in this)
			{
				// Any conversion failure in a term, such as an unknown path or an invalid value,
				// propagates out of this method.
				filter.Terms.Add(term.ToReferenceObjectTerm(reference));
			}
			return filter;
		}

		internal void Initialize(IEnumerable<T> terms)
		{
			// The input is copied, so later changes to the caller's collection do not affect this
			// list. Null gives an empty list.
			_terms = terms?.ToList() ?? new List<T>();
		}

		/// <summary>
		/// Shared by the implicit conversions. Null entries are dropped, and null input gives an
		/// empty list rather than null.
		/// </summary>
		protected static TList GetSearchTermList<TList>(ICollection<T> terms) where TList : SearchTermList<T>, new()
		{
			var termList = new TList();
			if (terms == null)
				return termList;

			// For example, {a, null, b} becomes a two-element list holding a and b.
			var termsList = terms.Where(t => t != null).ToList();
			if (termsList.Count == 0)
				return termList;

			termList.Initialize(termsList);
			return termList;
		}
	}
}
