/*
 * Runs a versioned update script for a database object, taking the name and version from the enum
 * value's text split on underscores. That pair picks the resource name and the progress text, and
 * the action stays hidden from the list.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.Database.Objects;
using DatabaseEngine = SelroLia.DOCs.Database.DatabaseEngine;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class UpdateDatabaseObjectAction<TObjectEnum> : CreateDatabaseObjectAction<TObjectEnum>
	{
		public UpdateDatabaseObjectAction(TObjectEnum updateAction, DatabaseEngine engine)
			: base(updateAction, null, engine, "", RDBMSItemType.UnknownRDBMSItem)
		{
		}

		protected override string Resource
		{
			get
			{
				// The enum value must contain an underscore; for example Foo_2 yields object Foo,
				// version 2 and resource "Update.Version_2.Foo".
				string[] parts = _object.ToString().Split('_');
				string objectName = parts[0];
				string version = parts[1];
				return string.Format("Update.Version_{0}.{1}", version, objectName);
			}
		}

		public override string ToString()
		{
			string[] parts = _object.ToString().Split('_');
			return string.Format(Properties.Resources.UpdatingVersion, parts[0], parts[1]);
		}

		public override bool Visible { get { return false; } }
	}
}
