/*
 * Recompiles Oracle objects named after the values of the enum TEnum by issuing ALTER <objectType>
 * "<NAME>" COMPILE for each value. Run throws PlatformNotSupportedException for any other server.
 * It skips the value named Count, one listed stored procedure, and every value that
 * AutoCreationHelper rejects for auto-creation or for the mask.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Structure.MicrosoftSql;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.ServerResources.Strings;
using DatabaseEngine = SelroLia.DOCs.Database.DatabaseEngine;


namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class OracleCompileAction<TEnum> : SetupAction
	{
		private readonly string _objectType;

		public OracleCompileAction(string objectType)
		{
			_objectType = objectType;
		}

		protected override void Run(DatabaseSession session)
		{
			ActionLogger.Trace($"{nameof(OracleCompileAction<TEnum>)}");

			if (session.Database.DatabaseServer != DatabaseServerType.Oracle)
			{
				throw new PlatformNotSupportedException($"{session.Database.DatabaseServer}");
			}

			var mask = (DatabaseEngine)0xFF000000000;

			foreach (var value in Enum.GetValues(typeof(TEnum)))
			{
				// value is a boxed enum, so the Equals test against
				// proc_ConvertInheritNomenclatureClasses can match only when TEnum is that
				// member's enum type.
				if (value.ToString() == "Count"
				    || value.Equals(StoredProcedures.proc_ConvertInheritNomenclatureClasses)
				    || !AutoCreationHelper.CanAutoCreate(value)
				    || !AutoCreationHelper.Supports(value, mask))
				{
					continue;
				}

				ActionLogger.Trace($" Name: {value}, Object type: {_objectType}");
				// The name is upper-cased and put in double quotes, so Oracle compares it
				// case-sensitively against the stored name.
				Database.ExecuteNonQuery($"ALTER {_objectType} \"{value.ToString().ToUpper()}\" COMPILE", 120);
			}
		}

		public override bool Visible => false;

		public override string ActionComment => Texts.OracleCompileAction;
	}
}
