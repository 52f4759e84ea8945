/*
 * Maps a non-nullable Guid field into a Guid column, using a Guid default, if one is supplied, as
 * the column's FallbackValue and restoring it on request.
 */
using System;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	using Database;

	internal sealed class GuidFieldReadAction : FieldReadAction
	{
		private readonly GuidDynamicDataColumn _column;
		private readonly Guid _fallbackValue;

		public GuidFieldReadAction(int index, string name, object defaultValue, DynamicDataTable dataTable) : base(index, name)
		{
			_column = dataTable.AddGuidColumn(name);

			if (defaultValue is Guid)
			{
				Guid defaultGuidValue = (Guid)defaultValue;
				_fallbackValue = defaultGuidValue;
				_column.FallbackValue = defaultGuidValue;
			}
		}

		/// <summary>
		/// Reassigns the captured default; when the constructor got no Guid, this writes
		/// default(Guid) rather than leaving the column unchanged.
		/// </summary>
		public override void RestoreDefaultSettings()
		{
			_column.FallbackValue = _fallbackValue;
		}

		protected override bool InternalRead(System.Data.Common.DbDataReader reader, int row)
		{
			_column.SetValue(row, reader.GetGuid(_index));
			return true;
		}
	}
}
