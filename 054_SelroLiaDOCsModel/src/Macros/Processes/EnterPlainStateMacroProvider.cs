using System;

using System.Collections.Generic;

using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Structure;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.Processes
{
	/// <summary>
	/// Base for macros that leave a plain state once its work is done; every Exit and Выйти
	/// overload forwards to Data.ExitCore, so Russian and English scripts share one behaviour.
	/// </summary>
	public abstract class EnterPlainStateMacroProvider : StateMacroProvider
	{
		/// <summary>
		/// This constructor does no type check of its own, so Data is only as valid as the base
		/// provider makes it.
		/// </summary>
		protected EnterPlainStateMacroProvider(EventContext context)
			: base(context)
		{
		}

		/// <summary>
		/// Метод позволяет перейти в состояние процесса, после выполнения работ в отдельном состоянии.
		/// </summary>
		/// <param name="объекты">Объекты, которые необходимо добавить в заготовку документа создаваемую при переходе.</param>
		/// <param name="локальныеПеременные">Локальные переменные процедуры, значения которым будут присвоены при переходе. 
		/// Ключ имя переменной процедуры, значение, которое будет присвоено переменной. Если установлено админственное ограничение для значений присваиваемых локальным переменным, при не правильном указании переменной или значения будет сгенерирована ошибка.
		/// </param>
		/// <param name="комментарий">Комментарий.</param>
		/// <param name="датаВыхода">Начальная дата исполнения исходящих переходов состояния задания процесса.</param>
		[Info(Language.RU, "Выйти", Key = "Exit")]
		public bool Выйти(Объекты объекты = null, Dictionary<string, object> локальныеПеременные = null, string комментарий = null, DateTime датаВыхода = default(DateTime))
		{
			// Passing null transitions leaves the choice of outgoing transition to ExitCore, the
			// same as an empty or blank name in the single-transition overload.
			return Data.ExitCore(Context, null, объекты, локальныеПеременные, комментарий, датаВыхода);
		}
		/// <summary>
		/// Метод позволяет перейти в состояние процесса, после выполнения работ в отдельном состоянии.
		/// </summary>
		/// <param name="переход">Имя исходящего перехода состояния процесса.</param>
		/// <param name="объекты">Объекты, которые необходимо добавить в заготовку документа создаваемую при переходе.</param>
		/// <param name="локальныеПеременные">Локальные переменные процедуры, значения которым будут присвоены при переходе. 
		/// Ключ имя переменной процедуры, значение, которое будет присвоено переменной. Если установлено админственное ограничение для значений присваиваемых локальным переменным, при не правильном указании переменной или значения будет сгенерирована ошибка.
		/// </param>
		/// <param name="комментарий">Комментарий.</param>
		/// <param name="датаВыхода">Начальная дата исполнения исходящих переходов состояния задания процесса.</param>
		[Info(Language.RU, "Выйти (переход)", Key = "Exit")]
		public bool Выйти(string переход, Объекты объекты = null, Dictionary<string, object> локальныеПеременные = null, string комментарий = null, DateTime датаВыхода = default(DateTime))
		{
			// A null, empty or whitespace-only name becomes null rather than a one-element array,
			// so " " means "no preferred transition" instead of a transition with a blank name.
			var transitions = переход != null && переход.Trim().Length > 0 ? new[] { переход } : null;
			// The name is passed untrimmed; only the emptiness test trims, so " A " reaches
			// ExitCore with its spaces.
			return Data.ExitCore(Context, transitions, объекты, локальныеПеременные, комментарий, датаВыхода);
		}
		/// <summary>
		/// Метод позволяет перейти в состояние процесса, после выполнения работ в отдельном состоянии.
		/// </summary>
		/// <param name="переходы">Имена допустимых исходящих переходов состояния процесса.</param>
		/// <param name="объекты">Объекты, которые необходимо добавить в заготовку документа создаваемую при переходе.</param>
		/// <param name="локальныеПеременные">Локальные переменные процедуры, значения которым будут присвоены при переходе. 
		/// Ключ имя переменной процедуры, значение, которое будет присвоено переменной. Если установлено админственное ограничение для значений присваиваемых локальным переменным, при не правильном указании переменной или значения будет сгенерирована ошибка.
		/// </param>
		/// <param name="комментарий">Комментарий.</param>
		/// <param name="датаВыхода">Начальная дата исполнения исходящих переходов состояния задания процесса.</param>
		[Info(Language.RU, "Выйти (переходы)", Key = "Exit")]
		public bool Выйти(ICollection<string> переходы, Объекты объекты = null, Dictionary<string, object> локальныеПеременные = null, string комментарий = null, DateTime датаВыхода = default(DateTime))
		{
			// The collection goes through as given, with no blank-name filtering, unlike the
			// single-name overload; an empty collection is not turned into null here.
			return Data.ExitCore(Context, переходы, объекты, локальныеПеременные, комментарий, датаВыхода);
		}
		/// <summary>
		/// Метод позволяет перейти в состояние процесса, после выполнения работ в отдельном состоянии.
		/// </summary>
		/// <param name="objects">Объекты, которые необходимо добавить в заготовку документа создаваемую при переходе.</param>
		/// <param name="localVariables">Локальные переменные процедуры, значения которым будут присвоены при переходе. 
		/// Ключ имя переменной процедуры, значение, которое будет присвоено переменной. Если установлено админственное ограничение для значений присваиваемых локальным переменным, при не правильном указании переменной или значения будет сгенерирована ошибка.
		/// </param>
		/// <param name="comment">Комментарий.</param>
		/// <param name="exitDate">Начальная дата исполнения исходящих переходов состояния задания процесса.</param>
		[Info(Language.EN, "Exit")]
		public bool Exit(RefObjList objects = null, Dictionary<string, object> localVariables = null, string comment = null, DateTime exitDate = default(DateTime))
		{
			// English twin of the parameterless Выйти; RefObjList plays the part of Объекты.
			return Data.ExitCore(Context, null, objects, localVariables, comment, exitDate);
		}
		/// <summary>
		/// Метод позволяет перейти в состояние процесса, после выполнения работ в отдельном состоянии.
		/// </summary>
		/// <param name="transition">Имя исходящего перехода состояния процесса.</param>
		/// <param name="objects">Объекты, которые необходимо добавить в заготовку документа создаваемую при переходе.</param>
		/// <param name="localVariables">Локальные переменные процедуры, значения которым будут присвоены при переходе. 
		/// Ключ имя переменной процедуры, значение, которое будет присвоено переменной. Если установлено админственное ограничение для значений присваиваемых локальным переменным, при не правильном указании переменной или значения будет сгенерирована ошибка.
		/// </param>
		/// <param name="comment">Комментарий.</param>
		/// <param name="exitDate">Начальная дата исполнения исходящих переходов состояния задания процесса.</param>
		[Info(Language.EN, "Exit (transition)")]
		public bool Exit(string transition, RefObjList objects = null, Dictionary<string, object> localVariables = null, string comment = null, DateTime exitDate = default(DateTime))
		{
			// Same blank-name rule as Выйти(string): null, "" and "  " all turn into null
			// transitions.
			var transitions = transition != null && transition.Trim().Length > 0 ? new[] { transition } : null;
			return Data.ExitCore(Context, transitions, objects, localVariables, comment, exitDate);
		}
		/// <summary>
		/// Метод позволяет перейти в состояние процесса, после выполнения работ в отдельном состоянии.
		/// </summary>
		/// <param name="transitions">Имена допустимых исходящих переходов состояния процесса.</param>
		/// <param name="objects">Объекты, которые необходимо добавить в заготовку документа создаваемую при переходе.</param>
		/// <param name="localVariables">Локальные переменные процедуры, значения которым будут присвоены при переходе. 
		/// Ключ имя переменной процедуры, значение, которое будет присвоено переменной. Если установлено админственное ограничение для значений присваиваемых локальным переменным, при не правильном указании переменной или значения будет сгенерирована ошибка.
		/// </param>
		/// <param name="comment">Комментарий.</param>
		/// <param name="exitDate">Начальная дата исполнения исходящих переходов состояния задания процесса.</param>
		[Info(Language.EN, "Exit (transitions)")]
		public bool Exit(ICollection<string> transitions, RefObjList objects = null, Dictionary<string, object> localVariables = null, string comment = null, DateTime exitDate = default(DateTime))
		{
			// As with Выйти(ICollection), names are neither trimmed nor filtered before ExitCore.
			return Data.ExitCore(Context, transitions, objects, localVariables, comment, exitDate);
		}
	}
}
