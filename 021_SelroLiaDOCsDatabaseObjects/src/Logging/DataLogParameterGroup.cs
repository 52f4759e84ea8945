/*
 * Builds a logging view of a parameter group by copying the master group's settings and flattening
 * the parameters of every supplied group into one list. Each flattened parameter is paired with
 * the table name of the group it came from. The master group's own parameters are added only if it
 * is also in the supplied collection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	[DebuggerDisplay("Id: {Id}; Name: {Name}; TableName: {TableName}")]
	public sealed class DataLogParameterGroup
	{
		public int Id { get; set; }
		public Guid Guid { get; set; }
		public string Name { get; set; }
		public string TableName { get; set; }

		public bool LogData { get; set; }
		public string LogDataTableName { get; set; }

		/// <summary>
		/// Assigned once, at the end of the constructor, and exposed only as a read-only
		/// collection.
		/// </summary>
		public readonly IReadOnlyCollection<DataLogParameter> Parameters;

		public int DefaultParameterId { get; }

		public bool SupportsDesktop { get; set; }

		public ParameterGroupHierarchyType HierarchyType { get; set; }

		/// <summary>
		/// Passes a new ParameterGroupCollection, so parameters come only from that collection.
		/// </summary>
		public DataLogParameterGroup( ParameterGroup masterParameterGroup )
			: this( masterParameterGroup, new ParameterGroupCollection() )
		{
		}

		public DataLogParameterGroup( ParameterGroup masterParameterGroup, ParameterGroupCollection allParameterGroups )
		{
			if( masterParameterGroup == null )
				throw new ArgumentNullException( nameof( masterParameterGroup ) );

			if( allParameterGroups == null )
				throw new ArgumentNullException( nameof( allParameterGroups ) );

			// Groups with null Parameters are dropped so the Select below never runs on null.
			List<ParameterGroup> parameterGroups = allParameterGroups.Where( pg => pg.Parameters != null ).ToList();

			// The cast throws InvalidCastException if the key is not a PrimaryKey.
			Id = ( (PrimaryKey)masterParameterGroup.Key ).Id;
			Guid = masterParameterGroup.Key.Guid;
			Name = masterParameterGroup.Caption;
			TableName = masterParameterGroup.TableName;
			LogData = masterParameterGroup.LogData;
			LogDataTableName = masterParameterGroup.LogDataTableName;
			DefaultParameterId = masterParameterGroup.DefaultParameterId;
			SupportsDesktop = masterParameterGroup.SupportsDesktop;
			HierarchyType = masterParameterGroup.HierarchyType;

			List<DataLogParameter> logParameters = new List<DataLogParameter>();

			foreach( ParameterGroup parameterGroup in parameterGroups )
			{
				string groupTableName = parameterGroup.TableName;
				// AddRange enumerates the lazy Select at once, so each parameter gets this
				// iteration's table name.
				IEnumerable<DataLogParameter> newParameters = parameterGroup.Parameters.Select( parameter => new DataLogParameter( parameter, groupTableName ) );
				logParameters.AddRange( newParameters );
			}

			Parameters = logParameters;
		}
	}
}
