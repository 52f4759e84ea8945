/*
 * Exposes to process action macros the user registered as the executor for a notification, taken
 * from the event context's data. The constructor throws unless that data is a
 * RegisterExecutorActionData, so later members can use ExecutorData without a null check. The
 * English and Russian executor properties both pass the same _executor field to GetOrAddObj, each
 * with its own accessor factory.
 */
using System;

using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Data.Internal;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.Processes
{
	public abstract class ExecutorTaskActionMacroProvider : ProcessActionMacroProvider
	{
		protected ExecutorTaskActionMacroProvider(EventContext context)
			: base(context)
		{
			if (ExecutorData == null)
				throw new InvalidOperationException("Invalid context data type");
		}

		/// <summary>Источник уведомления (зарегистрировавший обработчик исполнителя).</summary>
		public RegisterExecutorActionData ExecutorData
		{
			// The as-cast gives null instead of throwing for any other data type, and the
			// constructor's check relies on that.
			get { return Context.Data as RegisterExecutorActionData; }
		}

		private ObjectAccessor _executor;
		private T CreateExecutor<T>(Func<References.Users.User, MacroContext, T> createAccessor)
			where T : UserObjectAccessor
		{
			return (T)ExecutorData.CreateProxyExecutor(createAccessor, Context);
		}

		/// <summary>Исполнитель.</summary>
		[Info(Language.EN)]
		public UserRefObj Executor
		{
			get
			{
				return GetOrAddObj(ref _executor, () => CreateExecutor(UserRefObj.CreateInstance));
			}
		}
		/// <summary>Исполнитель.</summary>
		[Info(Language.RU, Key = "Executor")]
		public Пользователь Исполнитель
		{
			get
			{
				return GetOrAddObj(ref _executor, () => CreateExecutor(Пользователь.CreateInstance));
			}
		}
	}
}
