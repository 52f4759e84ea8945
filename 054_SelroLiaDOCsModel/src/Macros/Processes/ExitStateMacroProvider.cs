using System;

using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Events.Contexts;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.Processes
{
	/// <summary>
	/// Класс, предоставляющий функции и свойства, используемые в макросах состояния выхода из состояния процесса.
	/// </summary>
	public abstract class ExitStateMacroProvider : StateMacroProvider
	{
		/// <summary>
		/// Every exit-state macro requires ExitStateContextData; a different context type fails
		/// here rather than on first property access.
		/// </summary>
		protected ExitStateMacroProvider(EventContext context)
			: base(context)
		{
			if (Data == null)
				throw new InvalidOperationException("Invalid context data type");
		}

		/// <summary>Источник данных контекста выполнения перехода из состояния процесса. Все свойства этого класса доступны на сервере, на клиенте - только те для которых установлен Client = true.</summary>
		public ExitStateContextData Data => GetData<ExitStateContextData>();

		/// <summary>
		/// Shared by Solution and Решение; the first of them read decides the accessor type that
		/// both later return.
		/// </summary>
		private ObjectAccessor _solution;
		private T CreateSolution<T>(Func<References.ReferenceObject, MacroContext, T> createAccessor)
			where T : ObjectAccessor
		{
			return Data.CreateProxySolution(createAccessor, Context);
		}

		/// <summary>
		/// Принятое решение.
		/// </summary>
		[Info(Language.EN, "Accepted solution")]
		public RefObj Solution
		{
			get
			{
				// Solutions is not cached like Solution: each read builds a new proxy list.
				return GetOrAddObj(ref _solution, () => CreateSolution(RefObj.CreateInstance));
			}
		}

		/// <summary>
		/// Принятые решения.
		/// </summary>
		[Info(Language.EN, "Accepted solutions")]
		public RefObjList Solutions => Data.CreateProxySolutions(RefObjList.CreateInstance, Context);
		/// <summary>
		/// Принятое решение.
		/// </summary>
		[Info(Language.RU, "Принятое решение", Key = "Solution")]
		public Объект Решение
		{
			get
			{
				return GetOrAddObj(ref _solution, () => CreateSolution(Объект.CreateInstance));
			}
		}
		/// <summary>
		/// Принятые решения.
		/// </summary>
		[Info(Language.RU, "Принятые решения", Key = "Solutions")]
		public Объекты Решения => Data.CreateProxySolutions(Объекты.CreateInstance, Context);
	}
}
