/*
 * Declares the internal contract for the extended data a procedure keeps alongside its reference
 * objects: its run dialog and dialog collection, variable templates, per-object event handlers and
 * parameter values. Callers read and write that data keyed by a ReferenceObject, and for
 * parameters also by a parameter Guid. Bulk operations take Guid maps, so copying or re-keying
 * data across objects follows whatever map the caller builds.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.ParameterEditors;
using SelroLia.DOCs.Model.References.ProcessActions;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Expressions;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes.Classifications;
using SelroLia.DOCs.Model.Processes.Ddl;
using SelroLia.DOCs.Model.Processes.Dialogs;
using SelroLia.DOCs.Model.Processes.Enums;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using SelroLia.DOCs.Model.Processes.Objects.Exceptions;
using SelroLia.DOCs.Model.Processes.Parameters;
using SelroLia.DOCs.Model.Processes.Variables;

namespace SelroLia.DOCs.Model.Processes.Objects
{
	internal interface IProcedureExtendedDataAdapter : IExtendedDataAdapter
	{
		DialogData RunDialog { get; }
		Guid RunDialogGuid { get; set; }
		DialogDataCollection Dialogs { get; }
		VariablesTemplateCollection VariableTemplates { get; }
		bool GetIsModified( ReferenceObject ro );

		/// <summary>
		/// There are two remap forms: CopyData maps each Guid to a target object, and ChangeData
		/// maps old Guids to new Guids.
		/// </summary>
		void CopyData( Dictionary<Guid, ReferenceObject> map );
		void ChangeData( Dictionary<Guid, Guid> map );
		IEnumerable<ProcessEventHandlerCollection> GetHandlers( ReferenceObject ro );
		ProcessEventHandlerCollection GetHandlers( ReferenceObject ro, ProcessEvent processEvent );
		ICollection<ParameterValueCollection> GetParameterValues( ReferenceObject ro );
		/// <summary>
		/// GetParameterValue returns an array of values, while the Internal variant returns the
		/// whole collection for the same object and parameter Guid.
		/// </summary>
		ParameterValue[] GetParameterValue( ReferenceObject ro, Guid parameterGuid );
		ParameterValueCollection GetParameterValueInternal( ReferenceObject ro, Guid parameterGuid );
		ObjectParameterValueCollection[] GetParameters();

		ParameterValueCollection SetParameterValue( ReferenceObject ro, ProcessParameterInfo parameter, ParameterValue value );
		void RemoveParameterValue( ReferenceObject ro, ProcessParameterInfo parameter );
		DialogUsingCollection GetDialogs( References.ReferenceObject ro );
		void ReplaceVariableEntries( ProcessVariable variable, string oldName );
		void ReplaceExtendedData( ProcedureReferenceObject prototype, Dictionary<Guid, Guid> replaceMap );

		void RemoveDialog( DialogData dialog );
		void RemoveVariable( ProcessVariable variable );
		void RemoveExtendedData( ReferenceObject ro );
	}
}
