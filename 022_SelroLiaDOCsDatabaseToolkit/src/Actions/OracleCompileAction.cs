/*
 * On Oracle only, recompiles each object named by a member of TEnum that AutoCreationHelper allows
 * to be auto-created and reports as supported for the combined Oracle 11g/12c engine value. Each
 * one gets an ALTER <objectType> "<NAME>" COMPILE statement. Any other server throws
 * PlatformNotSupportedException before any statement runs.
 */
namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	using System;
	using Common;
	using Common.CustomAttributes;
	using Database;
	using AutoCreationHelper = SelroLia.DOCs.Database.AutoCreationHelper;
	using DatabaseEngine = SelroLia.DOCs.Database.DatabaseEngine;

	public class OracleCompileAction<TEnum> : SetupAction
	{
		string _objectType;
		public OracleCompileAction(string objectType)
		{
			_objectType = objectType;
		}

		protected override void Run(DatabaseSession session)
		{
			ToolkitLogger.NLog.Trace("OracleCompileAction");
			if (session.Database.DatabaseServer != DatabaseServerType.Oracle)
				throw new PlatformNotSupportedException($"{session.Database.DatabaseServer}");

			var databaseEngine = DatabaseEngine.Oracle11g | DatabaseEngine.Oracle12c;
			foreach (var value in Enum.GetValues(typeof(TEnum)))
			{
				// A member named "Count" and proc_ConvertInheritNomenclatureClasses are always
				// skipped.
				if (value.ToString() != "Count"
					&& !value.Equals(Setup.StoredProcedures.proc_ConvertInheritNomenclatureClasses)
					&& AutoCreationHelper.CanAutoCreate(value)
					&& AutoCreationHelper.Supports(value, databaseEngine))
				{
					ToolkitLogger.NLog.Trace($" Name: {value}, Object type: {_objectType}");
					// Quoted Oracle identifiers are case-sensitive, so the name is upper-cased to
					// match objects stored under upper-case names.
					Database.ExecuteNonQuery($"ALTER {_objectType} \"{value.ToString().ToUpper()}\" COMPILE", 120);
				}
			}
		}

		public override bool Visible
		{
			get { return false; }
		}
	}
}
