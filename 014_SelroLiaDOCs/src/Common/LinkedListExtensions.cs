/*
 * Removes every node whose value matches a predicate from a linked list in a single forward pass.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Common
{
	public static class LinkedListExtensions
	{
		public static void RemoveAll<T>( this LinkedList<T> linkedList, Func<T, bool> predicate )
		{
			for( var node = linkedList.First; node != null; )
			{
				// The next node is read before removal, because Remove detaches the node and
				// clears its Next link.
				var next = node.Next;

				if( predicate( node.Value ) )
					linkedList.Remove( node );

				node = next;
			}
		}
	}
}
