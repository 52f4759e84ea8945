/*
 * Holds the criteria for a history query: a required connection, a date window, changelist number
 * bounds and a host name.
 */
using System;

using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.Desktop
{
	public class HistoryFilters
	{
		public HistoryFilters(ServerConnection connection)
		{
			Connection = connection ?? throw new ArgumentNullException(nameof(connection));
		}

		public ServerConnection Connection { get; }

		/// <summary>
		/// DateTime.MinValue marks an unset bound, which is why the getter reports it as null.
		/// </summary>
		private DateTime _fromDateTime = DateTime.MinValue;
		public DateTime? FromDateTime
		{
			get => _fromDateTime == DateTime.MinValue ? null : (DateTime?)_fromDateTime;
			set
			{
				if (value.HasValue)
				{
					DateTimeParameter.ValidateDateTime(value.Value);
					// Drops the milliseconds so the lower bound starts at the whole second, e.g.
					// 10:15:30.437 becomes 10:15:30.000.
					_fromDateTime = value.Value.AddMilliseconds(-value.Value.Millisecond);
				}
				else
				{
					_fromDateTime = DateTime.MinValue;
				}
			}
		}

		private DateTime _toDateTime = DateTime.MinValue;
		public DateTime? ToDateTime
		{
			get => _toDateTime == DateTime.MinValue ? null : (DateTime?)_toDateTime;
			set
			{
				if (value.HasValue)
				{
					DateTimeParameter.ValidateDateTime(value.Value);
					// Moves to the last millisecond of the second so the whole second is included,
					// e.g. 10:15:30.437 becomes 10:15:30.999.
					_toDateTime = value.Value.AddMilliseconds(999 - value.Value.Millisecond);
				}
				else
				{
					_toDateTime = DateTime.MinValue;
				}
			}
		}

		public int FromChangelistNumber { get; set; }
		public int ToChangelistNumber { get; set; }
		public string HostName { get; set; }
	}
}
