using System;
using System.Linq;

namespace SelroLia.DOCs.Common.Extensions
{
	public static class EnumAttributeExtensions
	{
		/// <summary>
		/// The first attribute of type <typeparamref name="TAttribute"/> on the enum member, or
		/// null when the member has none (or the value names no member).
		/// </summary>
		public static TAttribute GetAttributeOfType<T, TAttribute>(this T value)
			where T : Enum
			where TAttribute : Attribute
		{
			var member = value.GetType().GetMember(value.ToString()).FirstOrDefault();
			return member?.GetCustomAttributes(typeof(TAttribute), false).OfType<TAttribute>().FirstOrDefault();
		}
	}
}
