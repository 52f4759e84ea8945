/*
 * Pairs a DelegateInfo with a callback that takes a MacroContext and an Exception and returns a
 * bool, and orders such pairs by their DelegateInfo.
 */
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Processes.Objects;

using System;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
	internal sealed class EntryPointData
	{
		public EntryPointData(DelegateInfo info, ExceptionTrappingDelegate trapper)
		{
			Info = info;
			Trapper = trapper;
		}

		#region Properties

		public DelegateInfo Info { get; }
		public ExceptionTrappingDelegate Trapper { get; }

		#endregion

		/// <summary>
		/// Null entries sort after non-null ones, two nulls compare equal, and two non-null entries
		/// are ordered by DelegateInfo.Compare on their Info.
		/// </summary>
		public static int Compare(EntryPointData x, EntryPointData y)
		{
			if (x == null && y == null)
			{
				return 0;
			}

			if (x == null)
			{
				return 1;
			}

			if (y == null)
			{
				return -1;
			}

			return DelegateInfo.Compare(x.Info, y.Info);
		}

		public delegate bool ExceptionTrappingDelegate(MacroContext context, Exception exception);
	}
}
