/*
 * Exception that carries an arbitrary result object, set once by the constructor and read back
 * through Result.
 */
using System;

namespace SelroLia.DOCs.Model.References.Macros.MacroFlowchart
{
	[Serializable]
	public class FlowchartMacroReturnExeption : Exception
	{
		public FlowchartMacroReturnExeption(object result)
		{
			Result = result;
		}

		public object Result { get; private set; }
	}
}
