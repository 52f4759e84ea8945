/*
 * A flag set of table hints; NoLock and HoldLock can be combined into 3.
 */
using System;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	[Flags]
	public enum Hints
	{
		None = 0,
		NoLock = 1,
		HoldLock = 2
	}
}
