using System;
using System.Linq.Expressions;
using System.Reflection;

namespace SelroLia.DOCs.Common.Helpers
{
	public static class TypeReflectionHelper
	{
		/// <summary>
		/// A compiled reader of the instance property or field named memberName of T, public or not
		/// (its base types included), its value converted to TResult. Throws MissingMemberException
		/// when T has no such member.
		/// </summary>
		public static Func<T, TResult> BuildGetter<T, TResult>(string memberName)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

			for (var type = typeof(T); type != null; type = type.BaseType)
			{
				MemberInfo member = (MemberInfo)type.GetProperty(memberName, flags | BindingFlags.DeclaredOnly)
				                    ?? type.GetField(memberName, flags | BindingFlags.DeclaredOnly);
				if (member == null)
					continue;

				var obj = Expression.Parameter(typeof(T), "obj");
				Expression instance = type == typeof(T) ? (Expression)obj : Expression.Convert(obj, type);
				Expression value = Expression.MakeMemberAccess(instance, member);
				if (value.Type != typeof(TResult))
					value = Expression.Convert(value, typeof(TResult));

				return Expression.Lambda<Func<T, TResult>>(value, obj).Compile();
			}

			throw new MissingMemberException(typeof(T).FullName, memberName);
		}
	}
}
