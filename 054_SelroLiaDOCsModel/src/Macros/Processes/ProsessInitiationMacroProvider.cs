/*
 * Macro provider for process-initiation events, exposing the variables of the child procedure
 * under an English and a Russian name. Data is narrowed to ProcessInitiationContextData. The
 * StateMacroProvider base constructor runs its own check first, then this one. Construction fails
 * when Data is null, which the message attributes to context data of another type.
 */
using System;

using SelroLia.DOCs.Model.Macros.ObjectModel.Processes;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.Processes.Variables;

namespace SelroLia.DOCs.Model.Macros.Processes
{
	public abstract class ProsessInitiationMacroProvider : StateMacroProvider
	{
		protected ProsessInitiationMacroProvider(EventContext context)
			: base(context)
		{
			if (Data == null)
				throw new InvalidOperationException("Invalid context data type");
		}

		public new ProcessInitiationContextData Data
		{
			get { return GetData<ProcessInitiationContextData>(); }
		}

		#region EN

		#region Properties

		/// <summary>
		/// Filled on first read of ChildVariables and then reused, including by the Russian alias.
		/// </summary>
		private ProcessVariableAccessor _childVariables;

		[Info(Language.EN, Description = "Variable of child procedure", Example = "ChildVariables[\"variableName\"]")]
		[RegisterProperty(Type = PropertyType.ChildVariable)]
		public ProcessVariableAccessor ChildVariables
		{
			// The proxy is created once by the context data with the accessor factory and the
			// context. Later reads return the stored instance.
			get { return _childVariables ?? (_childVariables = Data.CreateProxyChildVariables(ProcessVariableAccessor.CreateInstance, Context)); }
		}

		#endregion

		#endregion

		#region RU

		#region Properties

		[Info(Language.RU, Key = "ChildVariables", Description = "Переменная дочерней процедуры", Example = "ДочерниеПеременные[\"имяПеременной\"]")]
		public ProcessVariableAccessor ДочерниеПеременные
		{
			// Returns the same accessor as ChildVariables rather than building a second one.
			get { return ChildVariables; }
		}

		#endregion

		#endregion
	}
}
