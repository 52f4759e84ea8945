/*
 * Merges one parameter list into another by name. A missing name is appended. A name already
 * present must match in DbType and in the string form of Value, or an InvalidOperationException is
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace SelroLia.DOCs.Database
{
	static class ParametersListExtensions
	{
		public static void AddNonExistingParameters(this List<DbParameter> receivingList, List<DbParameter> addedList)
		{
			foreach (var addedParameter in addedList)
			{
				// SingleOrDefault throws if receivingList already holds two parameters with this
				// name, and names compare case-sensitively.
				var existingParameter = receivingList.SingleOrDefault(p => p.ParameterName == addedParameter.ParameterName);

				if (existingParameter == null)
					receivingList.Add(addedParameter);
				else
				{
					if (existingParameter.DbType != addedParameter.DbType)
						throw new InvalidOperationException($"AddNonExistingParameters::DbType different");

					// для системы нельзя противоречий - Value одного параметра должно быть таким же, как и Value другого

					var existingParameterValue = existingParameter.Value?.ToString();
					// Values compare as strings, so 5 and "5" count as equal, while null matches
					// only null.
					var addedParameterValue = addedParameter.Value?.ToString();

					if (existingParameterValue != addedParameterValue)
						throw new InvalidOperationException($"AddNonExistingParameters::Value different");
				}
			}
		}

	}
}
