/*
 * A typical assembly operation that keeps its own variable-data table in step with variable-data
 * entries supplied by the process, and passes new entries down to its typical steps.
 * CreateVariableData adds one operation row for each incoming entry that is not yet referenced. It
 * then hands only those newly added entries to every child TypicalStep inside Modify.
 * RemoveVariableData deletes the rows that reference a given entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;
using SelroLia.Model.Technology.References.TechnologyElements.VariableData;
using SelroLia.Technology;

namespace SelroLia.Model.Technology.References.TechnologyElements
{
	public class TypicalAssemblyTechnologicalOperation : StructuredTypicalGroupOperation, ITypicalOperation
	{
		internal TypicalAssemblyTechnologicalOperation( SelroLia.Technology.References.TechnologicalProcessReference reference ) :
			base( reference )
		{
		}

		public TypicalProcess TypicalProcess
		{
			get { return Process as TypicalProcess; }
		}

		string ITypicalOperation.Name
		{
			get { return (string) Name; }
		}

		string ITypicalOperation.Code
		{
			get { return (string) Code; }
		}

		public OneToManyTable VariableData
		{
			get
			{
				// Null when the object has no link table with the variable-data GUID.
				return Links.ToMany.FirstOrDefault( l => l.LinkGroup.Guid == TechnologyElementToManyTables.VariableData ) as
					   OneToManyTable;
			}
		}

		public void CreateVariableData( IEnumerable<TPVariableDataObject> tpVariableData )
		{
			if ( tpVariableData == null )
				return;

			VariableData.Objects.Load();
			VariableDataReference vdReference = VariableData.LinkReference as VariableDataReference;
			List<TPVariableDataObject> newData = new List<TPVariableDataObject>();
			foreach ( TPVariableDataObject tpVarData in tpVariableData )
			{
				// Duplicate check by entry GUID; rows with no name value never count as a match.
				if ( !VariableData.OfType<OperationVariableDataObject>().Any( o => o.Name.Value != null && o.Name.Value.SystemFields.Guid == tpVarData.SystemFields.Guid ) )
				{
					OperationVariableDataObject newReferenceObject = (OperationVariableDataObject) vdReference.CreateReferenceObject( vdReference.Classes.OperationVariableData );
					newReferenceObject.Name.Value = tpVarData;
					newReferenceObject.EndChanges();
					newData.Add( tpVarData );
				}
			}

			// Steps are loaded and modified only when at least one row was actually added.
			if ( newData.Count > 0 )
			{
				Children.Load();
				foreach ( TypicalStep step in Children.OfType<TypicalStep>() )
				{
					step.Modify( s => s.CreateVariableData( newData ) );
				}
			}
		}
		public void RemoveVariableData( TPVariableDataObject tpVariableData )
		{
			if ( tpVariableData == null )
				return;

			VariableData.Objects.Load();
			// ToArray takes a snapshot first, so deleting rows does not change the sequence being
			// enumerated.
			foreach ( OperationVariableDataObject dataObject in VariableData.OfType<OperationVariableDataObject>().Where( o => o.Name.GetGuid() == tpVariableData.SystemFields.Guid ).ToArray() )
			{
				dataObject.Delete();
			}
		}

		public void ModifyOperation( Action<ITypicalOperation> action )
		{
			// Lets callers that hold only the ITypicalOperation interface run an edit inside this
			// object's Modify.
			this.Modify( o => action( o ) );
		}
	}
}
