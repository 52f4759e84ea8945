/*
 * Snapshot of a parameter group's logging settings for the log builders. Scalar settings are
 * copied from the master group, while Parameters is flattened from every group in
 * allParameterGroups. Each parameter is tagged with the table of the group it came from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	/// <summary>
	/// Additional info about parameter group for logging.
	/// </summary>
	[DebuggerDisplay("Id: {" + nameof(Id) + "}; Name: {" + nameof(Name) + "}; TableName: {"+nameof(TableName)+"}")]
	internal sealed class LogParameterGroup
	{
		public int Id { get; set; }
		
		public string Name { get; set; }

		public string TableName { get; set; }

		public bool LogData { get; set; }

		public string LogDataTableName { get; set; }

		public int DefaultParameterId { get; }

		/// <summary>
		///Parameters from group and related groups (i.g. reference values).
		/// </summary>
		public readonly IReadOnlyCollection<LogParameter> Parameters;

		public bool SupportsDesktop { get; set; }

		public LogParameterGroup(ParameterGroup masterParameterGroup, ParameterGroupCollection allParameterGroups)
		{
			if(masterParameterGroup == null)
				throw new ArgumentNullException(nameof(masterParameterGroup));
			if(allParameterGroups == null)
				throw new ArgumentNullException(nameof(allParameterGroups));

			Id = masterParameterGroup.Key.Id;
			Name = masterParameterGroup.Caption;
			TableName = masterParameterGroup.TableName;
			LogData = masterParameterGroup.LogData;
			LogDataTableName = masterParameterGroup.LogDataTableName;
			DefaultParameterId = masterParameterGroup.DefaultParameterId;
			SupportsDesktop = masterParameterGroup.SupportsDesktop;

			var parameters = new List<LogParameter>();
			// The master group's own parameters appear only if it is part of allParameterGroups.
			// The builders look parameters up by id with SingleOrDefault, which throws when two
			// groups contribute the same id.
			foreach (ParameterGroup parameterGroup in allParameterGroups)
			{
				string groupTableName = parameterGroup.TableName;
				// AddRange enumerates the lazy Select immediately, so each parameter picks up the
				// table name of the current iteration.
				IEnumerable<LogParameter> parameterGroupParameters = 
					parameterGroup.Parameters
					.Select(parameter => new LogParameter(parameter, groupTableName));
				parameters.AddRange(parameterGroupParameters);
			}
			Parameters = parameters;
		}
	}
}
