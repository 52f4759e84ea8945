/*
 * A parameter whose name, value and expression are string parameters, and which can calculate or
 * recalculate its value; the macro variant can also dispose its formula.
 */
using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.Model.Technology.References
{
	public interface IComputableParameter
	{
		StringParameter Name { get; }
		StringParameter Value { get; }
		StringParameter Expression { get; }
		string CalculateValue();
		void RecalculateValue();
	}

	public interface IMacroComputableParameter : IComputableParameter
	{
		void DisposeFormula();
	}
}
