using System;
using System.Collections;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.FilePreview.CADInteraction
{
	/// <summary>
	/// Обертка для <see cref="HashSet{T}"/> для передачи информации о свойствах.
	/// </summary>
	[Serializable]
	public class CADObjectPropertiesInfoCollection : ICollection<CADObjectPropertyInfo>, IEnumerable<CADObjectPropertyInfo>
	{
		/// <summary>
		/// Duplicates are decided by CADObjectPropertyInfo's own Equals and GetHashCode through the
		/// default comparer. Enumeration order is not guaranteed to follow insertion order.
		/// </summary>
		private readonly HashSet<CADObjectPropertyInfo> _collection = new HashSet<CADObjectPropertyInfo>();

		/// <summary>
		/// Добавляет информацию о свойстве объекта.
		/// </summary>
		/// <param name="item">Информация о свойстве.</param>
		/// <returns>
		/// Возвращает значение, указывающее было ли добавлено данное свойство.
		/// Если в коллекции уже присутствует данное свойство, вернет <see langword="false" />.
		/// </returns>
		public bool Add(CADObjectPropertyInfo item)
		{
			return _collection.Add(item);
		}

		/// <summary>
		/// ICollection requires a void Add, so a duplicate added through the interface is silently
		/// ignored. Direct callers get the bool result instead.
		/// </summary>
		void ICollection<CADObjectPropertyInfo>.Add(CADObjectPropertyInfo item)
		{
			Add(item);
		}
		/// <summary>
		/// Удаляет все элементы из коллекции.
		/// </summary>
		public void Clear()
		{
			_collection.Clear();
		}
		/// <summary>
		/// Проверяет содержится ли элемент в коллекции.
		/// </summary>
		/// <param name="item">Свойство для проверки.</param>
		/// <returns>Возвращает значение, указывающее содержится ли элемент в коллекции.</returns>
		public bool Contains(CADObjectPropertyInfo item)
		{
			return _collection.Contains(item);
		}
		/// <summary>
		/// Копирует элементы <see cref="CADObjectPropertiesInfoCollection"/> в <see cref="Array"/> 
		/// с указанным индексом.
		/// </summary>
		/// <param name="array">
		/// Одномерный массив <see cref="Array"/> с индексированием, начиная с нуля, 
		/// являющийся местом назначения для элементов, скопированных из <see cref="CADObjectPropertiesInfoCollection"/>. 
		/// У массива <see cref="Array"/> должна быть указана индексация, начиная с нуля.
		/// </param>
		/// <param name="arrayIndex">Отсчитываемый от нуля индекс в массиве <see cref="Array"/>, определяющий позицию, с которой начинается копирование.</param>
		public void CopyTo(CADObjectPropertyInfo[] array, int arrayIndex)
		{
			// HashSet.CopyTo throws if the array is null, if arrayIndex is negative, or if the
			// space from arrayIndex to the end of the array is smaller than Count.
			_collection.CopyTo(array, arrayIndex);
		}
		/// <summary>
		/// Количество элементов.
		/// </summary>
		public int Count
		{
			get { return _collection.Count; }
		}
		/// <summary>
		/// Определяет, является ли коллекция только для чтения.
		/// </summary>
		public bool IsReadOnly
		{
			// Add, Remove and Clear are always allowed, so callers must not treat the instance as
			// a snapshot.
			get { return false; }
		}
		/// <summary>
		/// Удаляет элемент из коллекции.
		/// </summary>
		/// <param name="item">Свойство для удаления.</param>
		/// <returns>Возвращает значение, указывающее был ли удален элемент из коллекции.</returns>
		public bool Remove(CADObjectPropertyInfo item)
		{
			return _collection.Remove(item);
		}
		/// <summary>
		/// Возвращает перечислитель, осуществляющий итерацию в коллекции <see cref="CADObjectPropertiesInfoCollection"/>.
		/// </summary>
		/// <returns>Объект <see cref="IEnumerator"/>, который можно использовать для итерации по коллекции <see cref="CADObjectPropertiesInfoCollection"/>.</returns>
		public IEnumerator<CADObjectPropertyInfo> GetEnumerator()
		{
			// Adding, removing or clearing while enumerating invalidates this enumerator, and the
			// next MoveNext throws InvalidOperationException.
			return _collection.GetEnumerator();
		}
		/// <summary>
		/// Возвращает перечислитель, перебирающий элементы коллекции.
		/// </summary>
		/// <returns>IEnumerator, который обеспечивает поддержку итерации по данной коллекции.</returns>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
