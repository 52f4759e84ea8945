/*
 * Reads the objects that one object links to through a link parameter whose targets may sit in any
 * reference table. GetLinkedObjects queries CrossLinks for target group and row ids where this
 * object is master. Then, for each group, it loads the group definition and selects the Guid and
 * default display field of those rows. All results go into one LogLink named after the parameter,
 * and both steps use the caller's opened gateway.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Readers
{
	internal sealed class AnyReferencesLinkedObjectsReader
	{
		/// <summary>
		/// Each alias must match the one passed to AddField, AddOrder and the Where terms of the
		/// same query.
		/// </summary>
		private const string CrossLinksAlias      = "clTable";
		private const string AnyRefLinkedTableAlias = "arLnkTable";

		private readonly DatabaseGateway _openedDatabaseGateway;
		private readonly ParameterGroupsGateway _parameterGroupsGateway;

		public AnyReferencesLinkedObjectsReader ( DatabaseGateway openedDatabaseGateway, ParameterGroupsGateway parameterGroupsGateway )
		{
			_openedDatabaseGateway   = openedDatabaseGateway;
			_parameterGroupsGateway  = parameterGroupsGateway;
		}

		public LogLink GetLinkedObjects ( LinkedObjectsReadParameters loadParams, ParameterGroup linkParameter )
		{
			var result = new LogLink(linkParameter.TableName, linkParameter.Caption);
			// Each entry pairs a target group id with the row ids linked in it; targets from every
			// group are appended to the same LogLink.
			foreach ( var linkReferenceIdWithObjectIds in GetLinksToAnyObjects ( loadParams, linkParameter ) )
			{
				int linkReferenceId = linkReferenceIdWithObjectIds.Key ;
				var linkedObjectIds = linkReferenceIdWithObjectIds.Value;
				var linkedObjects   = GetObjectsByLinks ( linkReferenceId, linkedObjectIds );

				result.LinkedObjects.AddRange(linkedObjects);

			}

			return result;
		}

		/// <summary>
		/// Returns a map from target group id to linked row ids. Ordering by SlaveGroupID is
		/// required: rows of one group must arrive together, or a group seen again would be added
		/// twice and Dictionary.Add would throw.
		/// </summary>
		private Dictionary<int, List<int>> GetLinksToAnyObjects ( LinkedObjectsReadParameters loadParams, ParameterGroup linkParameter )
		{
			var result = new Dictionary<int, List<int>>();
			
			var selectLinkedObjects = SelectQueryBuilder.Create<SystemTables> ( SystemTables.CrossLinks, CrossLinksAlias, _openedDatabaseGateway );
			selectLinkedObjects.AddField<Fields.CrossLinks> ( CrossLinksAlias, Fields.CrossLinks.SlaveGroupID );
			selectLinkedObjects.AddField<Fields.CrossLinks> ( CrossLinksAlias, Fields.CrossLinks.SlaveID      );
			AddWhereGetLinks ( selectLinkedObjects, loadParams, linkParameter );
			selectLinkedObjects.AddOrder<Fields.CrossLinks> ( CrossLinksAlias, Fields.CrossLinks.SlaveGroupID );
			selectLinkedObjects.AddOrder<Fields.CrossLinks> ( CrossLinksAlias, Fields.CrossLinks.SlaveID      );

			// Int32.MinValue marks "no group yet" so the first row always starts a new list; e.g.
			// rows (5,10),(5,11),(7,3) yield {5:[10,11], 7:[3]}.
			int currentLinkReferenceId = Int32.MinValue;
			List<int> linkedObjectIds  = new List<int> ( );
			using ( DbDataReader reader = selectLinkedObjects.ExecuteReader ( ) )
			{
				while ( reader.Read ( ) )
				{
					int linkReferenceId = reader.GetInt32 ( 0 );
					int linkedObjectId  = reader.GetInt32 ( 1 );

					if ( currentLinkReferenceId != linkReferenceId )
					{
						linkedObjectIds = new List<int>();
						result.Add( linkReferenceId, linkedObjectIds );
						currentLinkReferenceId = linkReferenceId;
					}

					linkedObjectIds.Add( linkedObjectId );
				}
			}

			return result;
		}

		private static void AddWhereGetLinks ( QueryBuilder selectLinkedObjects, LinkedObjectsReadParameters loadParams, ParameterGroup linkParameter )
		{
			int masterGroupId = linkParameter.GetMasterGroupId ( );
			int masterId      = loadParams.ObjectId;

			selectLinkedObjects.Where.AddTerm<Fields.CrossLinks> ( CrossLinksAlias, Fields.CrossLinks.MasterGroupID, "=", masterGroupId );
			selectLinkedObjects.Where.AddTerm<Fields.CrossLinks> ( CrossLinksAlias, Fields.CrossLinks.MasterID,      "=", masterId );

			// With SupportDesktop set, only links whose DeleteChangeListID is 0 and whose
			// CreateChangeListID is non-zero are read.
			if ( loadParams.SupportDesktop )
			{
				selectLinkedObjects.Where.AddTerm<Fields.CrossLinks> ( CrossLinksAlias, Fields.CrossLinks.DeleteChangeListID, "=",  0 );
				selectLinkedObjects.Where.AddTerm<Fields.CrossLinks> ( CrossLinksAlias, Fields.CrossLinks.CreateChangeListID, "<>", 0 );
			}
		}

		private List<LogLinkedObject> GetObjectsByLinks ( int linkReferenceId, IReadOnlyCollection<int> linkedObjectIds )
		{
			var result    = new List<LogLinkedObject>();
			// Loads the target group's definition, which supplies the table to query, the caption
			// used as object type and the group Guid.
			var reference = _parameterGroupsGateway.GetParameterGroup ( linkReferenceId, true, false );
			// Single throws unless exactly one parameter has the group's DefaultParameterId; that
			// parameter's field is read as each object's caption.
			var displayField = reference.Parameters.Single(p => p.Key.Id == reference.DefaultParameterId).FieldName;

			var selectLinkedObjects = SelectQueryBuilder.Create ( reference, AnyRefLinkedTableAlias, _openedDatabaseGateway );
			selectLinkedObjects.AddField<SystemFields> ( AnyRefLinkedTableAlias, SystemFields.Guid );
			selectLinkedObjects.AddField               ( AnyRefLinkedTableAlias, selectLinkedObjects.Field(displayField) );

			AddWhereGetObjects( selectLinkedObjects, linkedObjectIds ) ;

			using ( DbDataReader reader = selectLinkedObjects.ExecuteReader ( ) )
			{
				string objectType     = reference.Caption;
				var    referenceObjGuid = reference.Key.Guid;

				while ( reader.Read ( ) )
				{
					Guid   linkedObjectGuid   = reader.GetGuid ( 0 );
					// Column indexes follow the AddField calls above: 0 is the Guid and 1 is the
					// display field; ToString turns whatever type that field has into the caption.
					string linkedObjectCaption = reader[1].ToString();
					// Each target is logged as a CREATE entry carrying the group caption and group
					// Guid along with its own caption and Guid.
					var logLinkedObject        = new LogLinkedObject("CREATE", objectType, referenceObjGuid, linkedObjectCaption, linkedObjectGuid);
					result.Add( logLinkedObject );
				}

			}

			return result;

		}

		private static void AddWhereGetObjects(QueryBuilder selectLinkedObjects, IReadOnlyCollection<int> linkedObjectIds)
		{
			// Restricts the rows to Version 1 and to Ids in the linked id list.
			selectLinkedObjects.Where.AddTerm<SystemFields> ( AnyRefLinkedTableAlias, SystemFields.Version, "=", 1 );
			selectLinkedObjects.Where.AddOneOfTerm<SystemFields> ( AnyRefLinkedTableAlias, SystemFields.Id, linkedObjectIds );
		}
	}
}
