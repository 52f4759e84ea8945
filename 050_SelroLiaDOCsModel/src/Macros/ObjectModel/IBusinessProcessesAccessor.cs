/*
 * Runs and completes business processes for a macro. Run and RunLinear receive their UI steps as
 * delegates rather than calling dialogs themselves; the delegate shapes match
 * IMacroContextUserInteraction.CreateRunBusinessProcessContext and
 * ShowLinearBusinessProcessDialog. Run and RunLinear return a bool, while Complete returns
 * nothing.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	public interface IBusinessProcessesAccessor
	{
		#region Methods

		bool Run(
			MacroContext context,
			string name,
			IEnumerable<ReferenceObject> objects,
			IEnumerable<ReferenceObject> appendantObjects,
			Dictionary<string, object> variables,
			bool showDialog,
			string variablesTemplate,
			string begin,
			Func<ReferenceObject, IEnumerable<ReferenceObject>, IEnumerable<ReferenceObject>, ReferenceObject, object> createRunBusinessProcessContext);

		bool RunLinear(
			MacroContext context,
			string prototypeName,
			IEnumerable<ReferenceObject> objects,
			bool showDialog,
			Func<ReferenceObject, IEnumerable<ReferenceObject>, bool> showLinearBusinessProcessDialog);

		void Complete(
			MacroContext context,
			string process,
			string state,
			string solution,
			IEnumerable<ReferenceObject> objects,
			string comment);

		#endregion
	}
}
