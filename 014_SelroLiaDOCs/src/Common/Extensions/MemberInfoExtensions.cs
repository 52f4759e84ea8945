using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SelroLia.DOCs.Common.Extensions
{
	public static class MemberInfoExtensions
	{
		/// <summary>
		/// The member's attribute of type T (inherited ones included), or null when it has none.
		/// </summary>
		public static T GetAttribute<T>(this MemberInfo member)
			where T : Attribute
		{
			if (member == null)
				throw new ArgumentNullException(nameof(member));

			return (T)Attribute.GetCustomAttribute(member, typeof(T), true);
		}

		/// <summary>
		/// All the member's attributes of type T (inherited ones included).
		/// </summary>
		public static IEnumerable<T> GetAttributes<T>(this MemberInfo member)
			where T : Attribute
		{
			if (member == null)
				throw new ArgumentNullException(nameof(member));

			return Attribute.GetCustomAttributes(member, typeof(T), true).Cast<T>();
		}

		/// <summary>
		/// Whether the member carries an attribute of type T (inherited ones included).
		/// </summary>
		public static bool HasAttribute<T>(this MemberInfo member)
			where T : Attribute
		{
			if (member == null)
				throw new ArgumentNullException(nameof(member));

			return Attribute.IsDefined(member, typeof(T), true);
		}
	}
}
