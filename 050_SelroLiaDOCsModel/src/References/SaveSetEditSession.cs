using System;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Сеанс редактирования группы справочных объектов.
	/// Используется для оптимизации работы с группой объектов: в этом случае специфичную логику будет выполнять механизм сохранения объектов.
	/// </summary>
	/// <remarks>
	/// Создаётся в конструкторе SaveSetEditSession(), не требует вызова каких либо дополнительных методов.
	/// Должен быть освобождён вызовом EndChanges() или Dispose().
	/// Не должно быть ни одного изменения работающего с группой SaveSet объектов сразу после создания этой сессии.
	/// SaveSet однажды добавленного в сессию объекта не должен быть изменён, это поведение не определённое.
	/// </remarks>
	public class SaveSetEditSession : IDisposable
	{
		private ReferenceObjectSaveSet _saveSet;

		/// <summary>
		/// Создаёт новый сеанс редактирования объектов справочника.
		/// </summary>
		public SaveSetEditSession()
		{
			_saveSet = new ReferenceObjectSaveSet();
		}

		/// <summary>
		/// Добавляет справочный объект в сеанс.
		/// </summary>
		/// <param name="referenceObject">Справочный объект, добавляемый в сеанс.</param>
		public void Add(ReferenceObject referenceObject)
		{
			if (referenceObject == null)
			{
				throw new ArgumentNullException(nameof(referenceObject));
			}

			// Adding the same object twice is ignored, so BeginChanges is never called twice for
			// one object.
			if (!_saveSet.Contains(referenceObject))
			{
				// Objects already marked as added are put into the set without BeginChanges.
				if (!referenceObject.IsAdded)
				{
					referenceObject.BeginChanges(true);
				}

				_saveSet.Add(referenceObject);
			}
		}

		/// <summary>
		/// Завершает сеанс редактирования. Если сохранение группы объектов успешно, то возвращает "истина", иначе "ложь".
		/// </summary>
		public bool EndChanges()
		{
			// The set is released even when saving returns false, so a failed save cannot be
			// retried or cancelled through this session.
			bool result = _saveSet.EndChanges();
			Release();
			return result;
		}

		/// <summary>
		/// Отменяет все текущие изменения и корректно завершает сеанс.
		/// </summary>
		public void CancelChanges()
		{
			_saveSet.CancelChanges();
			Release();
		}

		private void Release()
		{
			// After release the session cannot be reused; Dispose relies on this null to skip
			// cancelling a session already ended by EndChanges or CancelChanges.
			_saveSet = null;
		}

		/// <summary>
		/// Завершение сеанса и освобождение ресурсов.
		/// </summary>
		public void Dispose()
		{
			// Dispose without a prior EndChanges cancels every change made in the session.
			if (_saveSet != null)
			{
				CancelChanges();
			}

			GC.SuppressFinalize(this);
		}
	}
}
