/*
 * Gives exit macros of user states access to the executor, the user's comment and the moment the
 * decision was made, all read from ExitUserStateContextData returned by GetData. The constructor
 * throws when that data is absent, after the base ExitStateMacroProvider has run its own check.
 * Executor and Исполнитель pass one shared field to GetOrAddObj, as the base class does for its
 * solution.
 */
using System;

using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.Processes
{
	public abstract class ExitUserStateMacroProvider : ExitStateMacroProvider
	{
		protected ExitUserStateMacroProvider(EventContext context)
			: base(context)
		{
			if (Data == null)
				throw new InvalidOperationException("Invalid context data type");
		}

		/// <summary>
		/// This Data hides the base class's Data, so members declared here see the user-state data
		/// type while ExitStateMacroProvider keeps its own typed view.
		/// </summary>
		public ExitUserStateContextData Data => GetData<ExitUserStateContextData>();

		private ObjectAccessor _executor;
		private T CreateExecutor<T>(Func<References.Users.User, MacroContext, T> createAccessor)
			where T : UserObjectAccessor
		{
			return Data.CreateProxyExecutor(createAccessor, Context);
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

		/// <summary>
		/// Комментарий, введенный при принятии решения в состоянии которого находится вошедший в состояние процесса пользователь.
		/// </summary>
		[Info(Language.EN)]
		public string Comment => Data.GetUserComment();
		/// <summary>
		/// Комментарий.
		/// </summary>
		[Info(Language.RU, Key = "Comment")]
		public string Комментарий => Comment;
		/// <summary>
		/// Момент принятия решения.
		/// </summary>
		[Info(Language.EN, "Moment of making decision")]
		public DateTime MakeDecisionTime => Data.MakeDecisionTime;
		/// <summary>
		/// Момент принятия решения.
		/// </summary>
		[Info(Language.RU, "Момент принятия решения", Key = "MakeDecisionTime")]
		public DateTime МоментПринятияРешения => MakeDecisionTime;
	}
}
