/*
 * Null-propagating helper that applies eval only to a non-null object and otherwise returns null.
 */
using System;

namespace SelroLia.DOCs.Server.Connections
{
	public static class Ext
	{
		public static T Get<T>(this T @object, Func<T, T> eval) where T : class
		{
			return @object == null
				? null
				: eval.Invoke(@object);
		}
	}
}
