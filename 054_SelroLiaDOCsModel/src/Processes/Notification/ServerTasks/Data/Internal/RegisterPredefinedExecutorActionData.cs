/*
 * Keeps, for one process, the list of predefined users that RegisterPredefinedExecutorAction
 * registers as executors.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.References.Processes;

namespace SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Data.Internal
{
	/// <summary>
	/// Содержит данные процесса, используемого для регистрации заранее определенных исполнителей.
	/// </summary>
	[Serializable]
	public class RegisterPredefinedExecutorActionData : EventContextData
	{
		#region Конструкторы

		public RegisterPredefinedExecutorActionData()
		{
		}

		public RegisterPredefinedExecutorActionData(ProcessReferenceObject process) : base(process)
		{
		}

		#endregion

		#region Поля

		List<NextUserInfo> _nextUsers;

		#endregion

		#region Свойства
		
		/// <summary>
		/// Получает всех заранее определенных пользователей.
		/// </summary>
		[PublicAPI]
		public List<NextUserInfo> NextUsers
		{
			// Assigning null is allowed; the next read replaces it with a new empty list.
			get => _nextUsers ?? (_nextUsers = new List<NextUserInfo>());
			set => _nextUsers = value;
		}

		#endregion
	}
}
