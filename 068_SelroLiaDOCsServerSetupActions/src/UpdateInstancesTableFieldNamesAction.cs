/*
 * Renames four columns of the ObjectsInstances system table by running nested RenameFieldAction
 * instances in sequence. Each nested action receives this session's Database through an object
 * initializer before its Run is called, and every call passes true as the fourth argument.
 */
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.Database;
using DatabaseEngine = SelroLia.DOCs.Database.DatabaseEngine;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Caches;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.Database.DataDefinition;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources.Strings;
using NLog;
using SelroLia.DOCs.Database.Structure;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Declares the action for DatabaseEngine.AllSupported.
	/// </summary>
	[DatabasePlatform(DatabaseEngine.AllSupported)]
	public class UpdateInstancesTableFieldNamesAction : SetupAction
	{
		public UpdateInstancesTableFieldNamesAction()
		{
		}

		#region Protected methods

		protected override void Run(DatabaseSession session)
		{
			// Each rename uses the same table; old and new names are literal strings (this schema's
			// enum has neither), and a rename is skipped where the old column is absent.
			string tableName = SystemTables.ObjectsInstances.EnumToString();

			new RenameFieldAction(tableName, "SourceReferenceID", "SourceReferenceID", true)
			{
				// Database is assigned before Run, as it is for each of the four renames.
				Database = session.Database
			}.Run();

			new RenameFieldAction(tableName, "ObjectsInstancesReferenceID", "ObjectInstanceReferenceID", true)
			{
				Database = session.Database
			}.Run();

			// The renames run one after another, and none reads a name set by another.
			new RenameFieldAction(tableName, "LinkToInstanceID", "ObjectHierarchyReferenceID", true)
			{
				Database = session.Database
			}.Run();

			new RenameFieldAction(tableName, "InstanceToHierarchyLinkID", "InstanceToHierarchyLinkID", true)
			{
				Database = session.Database
			}.Run();
		}

		public override bool Visible => false;

		public override string ActionComment => Texts.UpdateInstancesTableFieldNamesAction;

		#endregion
	}
}
