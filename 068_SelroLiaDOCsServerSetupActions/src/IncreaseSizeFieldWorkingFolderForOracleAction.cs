/*
 * Oracle-only counterpart of the WorkingFolder resize. It alters ClientViews.WorkingFolder to a
 * 1000-character NVarChar and sets the empty-string default in the same builder call, instead of
 * adding a separate named constraint.
 */
using System;
using System.Data;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Structure;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	internal class IncreaseSizeFieldWorkingFolderForOracleAction : SetupAction
	{
		public IncreaseSizeFieldWorkingFolderForOracleAction()
		{
			ActionGuid = new Guid("731094B5-7A80-4046-ABBA-BB959E59E442");
			ActionComment = ServerResources.Strings.Texts.FixWorkingFolderDefaultValue;
		}

		protected override void Run(DatabaseSession session)
		{
			// Any other server type raises InvalidOperationException, with the server type's name
			// as the message.
			if (DatabaseServer != DatabaseServerType.Oracle)
				throw new InvalidOperationException(DatabaseServer.EnumToString());

			new AlterFieldQueryBuilder(SystemTables.ClientViews, ClientViews.WorkingFolder, ParameterTypeId.NVarChar, Database)
			{
				Size = 1000,
				Add = false,
				DefaultValue = Database.ValuesManager.EmptyStringValue
			}.TryExecuteNonQuery(false, true, IsolationLevel.Unspecified);
		}
	}
}
