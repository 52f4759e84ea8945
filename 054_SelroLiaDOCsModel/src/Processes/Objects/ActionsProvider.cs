/*
 * Non-generic base lets providers of any action type be held together; the generic subclass, bound
 * to a process action reference type, keeps its ContextProvider for subclasses.
 */
using SelroLia.DOCs.Model.References.ProcessActions;
using SelroLia.DOCs.Model.References.Processes;

namespace SelroLia.DOCs.Model.Processes.Objects
{
	internal abstract class ActionsProvider
	{	
	}

	internal class ActionsProvider<T> : ActionsProvider
		where T : ProcessActionReferenceObject
	{
		#region Конструктор

		internal ActionsProvider( ContextProvider contextProvider )
		{
			Context = contextProvider;
		}

		#endregion

		#region Свойства закрытые

		protected ContextProvider Context { get; }

		#endregion
	}
}
