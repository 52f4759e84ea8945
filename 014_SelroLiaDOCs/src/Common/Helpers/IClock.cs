/*
 * Abstracts reading the current time behind an interface method.
 */
using System;

namespace SelroLia.DOCs.Common.Helpers
{
	public interface IClock
	{
		DateTime GetNow();
	}
}
