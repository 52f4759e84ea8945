/*
 * Drops the XML indexes from the tables behind the Procedures and Processes system parameter
 * groups. For each group that exists, it queues two drops into one batch, the PATH index first and
 * the plain XML index second. It then executes the whole batch at once. A group that cannot be
 * loaded contributes no queries. The action is hidden from the setup list.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class DeleteProcessesXmlIndexesAction : SetupAction
	{
		private const string _iX_Procedures_xml_Index = "IX_Procedures_xml";
		private const string _iX_Procedures_xml_PATH_Index = "IX_Procedures_xml_PATH";
		private const string _iX_Processes_xml_Index = "IX_Processes_xml";
		private const string _iX_Processes_xml_PATH_Index = "IX_Processes_xml_PATH";

		protected override void Run( DatabaseSession session )
		{
			ParameterGroupsGateway groupsGateway = new ParameterGroupsGateway( session.Database, DefaultSession );
			Batch batch = new Batch( session.Database );

			ParameterGroup proceduresGroup = groupsGateway.GetParameterGroup( SystemParameterGroups.Procedures, parameters: true );
			if ( proceduresGroup != null )
			{
				// On each table the PATH index is queued before the base XML index, and the batch
				// keeps this order when it runs.
				AddDeleteIndexQuery( batch, proceduresGroup.TableName, _iX_Procedures_xml_PATH_Index );
				AddDeleteIndexQuery( batch, proceduresGroup.TableName, _iX_Procedures_xml_Index );
			}

			ParameterGroup processesGroup = groupsGateway.GetParameterGroup( SystemParameterGroups.Processes, parameters: true );
			if ( processesGroup != null )
			{
				AddDeleteIndexQuery( batch, processesGroup.TableName, _iX_Processes_xml_PATH_Index );
				AddDeleteIndexQuery( batch, processesGroup.TableName, _iX_Processes_xml_Index );
			}

			// The batch runs even when both groups were missing and nothing was queued.
			batch.Execute();
		}

		public override bool Visible => false;

		/// <summary>
		/// Wraps a non-unique drop-index query for the given table and index into a query builder
		/// and appends it to the batch without executing it.
		/// </summary>
		private void AddDeleteIndexQuery( Batch batch, string tableName, string indexName )
		{
			var query = new DropIndexQueryBuilder( tableName, indexName, false, Database );
			batch.AddQuery( query );
		}

		public override string ActionComment => Texts.DeleteProcessesXmlIndexesAction;
	}
}
