/*
 * Picks the attribute that describes a member in either the AccessorManager culture or an
 * explicitly given language.
 */
using System;
using System.Linq;
using System.Reflection;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Types
{
	public static class InfoAttributeExtensions
	{
		public static T GetCurrentLanguageAttribute<T>(this MemberInfo member)
			where T : Attribute, IInfoAttribute
		{
			// Takes the first attribute returned that matches the language or is Neutral, so a
			// Neutral attribute returned earlier wins over an exact match. Attributes on inherited
			// members are not searched.
			return member.GetCustomAttributes(false)
				.OfType<T>()
				.FirstOrDefault(a => a.Language == AccessorManager.Culture || a.Language == Language.Neutral);
		}

		public static T GetCurrentLanguageAttribute<T>(this MemberInfo member, Language language)
			where T : Attribute, IInfoAttribute
		{
			return member.GetCustomAttributes(false)
				.OfType<T>()
				.FirstOrDefault(a => a.Language == language || a.Language == Language.Neutral);
		}

		public static bool HasObsoleteAttribute(this MemberInfo member)
		{
			return member.GetCustomAttributes(false).Any(a => a is ObsoleteAttribute);
		}
	}
}
