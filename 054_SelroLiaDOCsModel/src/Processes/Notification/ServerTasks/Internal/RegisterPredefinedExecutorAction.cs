/*
 * System server task that registers the predefined executors carried in its data for the data's
 * process. Executing passes Data.Process and Data.NextUsers to
 * EventsManager.PredefinedExecutors.Set and reports success without any check. The paused,
 * completed and terminated hooks run the same step, so the registration happens whichever way the
 * process ends.
 */
using System;
using System.Xml.Serialization;
using JetBrains.Annotations;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Data.Internal;

namespace SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal
{
	using Resources = SelroLia.DOCs.Model.Processes.Resources.Strings.Texts;

	/// <summary>
	/// Представляет задачу серверной платформы SelroLia.DOCs для регистрации исполнителей.
	/// </summary>
	[Serializable]
	public class RegisterPredefinedExecutorAction : ProcessesTaskAction
	{
		public RegisterPredefinedExecutorAction()
		{
		}

		public RegisterPredefinedExecutorAction(RegisterPredefinedExecutorActionData data)
			: base(data)
		{
		}

		/// <inheritdoc />
		public override string Name => Resources.RegistrationExecutorStageOfBusinessProcessText;

		/// <inheritdoc />
		internal sealed override bool IsSystem => true;

		/// <summary>
		/// Получает индивидуальные данные задачи.
		/// </summary>
		[XmlIgnore]
		public RegisterPredefinedExecutorActionData Data => (RegisterPredefinedExecutorActionData)base.Data;

		/// <inheritdoc />
		protected override (bool success, string errorText) OnProcessPausedExecuting() => Executing();

		/// <inheritdoc />
		protected override (bool success, string errorText) OnProcessCompletedExecuting() => Executing();

		/// <inheritdoc />
		protected override (bool success, string errorText) OnProcessTerminatedExecuting() => Executing();

		/// <inheritdoc />
		[NotNull]
		protected override (bool success, string errorText) Executing()
		{
			// NextUsers is never null here, so an empty list is passed on as an empty
			// registration.
			EventsManager.PredefinedExecutors.Set(Data.Process, Data.NextUsers);
			return (true, null);
		}
	}
}
