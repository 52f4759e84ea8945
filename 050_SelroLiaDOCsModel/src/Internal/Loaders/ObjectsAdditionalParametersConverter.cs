/*
 * Refreshes objects that already exist instead of creating new ones. Each row's id is looked up in
 * the map supplied by the loader, and rows with unknown ids yield null. For a matched object, the
 * converter may update its child flags, then writes the requested parameter columns present in the
 * table, and finally applies the checked relations for that row.
 */
namespace SelroLia.DOCs.Model.Internal.Loaders
{
	using System.Collections.Generic;
	using System.Linq;
	using Data;
	using References;
	using Parameters;

	sealed class ObjectsAdditionalParametersConverter : ObjectConverter
	{
		private readonly Dictionary<int, ReferenceObject> _objectMap;

		/// <summary>
		/// The base is given the map's first object, so an empty map makes First throw.
		/// </summary>
		public ObjectsAdditionalParametersConverter( Dictionary<int, ReferenceObject> objectMap, LoadSettings loadSettings, System.Threading.CancellationToken token ) :
			base( objectMap.Values.First(), loadSettings, token )
		{
			_objectMap = objectMap;
		}

		protected override ReferenceObject CreateObjectCore( ObjectsMapping table, int row, ReferenceObject parentObject, LoadSettings loadSettings )
		{
			int id = table.GetObjectId( row );

			if( !_objectMap.TryGetValue( id, out var result ) )
			{
				return null;
			}

			if( loadSettings.OmitHasChildrenCheck != null )
			{
				UpdateHasChildren( table, row, result );
			}
			ReferenceObjectParameters parameters = (ReferenceObjectParameters)result.ParameterValues;
			// Only parameters that were both requested and returned as columns are updated; any
			// others keep their current values.
			foreach( int parameterId in loadSettings._parameters )
			{
				if( table.Parameters.TryGetValue( parameterId, out var column ) )
				{
					parameters.UpdateParameter( parameterId, column, row );
				}
			}
			table.CheckedRelations?.SetCheckedRelations( row, result );

			return result;
		}

		/// <summary>
		/// Uses the same encoding as MainObjectReadAction: negative leaves the flags unchanged, 0,
		/// 1 or 2 set them.
		/// </summary>
		private static void UpdateHasChildren( ObjectsMapping table, int row, ReferenceObject result )
		{
			int hasChildren = table.GetHasChildren( row );
			if( hasChildren >= 0 )
			{
				ReferenceObjectInfo info = result._baseObject.ObjectInfo;
				info.HasChildren = hasChildren > 0;
				info.HasSubfolders = ( hasChildren == 2 );
			}
		}
	}
}
