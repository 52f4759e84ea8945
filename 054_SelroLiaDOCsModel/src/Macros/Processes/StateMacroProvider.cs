/*
 * Narrows Data to StateContextData and refuses construction when the context carries no such data.
 * The replan and initiation providers derived from it repeat the check for their own narrower data
 * types.
 */
using System;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;

namespace SelroLia.DOCs.Model.Macros.Processes
{
	public abstract class StateMacroProvider : ProcessActionMacroProvider
	{
		protected StateMacroProvider(EventContext context)
			: base(context)
		{
			if (Data == null)
				throw new InvalidOperationException("Invalid context data type");
		}

		public new StateContextData Data
		{
			get { return GetData<StateContextData>(); }
		}
	}
}
