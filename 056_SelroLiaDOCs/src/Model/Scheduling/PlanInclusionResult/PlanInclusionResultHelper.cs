/*
 * Converts between reference objects and text keys of the form referenceGuid^objectGuid, and
 * gathers the objects and amounts that inclusion rules point at. GetObjectKey builds a key and
 * GetObject resolves it back through the connection's reference catalog, so a key written by one
 * can be read by the other. The technology lookups read such a key from a manufacture position's
 * Technology field. The path helpers resolve a ReferencePath from a source value, optionally
 * filtered.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;

using SelroLia.DOCs.References.InclusionRules;

namespace SelroLia.DOCs.Model.Scheduling.PlanInclusionResult
{
	public static class PlanInclusionResultHelper
	{
		/// <summary>
		/// Returns null rather than throwing when the key does not have exactly two parts, either
		/// part is not a Guid, the reference is not in the catalog, or its activity status is not
		/// Normal. For example, "a^b^c" fails at the part count.
		/// </summary>
		public static ReferenceObject GetObject( string objectKey, ServerConnection connection )
		{
			string[] objectKeyArray = objectKey.Split( '^' );
			if( objectKeyArray.Length != 2 )
			{
				return null;
			}

			Guid refereceId;
			if( !Guid.TryParse( objectKeyArray[0], out refereceId ) )
			{
				return null;
			}

			Guid objectid;
			if( !Guid.TryParse( objectKeyArray[1], out objectid ) )
			{
				return null;
			}

			var referenceInfo = connection.ReferenceCatalog.Find( refereceId );
			if( referenceInfo == null || referenceInfo.ActivityStatus != SelroLia.DOCs.Model.Structure.GroupActivityStatus.Normal )
			{
				return null;
			}

			return referenceInfo.CreateReference().Find( objectid );
		}

		public static ReferenceObject GetTechnology( ReferenceObject position )
		{
			// Only objects from the manufacture positions reference carry a Technology field, so
			// null or anything else yields null.
			if( position == null || position.Reference.ParameterGroup.Guid != SelroLia.DOCs.References.ManufacturePositions.ManufacturePositionsReference.ReferenceId )
			{
				return null;
			}

			return GetObject( position[SelroLia.DOCs.References.ManufacturePositions.ManufacturePositionObject.FieldKeys.Technology].Value.ToString(), position.Reference.Connection );
		}

		public static IEnumerable<ReferenceObject> GetTechnologies( IEnumerable<ReferenceObject> positions )
		{
			// Positions without a resolvable technology are dropped, and repeated technologies are
			// collapsed by the type's equality.
			return positions.Select( p => GetTechnology( p ) ).Where( t => t != null ).Distinct();
		}

		public static ReferenceObject SelectPosition( IEnumerable<ReferenceObject> position, ReferenceObject technology )
		{
			// A null technology gives an empty key, so it matches only a position whose Technology
			// text is empty.
			string objectKey = GetObjectKey( technology );

			return position.FirstOrDefault( p => p[SelroLia.DOCs.References.ManufacturePositions.ManufacturePositionObject.FieldKeys.Technology].Value.ToString() == objectKey );
		}

		public static string GetObjectKey( ReferenceObject referenceObject )
		{
			if( referenceObject == null )
			{
				return string.Empty;
			}

			return referenceObject.Reference.ParameterGroup.Guid.ToString() + "^" + referenceObject.SystemFields.Guid.ToString();
		}

		public static IEnumerable<ReferenceObjectValue> GetObjectsByPath( ReferenceObjectValue sourceObject, ReferencePath path, Filter filter = null )
		{
			ObjectValue resultObject = path is null ? ( ObjectValue )sourceObject : sourceObject.Object.GetObjectValue( path );
			if( resultObject.IsObject )
			{
				ReferenceObjectValue resultObjectValue = ( ReferenceObjectValue )resultObject;
				// The filter tests the link when the value has one, and the object otherwise. An
				// absent or invalid filter lets the value through.
				if( filter != null && filter.IsValid() && !filter.Match( ( object )resultObjectValue.Link ?? resultObjectValue.Object ) )
				{
					return Array.Empty<ReferenceObjectValue>();
				}

				return new[] { resultObjectValue };
			}

			if( !resultObject.IsCollection )
			{
				return Array.Empty<ReferenceObjectValue>();
			}

			// Only ReferenceObjectValue entries are kept. Without a filter the result stays a lazy
			// query, and with one it is copied to an array.
			var result = ((ObjectValueCollection)resultObject).Values.OfType<ReferenceObjectValue>();
			if( filter != null && filter.IsValid() )
			{
				result = result.Where( o => filter.Match( ( object )o.Link ?? o.Object ) ).ToArray();
			}

			return result;
		}

		public static IEnumerable<ReferenceObjectValue> GetObjectsByRule( ReferenceObjectValue sourceObject, InclusionRuleElement rule )
		{
			return GetObjectsByPath( sourceObject, rule.ObjectsPath, rule.Filter );
		}

		public static double GetSourceAmount( ReferencePath sourceAmountPath, ReferenceObject sourceObject, ComplexHierarchyLink hierarchLink = null )
		{
			// Defaults to 1.0 when there is no path or the path yields no value, so a missing
			// amount acts as a neutral multiplier.
			double sourceAmount = 1.0;
			if( sourceAmountPath != null )
			{
				ObjectValue amountObject = sourceObject.GetObjectValue( sourceAmountPath, hierarchLink );
				if( amountObject != null )
				{
					sourceAmount = amountObject.ToDouble();
				}
			}

			return sourceAmount;
		}
	}
}
