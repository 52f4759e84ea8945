/*
 * Loads signatures for groups of reference objects, with a synchronous and an asynchronous entry
 * point. A read-only list holding one object goes straight to that object's own Signatures load or
 * reload. Any other input is passed to Prepare, which filters the objects, groups them by
 * reference id, and builds one id-with-version table plus an id-to-object map per reference. A
 * single server call then fetches signatures for all tables, and Update hands the results back to
 * the matching objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Internal
{
	internal static class ReferenceSignatureLoader
	{
		public static void LoadSignatures( IEnumerable<ReferenceObject> objects, bool reload )
		{
			if ( objects == null )
				return;

			// The single-object shortcut applies only to read-only lists. Any other one-item
			// enumerable takes the batch path, where the eligibility filter in Prepare also
			// applies.
			if ( objects is IReadOnlyList<ReferenceObject> referenceList )
			{
				if ( referenceList.Count == 0 )
					return;

				if ( referenceList.Count == 1 )
				{
					if ( reload )
						referenceList[ 0 ]?.Signatures.Reload();
					else
						referenceList[ 0 ]?.Signatures.Load();

					return;
				}
			}

			( List<DynamicDataTable> objectCollection, Dictionary<int, Dictionary<int, ReferenceObject>> referenceObjectMap ) = Prepare( objects, reload, out ServerConnection connection );
			if ( objectCollection.Count == 0 )
				return;

			DynamicDataSet data = new DynamicDataSet( objectCollection );
			Dictionary<int, SignatureCollection> referenceSignatureMap = connection.Server.GetObjectsSignatures( data, null );
			Update( referenceSignatureMap, referenceObjectMap );
		}

		public static async ValueTask LoadSignaturesAsync( IEnumerable<ReferenceObject> objects, bool reload, CancellationToken token )
		{
			if ( objects == null )
				return;

			if ( objects is IReadOnlyList<ReferenceObject> referenceList )
			{
				if ( referenceList.Count == 0 )
					return;

				if ( referenceList.Count == 1 )
				{
					// The pattern match also skips a null element, just as the null-conditional
					// calls do in the synchronous path.
					if ( referenceList[ 0 ] is ReferenceObject referenceObject )
					{
						if ( reload )
							await referenceObject.Signatures.ReloadAsync( token ).ConfigureAwait( false );
						else
							await referenceObject.Signatures.LoadAsync( token ).ConfigureAwait( false );
					}

					return;
				}
			}

			( List<DynamicDataTable> objectCollection, Dictionary<int, Dictionary<int, ReferenceObject>> referenceObjectMap ) = Prepare( objects, reload, out ServerConnection connection );
			if ( objectCollection.Count == 0 )
				return;

			DynamicDataSet data = new DynamicDataSet( objectCollection );
			Dictionary<int, SignatureCollection> referenceSignatureMap = await connection.Server.GetObjectsSignaturesAsync( data, token ).ConfigureAwait( false );
			Update( referenceSignatureMap, referenceObjectMap );
		}

		private static (List<DynamicDataTable>, Dictionary<int, Dictionary<int, ReferenceObject>>) Prepare( IEnumerable<ReferenceObject> objects, bool reload, out ServerConnection connection )
		{
			// Groups by reference id; already loaded records are skipped unless reload is set.
			var groups = from ro in objects where ro is object && !ro.IsNew && ro.IsMaster && ro.Reference.ParameterGroup.SupportsSignature && ( reload || !ro.Signatures.IsLoaded ) group ro by ro.Reference.Id;

			List<DynamicDataTable> objectCollection = new List<DynamicDataTable>();

			Dictionary<int, Dictionary<int, ReferenceObject>> referenceObjectMap = new Dictionary<int, Dictionary<int, ReferenceObject>>();
			connection = null;

			foreach ( IGrouping<int, ReferenceObject> group in groups )
			{
				IReadOnlyList<ReferenceObject> references = group.TakeReadOnlyList();
				// Every group uses the connection of the first object in the first group.
				if ( connection is null )
					connection = references[ 0 ].Reference.Connection;

				( Dictionary<int, ReferenceObject> objectsMap, DynamicDataTable table ) = Internal.Loaders.ObjectsTableMapper.CreateIdWithVersionTable( group.Key, references );

				// Grouping yields each reference id once, so this Add does not meet a duplicate
				// key.
				referenceObjectMap.Add( group.Key, objectsMap );
				objectCollection.Add( table );
			}

			return (objectCollection, referenceObjectMap);
		}

		private static void Update( Dictionary<int, SignatureCollection> referenceSignatureMap, Dictionary<int, Dictionary<int, ReferenceObject>> referenceObjectMap )
		{
			// A null response leaves every object unchanged.
			if ( referenceSignatureMap is null )
				return;

			foreach ( KeyValuePair<int, SignatureCollection> reference in referenceSignatureMap )
			{
				// Reference ids in the response that were not requested are ignored. Objects of a
				// requested reference that is missing from the response are left untouched.
				if ( referenceObjectMap.TryGetValue( reference.Key, out Dictionary<int, ReferenceObject> objectsMap ) )
				{
					var signatureMap = new Dictionary<int, List<Signature>>();

					// Groups this reference's signatures by ObjectId. For example, signatures for
					// objects 5, 5 and 9 give 5 → two entries and 9 → one entry.
					foreach ( Signature signature in (List<Signature>)reference.Value )
					{
						if ( !signatureMap.TryGetValue( signature.ObjectId, out List<Signature> collection ) )
						{
							collection = new List<Signature>();
							signatureMap.Add( signature.ObjectId, collection );
						}

						collection.Add( signature );
					}

					// Every requested object of this reference receives a list, which is empty
					// when the server returned nothing for its id.
					foreach ( ReferenceObject value in objectsMap.Values )
					{
						signatureMap.TryGetValue( value.Id, out List<Signature> signatureList );
						value.Signatures.SetSignatures( (IReadOnlyList<Signature>)signatureList ?? Array.Empty<Signature>() );
					}
				}
			}
		}
	}
}
