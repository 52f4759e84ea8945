/*
 * Holds the objects an active action still has to run process actions for. The list is created
 * lazily, so NextObjects never returns null, while a null field means the list was never read or
 * filled.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.References.ActiveAction;

namespace SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Data.Internal
{
	/// <summary>
	/// Содержит данные для регистрации объектов.
	/// </summary>
	[Serializable]
	public class RegisterObjectsActionData : ProcessActionContextData
	{
		#region Конструкторы

		public RegisterObjectsActionData()
		{
		}

		public RegisterObjectsActionData(ActiveActionReferenceObject activeAction) : base(activeAction)
		{
		}

		#endregion

		#region Поля

		List<ObjectInfo> _nextObjects;

		#endregion

		#region Свойства

		/// <summary>
		/// Получает следующие объекты действия процесса (включая отложенные), для которых необходимо выполнить действия процесса.
		/// </summary>
		[PublicAPI]
		public List<ObjectInfo> NextObjects
		{
			get => _nextObjects ?? (_nextObjects = new List<ObjectInfo>());
			set => _nextObjects = value;
		}

		#endregion

		#region Методы

		/// <inheritdoc />
		protected internal override void ClearDataCache(bool unregisterData)
		{
			base.ClearDataCache(unregisterData);

			// Reading the field instead of NextObjects avoids creating an empty list just to clear
			// it; each ObjectInfo clears its own cache.
			if (_nextObjects != null)
				foreach (var nextObject in _nextObjects)
					nextObject.ClearDataCache();
		}

		#endregion
	}
}
