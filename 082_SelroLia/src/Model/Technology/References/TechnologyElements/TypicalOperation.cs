/*
 * A typical operation that mirrors process-level variable data in its own table and keeps its
 * child TypicalStep objects consistent with it. CreateVariableData adds a row for each incoming
 * entry whose GUID is not already referenced, then forwards just the added entries to each step.
 * RemoveVariableData deletes rows by the GUID of the referenced entry. OnLinkChanged makes any
 * removal of a row from the table, whoever triggers it, also remove the referenced entry from
 * every child step.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;
using SelroLia.Model.Technology.References.TechnologyElements.VariableData;
using SelroLia.Technology;

namespace SelroLia.Model.Technology.References.TechnologyElements
{
	public class TypicalOperation : StructuredTechnologicalOperation, ITypicalOperation
	{
		internal TypicalOperation( SelroLia.Technology.References.TechnologicalProcessReference reference ) :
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
				return Links.ToMany.FirstOrDefault( l => l.LinkGroup.Guid == TechnologyElementToManyTables.VariableData ) as
					   OneToManyTable;
			}
		}

		public void CreateVariableData( System.Collections.Generic.IEnumerable<TPVariableDataObject> tpVariableData )
		{
			if ( tpVariableData == null )
				return;

			VariableData.Objects.Load();
			VariableDataReference vdReference = VariableData.LinkReference as VariableDataReference;
			System.Collections.Generic.List<TPVariableDataObject> newData = new System.Collections.Generic.List<TPVariableDataObject>();
			foreach ( TPVariableDataObject tpVarData in tpVariableData )
			{
				// Skips entries already referenced by a row with the same GUID, so repeated calls
				// add nothing twice; rows with a null name are ignored in this check.
				if ( !VariableData.OfType<OperationVariableDataObject>().Any( o => o.Name.Value != null && o.Name.Value.SystemFields.Guid == tpVarData.SystemFields.Guid ) )
				{
					OperationVariableDataObject newReferenceObject = (OperationVariableDataObject) vdReference.CreateReferenceObject( vdReference.Classes.OperationVariableData );
					newReferenceObject.Name.Value = tpVarData;
					newReferenceObject.EndChanges();
					newData.Add( tpVarData );
				}
			}

			// Example: if three entries arrive and two already exist, only the third is added and
			// only that one is sent to the steps.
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
			// The array snapshot allows deletion while iterating; each deletion then reaches
			// OnLinkChanged below.
			foreach ( OperationVariableDataObject dataObject in VariableData.OfType<OperationVariableDataObject>().Where( o => o.Name.GetGuid() == tpVariableData.SystemFields.Guid ).ToArray() )
			{
				dataObject.Delete();
			}
		}

		public void ModifyOperation( Action<ITypicalOperation> action )
		{
			this.Modify( o => action( o ) );
		}

		protected override void OnLinkChanged( LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject )
		{
			// Reacts only to removals from this operation's variable-data table; additions and
			// other link groups pass straight to the base.
			if ( link != null && link.LinkGroup == VariableData.LinkGroup && removedObject != null )
			{
				foreach ( TypicalStep step in Children.OfType<TypicalStep>() )
				{
					// The removed object is cast to an operation row, and the process-level entry
					// it referenced is what the steps are asked to remove.
					step.Modify( s => s.RemoveVariableData( ( (OperationVariableDataObject) removedObject ).Name.Value ) );
				}
			}

			// Called on every path, after the step cleanup, so the base class always sees the
			// change.
			base.OnLinkChanged( link, addedObject, removedObject );
		}
	}
}
