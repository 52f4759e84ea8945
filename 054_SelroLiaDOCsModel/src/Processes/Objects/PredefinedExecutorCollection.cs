using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Processes.Objects
{
	/// <summary>
	/// Представляет коллекцию, содержащую назначенных по умолчанию пользователей для состояния процедуры.
	/// </summary>
	public class PredefinedExecutorCollection : ICollection<PredefinedExecutorItem>
	{
		#region Свойства

		private HashSet<PredefinedExecutorItem> _hash;

		/// <summary>
		/// Created lazily on first access.
		/// </summary>
		private HashSet<PredefinedExecutorItem> Hash => _hash ?? (_hash = new HashSet<PredefinedExecutorItem>());

		#endregion

		#region Методы

		#region ICollection<PredefinedExecutorItem> Members

		/// <summary>
		/// Устанавливает или получает пользователя по умолчанию для указанного состояния процедуры (<see cref="StateObject"/>).
		/// </summary>
		/// <param name="state"> Состояние процедуры. </param>
		public UserReferenceObject this[StateObject state]
		{
			// Reading an unknown state adds an item with no executor as a side effect.
			get
			{
				var h = GetExecutorItem(state);
				return h.Executor;
			}
			set
			{
				var h = GetExecutorItem(state);
				h.Executor = value;
			}
		}

		/// <summary>
		/// Добавляет элемент в коллекцию.
		/// </summary>
		/// <param name="item"> Объект <see cref="PredefinedExecutorItem"/>, который требуется добавить в коллекцию. </param>
		/// <exception cref="ArgumentNullException"> <paramref name="item"/> имеет значение <see langword="null"/>. </exception>
		public void Add(PredefinedExecutorItem item)
		{
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

			// Items are keyed by state: adding an item for a state already present overwrites that
			// item's executor instead of adding a duplicate.
			if (!Hash.Add(item))
				this[item.State] = item.Executor;
		}

		/// <summary>
		/// Добавляет элемент в коллекцию.
		/// </summary>
		/// <param name="state"> Состояние процедуры. </param>
		/// <param name="executor"> Пользователь, который будет назначен для данного состояния процедуры по умолчанию. </param>
		public void Add(StateObject state, UserReferenceObject executor)
		{
			Add(new PredefinedExecutorItem { State = state, Executor = executor });
		}

		/// <summary>
		/// Удаляет все элементы из коллекции.
		/// </summary>
		public void Clear()
		{
			Hash.Clear();
		}

		/// <summary>
		/// Определяет, содержит ли коллекция указанное значение.
		/// </summary>
		/// <param name="item"> Объект <see cref="PredefinedExecutorItem"/>, который требуется найти в коллекции. </param>
		/// <returns> <see langword="true"/>, если <paramref name="item"/> найден в коллекции, в противном случае — <see langword="false"/>. </returns>
		public Boolean Contains(PredefinedExecutorItem item)
		{
			return Hash.Contains(item);
		}

		/// <summary>
		/// Копирует элементы коллекции в массив, начиная с заданного индекса массива.
		/// </summary>
		/// <param name="array"> Массив, в который требуется скопировать элементы коллекции. </param>
		/// <param name="arrayIndex"> Отсчитываемый от нуля индекс в массиве, по которому требуется начать копирование. </param>
		public void CopyTo(PredefinedExecutorItem[] array, Int32 arrayIndex)
		{
			// Order follows HashSet enumeration and is not guaranteed.
			Hash.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Возвращает число элементов, содержащихся в коллекции.
		/// </summary>
		/// <returns> Число элементов, содержащихся в коллекции. </returns>
		public Int32 Count => Hash.Count;

		/// <summary>
		/// Возвращает значение, определяющее, является ли коллекция доступной только для чтения.
		/// </summary>
		/// <returns> <see langword="true"/>, если коллекция доступна только для чтения, в противном случае — <see langword="false"/>. </returns>
		public Boolean IsReadOnly => ((ICollection<PredefinedExecutorItem>)Hash).IsReadOnly;

		/// <summary>
		/// Удаляет первое вхождение указанного объекта из коллекции.
		/// </summary>
		/// <param name="item"> Объект <see cref="PredefinedExecutorItem"/>, который требуется удалить из коллекции. </param>
		/// <returns><see langword="true"/>, если объект <paramref name="item"/> был успешно удален из коллекции, в противном случае — <see langword="false"/>. Этот метод также возвращает <see langword="false"/> в случае, если <paramref name="item"/> не найден в исходной коллекции.</returns>
		public Boolean Remove(PredefinedExecutorItem item)
		{
			return Hash.Remove(item);
		}

		#endregion

		private PredefinedExecutorItem GetExecutorItem(StateObject state)
		{
			// Linear scan by state reference; the indexer and Add use it.
			var item = Hash.FirstOrDefault(e => e.State == state);

			if (item == null)
			{
				item = new PredefinedExecutorItem(state);
				// Add succeeds here because no item for this state existed.
				Add(item);
			}

			return item;
		}

		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Возвращает перечислитель, выполняющий перебор элементов коллекции.
		/// </summary>
		/// <returns> Объект <see cref="IEnumerator"/>, который может использоваться для перебора элементов в коллекции. </returns>
		public IEnumerator<PredefinedExecutorItem> GetEnumerator()
		{
			return Hash.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return Hash.GetEnumerator();
		}

		public override String ToString()
		{
			return $"Count: {Count}";
		}

		#endregion
	}
}
