/*
 * Maps a nullable Guid field into a nullable Guid column, writing null for DBNull and the reader's
 * Guid otherwise; a Guid default becomes the column's FallbackValue.
 */
using System;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	using Database;

	internal sealed class NullableGuidFieldReadAction : FieldReadAction
	{
		private readonly NullableGuidDynamicDataColumn _column;
		private readonly Guid _fallbackValue;

		public NullableGuidFieldReadAction(int index, string name, object defaultValue, DynamicDataTable dataTable) : base(index, name)
		{
			_column = dataTable.AddNullableGuidColumn(name);

			if (defaultValue is Guid)
			{
				Guid defaultGuidValue = (Guid)defaultValue;
				_fallbackValue = defaultGuidValue;
				_column.FallbackValue = defaultGuidValue;
			}
		}

		/// <summary>
		/// Reapplies the captured default, which is default(Guid) if none was supplied.
		/// </summary>
		public override void RestoreDefaultSettings()
		{
			_column.FallbackValue = _fallbackValue;
		}

		protected override bool InternalRead(System.Data.Common.DbDataReader reader, int row)
		{
			// Checking DBNull first means GetGuid is called only on non-null values.
			if (reader.IsDBNull(_index))
			{
				_column.SetValue(row, null);
			}
			else
			{
				_column.SetValue(row, reader.GetGuid(_index));
			}

			return true;
		}
	}
}
