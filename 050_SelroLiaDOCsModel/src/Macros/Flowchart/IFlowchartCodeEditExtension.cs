/*
 * Supplies the flowchart editor's setup on top of the Name from ICodeEditBaseExtension. This
 * includes supported types, accessor types, the toolbox controller, tool icons by key, namespaces,
 * argument replacements and context variables. Obsolete activity types and obsolete context
 * variables are listed separately from the current ones.
 */
using System;
using System.Collections.Generic;
using Type = System.Type;

using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Search;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.Flowchart
{
	public interface IFlowchartCodeEditExtension : ICodeEditBaseExtension
	{
		#region Toolbox
		Type[] DefaultSupportedTypes { get; }

		AccessorDefaultType[] AccessorTypes { get; }

		IToolboxController ToolboxController { get; }

		Dictionary<string, object> ToolIcons { get; }

		NamespaceInfo[] Namespaces { get; }

		Dictionary<string, string> ReplaceArguments { get; }
		#endregion

		ContextVariableInfo[] ContextVariables { get; }

        Type[] ObsoleteActivityTypes { get; }

        ContextVariableInfo[] ObsoleteContextVariables { get; }
    }
}
