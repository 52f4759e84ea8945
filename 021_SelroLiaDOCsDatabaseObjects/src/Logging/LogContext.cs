/*
 * Read-only bundle of the parameter group, class and session that LogChangeData and the record
 * builders read. The constructor rejects groups with logging disabled or with a blank log table
 * name, so a context is only ever built for a loggable group.
 */
using System;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	/// <summary>
	/// Context for logging data.
	/// </summary>
	internal sealed class LogContext
	{
		public LogParameterGroup ParameterGroup { get; }

		public LogClassObject ClassObject { get; }

		public LogSession Session { get; }


		public LogContext(LogParameterGroup parameterGroup, LogClassObject classObject, LogSession session)
		{
			if(!parameterGroup.LogData)
				throw new ArgumentException("LogData");
			if(string.IsNullOrWhiteSpace(parameterGroup.LogDataTableName))
				throw new ArgumentException("LogDataTableName");


			ParameterGroup = parameterGroup;
			ClassObject = classObject;
			Session = session;
		}
	}
}
