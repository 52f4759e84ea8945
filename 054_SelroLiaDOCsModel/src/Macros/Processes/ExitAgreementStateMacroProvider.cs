using System;

using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.Processes
{
	/// <summary>
	/// Класс, предоставляющий функции и свойства, используемые в макросах состояния выхода процесса из состояния согласования.
	/// </summary>
	public abstract class ExitAgreementStateMacroProvider : ExitStateMacroProvider
	{
		/// <summary>
		/// Repeats the null check because this Data hides the base Data and reads a narrower type,
		/// ExitAgreementStateContextDataEx.
		/// </summary>
		protected ExitAgreementStateMacroProvider(EventContext context)
			: base(context)
		{
			if (Data == null)
				throw new InvalidOperationException("Invalid context data type");
		}

		/// <summary>Источник данных контекста выполнения перехода из состояния процесса "Ожидание согласования". Все свойства этого класса доступны на сервере, на клиенте - только те для которых установлен Client = true.</summary>
		public ExitAgreementStateContextDataEx Data => GetData<ExitAgreementStateContextDataEx>();
		/// <summary>
		/// Исполнители, которые должны принять решение.
		/// </summary>
		[Info(Language.EN)]
		public RefObjList Executors => Data.CreateProxyExecutors(RefObjList.CreateInstance, Context);
		/// <summary>
		/// Варианты решения которые доступны исполнителям.
		/// </summary>
		[Info(Language.EN, "Accepted solutions")]
		public RefObjList Solutions => Data.CreateProxySolutions(RefObjList.CreateInstance, Context);
		/// <summary>
		/// Условия принятия решения в состоянии согласования.
		/// </summary>
		[Info(Language.EN, "Condition of decision-making")]
		public int SolutionCondition => Data.SolutionCondition;
		/// <summary>
		/// Исполнители, которые должны принять решение.
		/// </summary>
		[Info(Language.RU, Key = "Executors")]
		public Объекты Исполнители => Data.CreateProxyExecutors(Объекты.CreateInstance, Context);
		/// <summary>
		/// Принятые решения.
		/// </summary>
		[Info(Language.RU, "Принятые решения", Key = "Solutions")]
		public Объекты Решения => Data.CreateProxySolutions(Объекты.CreateInstance, Context);
		/// <summary>
		/// Условия принятия решения в состоянии согласования.
		/// </summary>
		[Info(Language.RU, "Условие принятия решения", Key = "SolutionCondition")]
		public int УсловиеПринятияРешения => SolutionCondition;

	}
}
