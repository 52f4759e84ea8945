/*
 * Converts a measured value written together with its unit name into the unit of a technological
 * parameter, and looks up unit guids by name. Both work through the units reference of a server
 * connection. Instances come only from Create, because the constructor is private.
 */
using System;
using System.Linq;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.Model.Technology.References.TechnologyElements.TechnologicalParameters;

namespace SelroLia.Model.Technology.MeasureUnits
{
	public class UnitConverterService : IUnitConverterService
	{
		readonly ServerConnection _connection; 

		UnitConverterService(ServerConnection connection)
		{
			_connection = connection;
		}

		/// <summary>
		/// Expects "value$unit". For example, "12.5$millimetre" splits into "12.5" and
		/// "millimetre". Parts past the second are ignored and empty parts are dropped, so "$mm"
		/// gives a single part and the result is NaN.
		/// </summary>
		public double Convert(string mergedValueWithUnitString, ICalculatedTechnologicalParameterWithUnit technologicalParameter)
		{
			UnitReference unitsFunctions = _connection.References.Units;
			if (unitsFunctions == null)
			{
				throw new InvalidOperationException(Messages.UnitsReferenceNotFound);
			}

			string[] valueWithUnit = mergedValueWithUnitString.Split(new char[] { '$' }, StringSplitOptions.RemoveEmptyEntries);

			string fullUnitName = string.Empty;
			string valueOfMeasure = string.Empty;

			if(valueWithUnit.Length > 1)
			{
				valueOfMeasure = valueWithUnit[0];
				fullUnitName = valueWithUnit[1];
			}

			if(string.IsNullOrEmpty(fullUnitName))
			{
				return double.NaN;
			}

			// The source unit is matched by full name. An unknown unit name throws, while an
			// unreadable number only yields NaN further down.
			Unit from = unitsFunctions.Find(Unit.FieldKeys.Name, fullUnitName).FirstOrDefault() as Unit;
			if(from == null)
			{
				throw new InvalidOperationException(string.Format(Messages.UnitMeasureNotFound, fullUnitName));
			}

			// Parsing uses the current culture, so the decimal separator follows that culture.
			if (!double.TryParse(valueOfMeasure, out double valueAfterConvert))
			{
				return double.NaN;
			}

			// The target unit is the one whose guid the parameter reports.
			return UnitReference.Convert(valueAfterConvert, from, unitsFunctions.Find(technologicalParameter.GetUnitObjectGuid()));
		}

		public Guid FindMeasureUnitGuid(string measureUnit)
		{
			UnitReference unitsFunctions = _connection.References.Units;
			Filter filter = new Filter(unitsFunctions.ParameterGroup);
			filter.Terms.AddTerm(unitsFunctions.ParameterGroup[Unit.FieldKeys.Name], ComparisonOperator.Equal, measureUnit);
			// Setting Or on the second term lets either the full name or the short name match.
			filter.Terms.AddTerm(unitsFunctions.ParameterGroup[Unit.FieldKeys.ShortName], ComparisonOperator.Equal, measureUnit).LogicalOperator = LogicalOperator.Or;

			Unit unit = _connection.References.Units.Find(filter).FirstOrDefault() as Unit;
			filter.Dispose();
			if(unit == null)
			{
				// A name that matches no unit gives Guid.Empty rather than an exception.
				return Guid.Empty;
			}

			return unit.Guid;
		}

		public static UnitConverterService Create(ServerConnection connection) => new UnitConverterService(connection);
	}
}
