/*
 * Migrates workflow data to a newer class and link layout. Run moves rows of the old workflow and
 * old task classes to their new classes and sets the type parameter on every workflow row.
 * ConvertExecutorsLink then turns each element-to-executor link into executors object list rows,
 * one per version in which the link applies, plus links from those rows to the original executors.
 * AddExecutorListObject writes one such row and records the generated id on the link, so later
 * versions of the same link reuse it. Last, the old classes, obsolete parameters and the old link
 * group are deleted while the workflow reference is switched inactive.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	/// <summary>
	/// A setup action whose Run performs the conversion; its gateways and queries work through the
	/// inherited Database and DefaultSession.
	/// </summary>
	public class ConvertWorkflowAction : SetupAction
	{
		/// <summary>
		/// Fixed GUIDs for the classes, parameters and parameter groups the conversion looks up;
		/// GetClassIds and the Find calls resolve them to objects in the current database.
		/// </summary>
		private static class Keys
		{
			public static readonly Guid LinkExecutors = new Guid( "c8acb116-c867-47c0-945a-9026c327defb" );
			public static readonly Guid ListElements = new Guid( "ff9b502d-7e19-406f-8164-23420a6d5f0a" );
			public static readonly Guid ClassOldTask = new Guid( "88d905f7-8688-456e-9ef9-159ac97fadf2" );
			public static readonly Guid ClassOldWorkflow = new Guid( "2c2fe8c5-42b8-48cd-8b2f-ae6054b9e7eb" );
			public static readonly Guid ClassTask = new Guid( "2ec16662-72d8-4a63-b0b0-c0cde417730e" );
			public static readonly Guid ClassWorkflow = new Guid( "86d56e00-099c-4c7b-b528-7f2b773dcd26" );
			public static readonly Guid ClassExecutorListObject = new Guid( "c1945865-9ce9-4be1-9f46-e64a7f447033" );
			public static readonly Guid ParameterSolutionNumber = new Guid( "4acad621-55be-4498-8e69-68c7d0799c6f" );
			public static readonly Guid ParameterTaskNumber = new Guid( "0e4c285f-1c0b-466a-b8a2-8367063dfebc" );
			public static readonly Guid ParameterTypeWorkflow = new Guid( "a734e7d4-b582-489e-be1f-37facebae4d9" );
			public static readonly Guid ParameterWorkflowScheme = new Guid( "857137ca-90c3-49bc-8238-590224d4df43" );
			public static readonly Guid LinkExecutor = new Guid( "563ffc80-48f9-484f-aaa6-0876db8fc7c9" );
			public static readonly Guid ListExecutors = new Guid( "d08016e3-8ad6-4ae6-b13c-5e468a88d091" );
		}

		/// <summary>
		/// In-memory copy of one element version row, read by ConvertExecutorsLink and copied into
		/// each executor list row made for that version; WorkflowId holds the element's Reference
		/// field.
		/// </summary>
		private class ElementVersion
		{
			public int Version;
			public bool Actual;
			public int ClientViewId;
			public bool Deleted;
			public int AuthorId;
			public DateTime CreationDate;
			public int EditorId;
			public DateTime EditDate;
			public int WorkflowId;
		}

		/// <summary>
		/// One old executor link of an element, with the workflow versions at which it was added
		/// and removed resolved through the changelist table; 0 in AddedVersion or DeletedVersion
		/// means no changelist row matched.
		/// </summary>
		private class ElementLink
		{
			public int SlaveID;
			/// <summary>
			/// Stays 0 until AddExecutorListObject inserts the first row for this link; after that
			/// it holds that row's DatabaseId.
			/// </summary>
			public int ExecutorId;
			/// <summary>
			/// Each link gets its own new GUID, written into SystemParameter1 of its executor list
			/// rows so the generated DatabaseId of the first row can be found again.
			/// </summary>
			public Guid ExecutorGuid = Guid.NewGuid();
			public int AddedClientViewId;
			public int DeletedClientViewId;
			public int CreatedChangelist;
			public int DeletedChangelist;
			public int AddedVersion;
			public int DeletedVersion;
		}

		public ConvertWorkflowAction()
		{
		}

		protected override void Run( DatabaseSession session )
		{
			var parameterGroupsGateway = new ParameterGroupsGateway( Database, DefaultSession );
			var parametersGateway = new ParametersGateway( Database, DefaultSession );
			var classesGateway = new ClassesGateway( Database, DefaultSession );

			// Loads the workflow parameter group tree with actual slave links; an empty tree means
			// there is nothing to convert, so the action returns without changes.
			ParameterGroupCollection groups = parameterGroupsGateway.GetParameterGroupTree(
                                                                            new GuidKey( SystemParameterGroups.Workflow ),
                                                                            ParameterGroupsGateway.IncludeSlaveLinks.IncludeActual,
                                                                            true );
			if( groups.Count == 0 )
				return;

			// GetClassIds throws unless all five classes exist, so the dictionary indexers below
			// cannot fail on a missing key.
			Dictionary<Guid, int> classIds = GetClassIds();

			ParameterGroup workflowReference = groups.Find( SystemParameterGroups.Workflow );
			if( workflowReference == null )
				throw new NullReferenceException( "workflowReference" );

			ParameterInfo typeParameter = workflowReference.Parameters.Find( Keys.ParameterTypeWorkflow );
			if( typeParameter == null )
				throw new NullReferenceException( "typeParameter" );

			// Rows of the old workflow class are reassigned to the new workflow class in place.
			UpdateQueryBuilder.Create( workflowReference, Database ).SetFieldValue( SystemFields.VersionClassID, classIds[Keys.ClassWorkflow] )
				.WithTerm( SystemFields.VersionClassID, LogicalOperator.Equality.Sql(), classIds[Keys.ClassOldWorkflow] )
				.ExecuteNonQuery( false );

			// The type flag is set after old-class rows are moved to the new workflow class, so
			// the migrated rows are flagged too.
			UpdateQueryBuilder.Create( workflowReference, Database ).SetFieldValue( typeParameter, Database.Escape( true ) )
				.WithTerm( SystemFields.VersionClassID, LogicalOperator.Equality.Sql(), classIds[Keys.ClassWorkflow] )
				.ExecuteNonQuery( false );

			ParameterGroup elementsList = groups.Find( Keys.ListElements );
			if( elementsList == null )
				throw new NullReferenceException( "elementsList" );

			// Element rows of the old task class move to the new task class before
			// ConvertExecutorsLink reads them.
			UpdateQueryBuilder.Create( elementsList, Database ).SetFieldValue( SystemFields.VersionClassID, classIds[Keys.ClassTask] )
				.WithTerm( SystemFields.VersionClassID, LogicalOperator.Equality.Sql(), classIds[Keys.ClassOldTask] )
				.ExecuteNonQuery( false );

			ParameterGroup elementExecutorsLink = groups.Find( Keys.LinkExecutors );
			if( elementExecutorsLink == null )
				throw new NullReferenceException( "elementExecutorsLink" );

			// Executor links are converted while the old link group still exists, because that
			// group is deleted further down.
			ConvertExecutorsLink( groups, workflowReference, elementsList, elementExecutorsLink, classIds[Keys.ClassExecutorListObject] );

			// удаление устаревших объектов
			parameterGroupsGateway.SetReferenceActivityStatus( workflowReference.Key.Id, false );

			// The old classes, the obsolete parameters and the old link group are removed while
			// the reference is marked inactive; it is marked active again at the end.
			classesGateway.DeleteClassObject( new GuidKey( Keys.ClassOldWorkflow ) );

			ParameterInfo workflowSchemeParameter = workflowReference.Parameters.Find( Keys.ParameterWorkflowScheme );
			// These parameters are optional and are skipped when absent, unlike the groups above,
			// whose absence throws.
			if( workflowSchemeParameter != null )
				parametersGateway.DeleteParameterInfo( workflowSchemeParameter.Key.Id );

			classesGateway.DeleteClassObject( new GuidKey( Keys.ClassOldTask ) );

			ParameterInfo taskNumberParameter = elementsList.Parameters.Find( Keys.ParameterTaskNumber );
			if( taskNumberParameter != null )
				parametersGateway.DeleteParameterInfo( taskNumberParameter.Key.Id );

			// Deletes the old executor link group, whose rows ConvertExecutorsLink has already
			// copied.
			parameterGroupsGateway.DeleteParameterGroup( elementExecutorsLink.Key.Id, true );

			ParameterInfo solutionNumberParameter = elementsList.Parameters.Find( Keys.ParameterSolutionNumber );
			if( solutionNumberParameter != null )
				parametersGateway.DeleteParameterInfo( solutionNumberParameter.Key.Id );

			parameterGroupsGateway.SetReferenceActivityStatus( workflowReference.Key.Id, true );
		}

		/// <summary>
		/// Reads all element versions first, then handles one element at a time: it reads the
		/// element's old links, creates an executor list row for each version in which a link
		/// applies, and finally links each created row to the link's original slave. Throws if
		/// either target group is missing.
		/// </summary>
		private void ConvertExecutorsLink( ParameterGroupCollection groups, ParameterGroup workflowReference, ParameterGroup elementsList, ParameterGroup elementExecutorsLink, int executorClassId )
		{
			ParameterGroup executorsObjectList = groups.Find( Keys.ListExecutors );
			if( executorsObjectList == null )
				throw new NullReferenceException( "executorsObjectList" );

			ParameterGroup executorObjectLink = groups.Find( Keys.LinkExecutor );
			if( executorObjectLink == null )
				throw new NullReferenceException( "executorObjectLink" );

			int elementId;
			int version;
			bool actual;
			int clientViewId;
			bool deleted;
			int authorId;
			DateTime creationDate;
			int editorId;
			DateTime editDate;
			int workflowId;

			// Selects every version of every element, ordered by element id and then edit time, so
			// each element's list is in edit order and its first entry is the earliest edited
			// version.
			SelectQueryBuilder selectElementVersions = SelectQueryBuilder.Create( elementsList, Database ).AddField( SystemFields.DatabaseId )
				.AddField( SystemFields.VersionNumber ).AddField( SystemFields.VersionActual ).AddField( SystemFields.VersionClientViewID )
				.AddField( SystemFields.VersionDeleted ).AddField( SystemFields.VersionAuthor ).AddField( SystemFields.VersionCreationTime )
				.AddField( SystemFields.VersionEditor ).AddField( SystemFields.VersionEditTime ).AddField( SystemFields.Reference )
				.AddOrder( SystemFields.DatabaseId ).AddOrder( SystemFields.VersionEditTime );

			// Maps element id to its versions; all rows are read into memory before any link query
			// runs.
			var elements = new Dictionary<int, List<ElementVersion>>();

			using( DbDataReader reader = selectElementVersions.ExecuteReader() )
			{
				while( reader.Read() )
				{
					elementId = reader.GetInt32( 0 );
					version = reader.GetInt32( 1 );
					// Flag columns are read as integers; any positive value counts as true.
					actual = reader.GetInt32( 2 ) > 0;
					clientViewId = reader.GetInt32( 3 );
					deleted = reader.GetInt32( 4 ) > 0;
					authorId = reader.GetInt32( 5 );
					creationDate = reader.GetDateTime( 6 );
					editorId = reader.GetInt32( 7 );
					editDate = reader.GetDateTime( 8 );
					workflowId = reader.GetInt32( 9 );

					List<ElementVersion> versions;
					if( !elements.TryGetValue( elementId, out versions ) )
						elements.Add( elementId, versions = new List<ElementVersion>() );

					versions.Add( new ElementVersion()
					{
						Version = version,
						Actual = actual,
						ClientViewId = clientViewId,
						Deleted = deleted,
						AuthorId = authorId,
						CreationDate = creationDate,
						EditorId = editorId,
						EditDate = editDate,
						WorkflowId = workflowId
					} );
				}
			}

			foreach( var elementItem in elements )
			{
				elementId = elementItem.Key;
				// The workflow id of the earliest version is used to match changelist rows for all
				// of this element's links.
				int linkingElementId = elementItem.Value[0].WorkflowId;

				// Reads the element's old links, those whose MasterID equals the element id, with
				// the client view and changelist ids at which each was added and removed.
				SelectQueryBuilder linkQuery_1 = SelectQueryBuilder.Create( elementExecutorsLink, "executor", Database ).AddField( "executor", LinkSystemFields.SlaveID ).AddField( "executor", LinkSystemFields.AddedClientViewID ).AddField( "executor", LinkSystemFields.RemovedClientViewID ).AddField( "executor", LinkSystemFields.AddedChangelistID ).AddField( "executor", LinkSystemFields.RemovedChangelistID ).AddField( "addedVer", ChangelistObjects.ObjectVersion ).AddField( "deletedVer", ChangelistObjects.ObjectVersion ).WithTerm( "executor", LinkSystemFields.MasterID, LogicalOperator.Equality.Sql(), elementId );

				// A left join with the changelist table finds the workflow object's version
				// recorded for the link's added changelist; when no row matches, AddedVersion
				// becomes 0.
				Join join_1 = linkQuery_1.AddJoin( SystemTables.Changelist, "addedVer", JoinType.LeftOuter, false );
				join_1.On.AddTerm( "addedVer", ChangelistObjects.ObjectTable, LogicalOperator.Equality.Sql(), workflowReference.Key.Id )
							.AddTerm( "addedVer", ChangelistObjects.ObjectID, LogicalOperator.Equality.Sql(), linkingElementId )
							.AddTerm( "addedVer", ChangelistObjects.ChangelistID, LogicalOperator.Equality.Sql(), "executor", LinkSystemFields.AddedChangelistID );

				// Same lookup for the removed changelist; no match gives DeletedVersion 0, which
				// means the link was never removed.
				Join join_2 = linkQuery_1.AddJoin( SystemTables.Changelist, "deletedVer", JoinType.LeftOuter, false );
				join_2.On.AddTerm( "deletedVer", ChangelistObjects.ObjectTable, LogicalOperator.Equality.Sql(), workflowReference.Key.Id )
							.AddTerm( "deletedVer", ChangelistObjects.ObjectID, LogicalOperator.Equality.Sql(), linkingElementId )
							.AddTerm( "deletedVer", ChangelistObjects.ChangelistID, LogicalOperator.Equality.Sql(), "executor", LinkSystemFields.RemovedChangelistID );

				List<ElementLink> links = new List<ElementLink>();
				using( DbDataReader reader = linkQuery_1.ExecuteReader() )
				{
					while( reader.Read() )
					{
						links.Add( new ElementLink()
						{
							SlaveID = reader.GetInt32( 0 ),
							AddedClientViewId = reader.GetInt32( 1 ),
							DeletedClientViewId = reader.GetInt32( 2 ),
							CreatedChangelist = reader.GetInt32( 3 ),
							DeletedChangelist = reader.GetInt32( 4 ),
							AddedVersion = reader.IsDBNull( 5 ) ? 0 : reader.GetInt32( 5 ),
							DeletedVersion = reader.IsDBNull( 6 ) ? 0 : reader.GetInt32( 6 )
						} );
					}
				}

				// Elements without links produce no executor rows.
				if( links.Count == 0 )
					continue;

				foreach( ElementVersion versionItem in elementItem.Value )
				{
					foreach( ElementLink linkItem in links )
					{
						// A link added inside a client view goes only to that view's non-actual
						// versions; for example, a link with AddedClientViewId 7 is copied only to
						// versions with ClientViewId 7 and Actual false.
						if( linkItem.AddedClientViewId > 0 )
						{
							if( !versionItem.Actual && versionItem.ClientViewId == linkItem.AddedClientViewId )
								AddExecutorListObject( executorsObjectList, elementId, versionItem, linkItem, executorClassId );
						}
						else
						{
							// Otherwise the link applies from AddedVersion up to, but not
							// including, DeletedVersion. Example: AddedVersion 2, DeletedVersion 3
							// and versions 1, 2, 3 give a row for version 2 only, since version 1
							// fails 2 > 1 and version 3 fails 3 <= 3. AddedVersion 0 passes every
							// version.
							if( linkItem.AddedVersion > versionItem.Version )
								continue;

							if( linkItem.DeletedVersion > 0 && linkItem.DeletedVersion <= versionItem.Version )
								continue;

							// A link removed in a client view is also left out of that view's
							// non-actual versions.
							if( linkItem.DeletedClientViewId > 0 && linkItem.DeletedClientViewId == versionItem.ClientViewId && !versionItem.Actual )
								continue;

							AddExecutorListObject( executorsObjectList, elementId, versionItem, linkItem, executorClassId );
						}
					}
				}

				// Each link that produced at least one executor row gets one link row from that
				// row's DatabaseId to the original slave, with the original client view and
				// changelist ids; links still at ExecutorId 0 matched no version and are skipped.
				foreach( ElementLink linkItem in links )
				{
					if( linkItem.ExecutorId == 0 )
						continue;

					InsertQueryBuilder.Create( executorObjectLink, Database )
						.SetFieldValue( LinkSystemFields.MasterID, linkItem.ExecutorId )
						.SetFieldValue( LinkSystemFields.SlaveID, linkItem.SlaveID )
						.SetFieldValue( LinkSystemFields.AddedClientViewID, linkItem.AddedClientViewId )
						.SetFieldValue( LinkSystemFields.RemovedClientViewID, linkItem.DeletedClientViewId )
						.SetFieldValue( LinkSystemFields.AddedChangelistID, linkItem.CreatedChangelist )
						.SetFieldValue( LinkSystemFields.RemovedChangelistID, linkItem.DeletedChangelist )
						.ExecuteNonQuery( false );
				}
			}
		}

		/// <summary>
		/// Inserts one executors object list row for the given element version and link, copying
		/// the version's fields and setting the executor class id.
		/// </summary>
		private void AddExecutorListObject( ParameterGroup executorsObjectList, int elementId, ElementVersion version, ElementLink link, int executorClassId )
		{
			var updateQuery = InsertQueryBuilder.Create( executorsObjectList, Database );
			updateQuery.SetFieldValue( SystemFields.SystemParameter1, updateQuery.Escape( link.ExecutorGuid ) );
			updateQuery.SetFieldValue( SystemFields.Reference, elementId );
			updateQuery.SetFieldValue( SystemFields.VersionNumber, version.Version );
			updateQuery.SetFieldValue( SystemFields.VersionActual, version.Actual ? 1 : 0 );
			updateQuery.SetFieldValue( SystemFields.VersionClientViewID, version.ClientViewId );
			updateQuery.SetFieldValue( SystemFields.VersionClassID, executorClassId );
			updateQuery.SetFieldValue( SystemFields.VersionDeleted, version.Deleted ? 1 : 0 );
			updateQuery.SetFieldValue( SystemFields.VersionAuthor, version.AuthorId );
			updateQuery.SetFieldValue( SystemFields.VersionCreationTime, updateQuery.Escape( version.CreationDate.Correct( false ) ) );
			updateQuery.SetFieldValue( SystemFields.VersionEditor, version.EditorId );
			updateQuery.SetFieldValue( SystemFields.VersionEditTime, updateQuery.Escape( version.EditDate.Correct( false ) ) );
			// The first row of a link gets a generated DatabaseId, found again through the link's
			// GUID in SystemParameter1 and stored in link.ExecutorId; later rows for the same link
			// are inserted with that id, so all versions of one executor object share a
			// DatabaseId.
			if( link.ExecutorId == 0 )
			{
				updateQuery.AddGenerateKey( SystemFields.DatabaseId );
				updateQuery.IdentityReader = IdentityReader.SearchByGuid( updateQuery.Field( SystemFields.DatabaseId ),
															updateQuery.Field( SystemFields.SystemParameter1 ), link.ExecutorGuid );
				link.ExecutorId = updateQuery.ExecuteInt();
			}
			else
			{
				updateQuery.SetFieldValue( SystemFields.DatabaseId, link.ExecutorId );
				updateQuery.ExecuteNonQuery( false );
			}
		}

		/// <summary>
		/// Resolves the five class GUIDs to the integers read from the second selected column of
		/// the classes table. Throws ApplicationException unless all five are found, so callers can
		/// index the result directly; a GUID returned twice would make Add throw.
		/// </summary>
		private Dictionary<Guid, int> GetClassIds()
		{
			Guid[] keys = new Guid[]
			{
				Keys.ClassWorkflow, Keys.ClassOldWorkflow, Keys.ClassTask, Keys.ClassOldTask, Keys.ClassExecutorListObject
			};
			Dictionary<Guid, int> classIds = new Dictionary<Guid, int>( keys.Length );

			var classesQuery = SelectQueryBuilder.Create<SystemTables>( SystemTables.Classes, Database )
				.AddField( Classes.ClassID ).AddField( Classes.ObjectTable )
				.WithOneOfTerm( Classes.ClassID, keys );

			using( DbDataReader reader = classesQuery.ExecuteReader() )
			{
				while( reader.Read() )
					classIds.Add( reader.GetGuid( 0 ), reader.GetInt32( 1 ) );
			}

			if( classIds.Count != keys.Length )
				throw new ApplicationException();

			return classIds;
		}

		/// <summary>
		/// The display text for the action comes from the project resources.
		/// </summary>
		public override string ToString()
		{
			return Properties.Resources.ConvertWorkflowAction;
		}

		/// <summary>
		/// A fixed name, independent of the localized ToString text.
		/// </summary>
		public override string TransactionName
		{
			get
			{
				return "ConvertWorkflow";
			}
		}
	}
}
