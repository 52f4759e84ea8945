/*
 * Enumerable item collection that reports where each item is; locations must support IEquatable
 * comparison.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SelroLia.DOCs.ProjectManagement
{
	public interface IItemStorage<TItem, TLocation> : IEnumerable<TItem>
		where TLocation : IEquatable<TLocation>
	{
		TLocation GetLocation(TItem item);
	}
}
