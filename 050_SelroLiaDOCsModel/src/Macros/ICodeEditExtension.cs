/*
 * Groups the text and flowchart editor extensions with the formula creator that code editing uses.
 */
using System;
using SelroLia.DOCs.Model.Macros.Flowchart;
using Type = System.Type;

namespace SelroLia.DOCs.Model.Macros
{
	public interface ICodeEditExtension
	{
		ITextCodeEditExtension TextCodeEditorExtension { get; }
		IFlowchartCodeEditExtension FlowchartCodeEditorExtension { get; }
		IFormulaMacroCreator FormulaCreator { get; }
	}
}
