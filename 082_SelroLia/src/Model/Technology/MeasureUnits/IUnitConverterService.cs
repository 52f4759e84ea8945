/*
 * Converts a string holding a value with its unit into a double for a given parameter, and looks
 * up a measure unit's Guid from a string.
 */
using System;
using SelroLia.Model.Technology.References.TechnologyElements.TechnologicalParameters;

namespace SelroLia.Model.Technology.MeasureUnits
{
	public interface IUnitConverterService
	{
		double Convert(string valueWithUnitString, ICalculatedTechnologicalParameterWithUnit technologicalParameter);
		Guid FindMeasureUnitGuid(string measureUnit);
	}
}
