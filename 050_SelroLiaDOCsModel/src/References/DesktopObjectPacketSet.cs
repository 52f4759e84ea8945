using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model.Desktop;

namespace SelroLia.DOCs.Model.References
{
	// класс, представляющий набор ObjectPacket, передаваемых во время операций с Desktop
	// данный класс обеспечивает обратную трансляцию в объекты
	/// <summary>
	/// Набор десктоп-объектов (абстрактный класс).
	/// </summary>
	public abstract class DesktopObjectPacketSet<TDesktopObject> : ICollection<TDesktopObject>, IDisposable where TDesktopObject : DesktopObject
	{
		/// <summary>
		/// Context properties are created on first non-null write; a null value removes the key.
		/// </summary>
		private Dictionary<string, object> _properties;

		/// <summary>
		/// Добавляет рабочий объект в набор.
		/// </summary>
		/// <param name="desktopObject">Рабочий объект.</param>
		public abstract void Add(TDesktopObject desktopObject);

		/// <summary>
		/// Добавляет рабочий объект в набор.
		/// </summary>
		/// <param name="desktopObject">Рабочий объект.</param>
		/// <param name="token">Токен обработки остановки операции.</param>
		public abstract ValueTask AddAsync(TDesktopObject desktopObject, CancellationToken token = default);

		/// <summary>
		/// Определяет, является ли рабочий объект членом набора.
		/// </summary>
		/// <param name="desktopObject">Рабочий объект.</param>
		public abstract bool Contains(TDesktopObject desktopObject);

		/// <summary>
		/// Копирует рабочие объекты в массив, начиная с указанного индекса в массиве.
		/// </summary>
		/// <param name="array">Массив, в который необходимо скопировать рабочие объекты.</param>
		/// <param name="arrayIndex">Индекс в массиве, с которого необходимо начать копирование.</param>
		public abstract void CopyTo(TDesktopObject[] array, int arrayIndex);

		/// <summary>
		/// Возвращает количество объектов в наборе.
		/// </summary>
		public abstract int Count { get; }

		/// <summary>
		/// Возвращает значение, показывающее доступность данного набора рабочих объектов для изменения.
		/// </summary>
		public abstract bool IsReadOnly { get; }

		/// <summary>
		/// The set can only grow: Remove and Clear always throw through the interface.
		/// </summary>
		bool ICollection<TDesktopObject>.Remove(TDesktopObject desktopObject)
		{
			throw new NotSupportedException();
		}

		void ICollection<TDesktopObject>.Clear()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Возвращает перечислитель, осуществляющий перебор рабочих объектов в наборе.
		/// </summary>
		/// <returns>Перечислитель рабочих объектов.</returns>
		public abstract IEnumerator<TDesktopObject> GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Освобождает все ресурсы.
		/// </summary>
		public void Dispose()
		{
			OnDispose();

			// Finalization is suppressed after OnDispose, so a derived finalizer does not run
			// again for an object already disposed.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Освобождает все ресурсы, используемые данным рабочим объектом.
		/// </summary>
		protected abstract void OnDispose();

		/// <summary>
		/// Returns null both for a missing key and when no properties exist.
		/// </summary>
		public object GetContextProperty(string propertyName)
		{
			if (_properties == null || _properties.Count == 0)
			{
				return null;
			}

			if (!_properties.TryGetValue(propertyName, out var value))
			{
				return null;
			}

			return value;
		}

		public void SetContextProperty(string propertyName, object value)
		{
			if (_properties == null)
			{
				// Writing null before any property exists does nothing and allocates no
				// dictionary.
				if (value == null)
				{
					return;
				}

				_properties = new Dictionary<string, object>();
			}

			if (value == null)
			{
				_properties.Remove(propertyName);

				return;
			}

			_properties[propertyName] = value;
		}

		/// <summary>
		/// Возвращает строковое представление объекта. В строке содержится количество объектов в наборе.
		/// </summary>
		/// <returns>Количество объектов в наборе.</returns>
		public override string ToString()
		{
			return string.Format("Count: {0}", Count);
		}
	}
}
