/*
 * Keeps a typical process's variable data table in step with its produced DSE links. Linking a DSE
 * creates a variable-data record for it unless one already exists. Unlinking a DSE deletes the
 * records that link only that DSE and removes it from the others. Removing a variable-data record
 * also removes it from each typical operation of the process.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.Model.Technology.References.TechnologyElements.VariableData;
using SelroLia.Technology;

namespace SelroLia.Model.Technology.References.TechnologyElements
{
	public class TypicalProcess : StructuredTechnologicalProcess
	{
		internal TypicalProcess( SelroLia.Technology.References.TechnologicalProcessReference reference ) :
			base( reference )
		{
		}

		public OneToManyTable VariableData
		{
			get
			{
				// Yields null when no to-many link has the variable-data group Guid, or when that
				// link is not a OneToManyTable.
				return Links.ToMany.FirstOrDefault( l => l.LinkGroup.Guid == TechnologyElementToManyTables.VariableData ) as
					   OneToManyTable;
			}
		}

		/// <summary>
		/// Отключает операции по добавлению данных в переменные данные в случае, если DSE добавляется автоматически (например, при статусе) 
		/// </summary>
		internal bool LockVariableData { get; set; }

		protected override void OnLinkChanged( LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject )
		{
			if ( link != null )
			{
				// While LockVariableData is set, produced-DSE changes skip the variable-data sync,
				// and the base handler still runs.
				if ( link.LinkGroup == ProducedDSEGroup.LinkGroup && !LockVariableData )
				{
					if ( addedObject != null )
					{
						TPVariableDataObject[] tpVarData = FindVariableDataContainingDse( addedObject );
						// A DSE that any record already links gets no second record.
						if ( tpVarData == null || tpVarData.Length == 0 )
						{
							VariableDataReference vdReference = VariableData.LinkReference as VariableDataReference;
							TPVariableDataObject newReferenceObject = (TPVariableDataObject) vdReference.CreateReferenceObject( vdReference.Classes.TPVariableData );
							newReferenceObject.LinkedDSE.AddLinkedObject( addedObject );
							newReferenceObject.EndChanges();
						}
					}

					if ( removedObject != null )
					{
						VariableData.Objects.Load();
						foreach ( TPVariableDataObject tpVarData in FindVariableDataContainingDse( removedObject ) )
						{
							// When the removed DSE is the record's only loaded link, the record is
							// deleted rather than left with no DSE.
							if ( tpVarData.LinkedDSE.Objects.CountLoaded == 1 )
							{
								tpVarData.Delete();
							}
							else
							{
								tpVarData.Modify( o => o.LinkedDSE.RemoveLinkedObject( removedObject ) );
							}
						}
					}
				}
				else if ( link.LinkGroup == VariableData.LinkGroup && removedObject != null )
				{
					foreach ( ITypicalOperation operation in GetOperations( false ).OfType<ITypicalOperation>() )
					{
						operation.ModifyOperation( o => o.RemoveVariableData( removedObject as TPVariableDataObject ) );
					}
				}
			}

			// Runs after the sync for every link change, including a null link.
			base.OnLinkChanged( link, addedObject, removedObject );
		}

		#region CORE-37149

		private TPVariableDataObject[] FindVariableDataContainingDse( ReferenceObject referenceObject )
		{
			// Both sync branches therefore require a nomenclature object; any other object throws.
			if ( referenceObject == null || referenceObject.Reference.ParameterGroup.Guid != SystemParameterGroups.Nomenclature )
				throw new ArgumentOutOfRangeException( nameof( referenceObject ) );

			VariableData.Objects.Load();
			return VariableData.Objects.OfType<TPVariableDataObject>().Where( o =>
			{
				o.LinkedDSE.Objects.Load();
				// Matches by system Guid, so a different instance of the same object still counts
				// as contained.
				return o.LinkedDSE.Any( dse => dse.SystemFields.Guid == referenceObject.SystemFields.Guid );
			} ).ToArray();
		}

		#endregion
	}
}
