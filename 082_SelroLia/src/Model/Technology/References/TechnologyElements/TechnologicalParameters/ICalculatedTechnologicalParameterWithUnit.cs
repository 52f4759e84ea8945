/*
 * Contract for a computable parameter that is calculated through a caller-supplied unit converter
 * and can be reset from an expression and value string.
 */
using SelroLia.Model.Technology.MeasureUnits;

namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalParameters
{
	public interface ICalculatedTechnologicalParameterWithUnit : IComputableParameter
	{
		void CalculateWithUnit(IUnitConverterService unitConverterService);
		System.Guid GetUnitObjectGuid();
		void Change(string expression, string value);

		string CalculateValueFromExpression(string newExpression, string defaultValue);
	}
}
