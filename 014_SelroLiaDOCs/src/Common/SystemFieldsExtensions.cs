using System;
using System.Reflection;
using CommonSharpLibrary;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Column traits of the system fields, read from the attributes on the enum members
	/// ([NotNullable], [Nullable(true)], [IsIdentity]).
	/// </summary>
	public static class SystemFieldsExtensions
	{
		/// <summary>
		/// The column is filled by the database ([IsIdentity]).
		/// </summary>
		public static bool IsIdentity(this SystemFields field) => GetMember(field)?.IsDefined(typeof(IsIdentityAttribute), false) == true;

		/// <summary>
		/// The column may hold NULL: [Nullable(true)] says so, [NotNullable] or no attribute says not.
		/// </summary>
		public static bool IsNullable(this SystemFields field) => IsNullable(GetMember(field));

		/// <summary>
		/// The column is filled by the database ([IsIdentity]).
		/// </summary>
		public static bool IsIdentity(this LinkSystemFields field) => GetMember(field)?.IsDefined(typeof(IsIdentityAttribute), false) == true;

		/// <summary>
		/// The column may hold NULL: [Nullable(true)] says so, [NotNullable] or no attribute says not.
		/// </summary>
		public static bool IsNullable(this LinkSystemFields field) => IsNullable(GetMember(field));

		private static bool IsNullable(FieldInfo member)
		{
			if (member == null || member.IsDefined(typeof(NotNullableAttribute), false))
				return false;

			return member.GetCustomAttribute<NullableAttribute>(false)?.IsNullable == true;
		}

		private static FieldInfo GetMember(Enum value)
		{
			string name = Enum.GetName(value.GetType(), value);
			return name == null ? null : value.GetType().GetField(name, BindingFlags.Public | BindingFlags.Static);
		}
	}
}
