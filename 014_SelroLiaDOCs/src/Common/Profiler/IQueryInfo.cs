/*
 * Query text, timing and timeout are settable; IsEmpty and IsSecret are read-only.
 */
using System;

namespace SelroLia.DOCs.Common.Profiler
{
	public interface IQueryInfo
	{
		string Text { get; set; }
		DateTime StartTime { get; set; }
		DateTime EndTime { get; set; }
		int CommandTimeout { get; set; }
		bool IsEmpty { get; }
		bool IsSecret { get; }
	}
}
