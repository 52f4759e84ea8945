/*
 * Logging-side snapshot of a parameter group (reference). It copies the group's identity, caption,
 * table names, logging flags and icon. It also gathers one flat list of DataLogParameter built
 * from every group in the passed collection. Each parameter carries the table name of the group it
 * came from.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    [DebuggerDisplay("Id: {Id}; Name: {Name}; TableName: {TableName}")]
    internal sealed class StructureLogReference
    {
        public readonly IReadOnlyCollection<DataLogParameter> Parameters;

        public ParameterGroup SourceParameterGroup { get; }

        public int Id { get; set; }

        public Guid Guid { get; set; }

        public string Name { get; set; }

        public string Comment { get; set; }

        public byte[] Icon { get; }

        public string TableName { get; set; }

        public bool LogData { get; set; }

        public string LogDataTableName { get; set; }

        public int DefaultParameterId { get; }

        public bool SupportsDesktop { get; set; }

        public StructureLogReference(ParameterGroup masterParameterGroup, ParameterGroupCollection allParameterGroups)
        {
            // Both arguments must be non-null; either null throws ArgumentNullException before any
            // field is set.
            SourceParameterGroup = masterParameterGroup ?? throw new ArgumentNullException(nameof(masterParameterGroup));
            if (allParameterGroups == null)
            {
                throw new ArgumentNullException(nameof(allParameterGroups));
            }

            Id = masterParameterGroup.Key.Id;
            Guid = masterParameterGroup.Key.Guid;
            Name = masterParameterGroup.Caption;
            Comment = masterParameterGroup.Description;
            TableName = masterParameterGroup.TableName;
            Icon = masterParameterGroup.Icon;
            LogData = masterParameterGroup.LogData;
            LogDataTableName = masterParameterGroup.LogDataTableName;
            DefaultParameterId = masterParameterGroup.DefaultParameterId;
            SupportsDesktop = masterParameterGroup.SupportsDesktop;
            var parameters = new List<DataLogParameter>();
            // Parameters come from every group in allParameterGroups, not only the master, so the
            // master's own parameters appear only if it is in that collection. Groups whose
            // Parameters is null are skipped. Example: group A with table TA and 2 parameters plus
            // group B with null Parameters gives 2 entries, both tagged TA.
            foreach (var parameterGroup in allParameterGroups.Where(pg => pg.Parameters != null).ToList())
            {
                // AddRange enumerates this right away, so each parameter gets the TableName of the
                // group currently in the loop.
                IEnumerable<DataLogParameter> parameterGroupParameters = parameterGroup.Parameters.Select(parameter => new DataLogParameter(parameter, parameterGroup.TableName));
                parameters.AddRange(parameterGroupParameters);
            }
            // The list is exposed as read-only, and the readonly field cannot be reassigned after
            // construction.
            Parameters = parameters;
        }
    }
}
