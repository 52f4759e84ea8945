/*
 * Attaches localized display metadata, such as a name, a code snippet and help texts, to members
 * visible to macros. Several can sit on one member, one per Language. GetKey gives the identifier
 * a member is known by.
 */
using System;
using System.Reflection;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Types
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event, AllowMultiple = true, Inherited = false)]
    public class InfoAttribute(Language language) : Attribute, IInfoAttribute
	{
		/// <summary>
		/// Name and Code have no setters, so they stay null unless one of the longer constructors
		/// sets them.
		/// </summary>
		public InfoAttribute(Language language, string name)
			: this(language)
		{
			Name = name;
		}

		public InfoAttribute(Language language, string name, string code)
			: this(language, name)
		{
			Code = code;
		}

		public Language Language { get; } = language;
		public string Name { get; } = null;
		public string Key { get; set; }
		public string Code { get; } = null;
		public bool EndsWithSemicolon { get; set; } = false;
		public string AdditionalName { get; set; } = null;

		// The member's help texts for the macro editor, as the processes plug-in's providers give them.
		public string FullName { get; set; }
		public string Summary { get; set; }
		public string Description { get; set; }
		public string ShortHelp { get; set; }
		public string Example { get; set; }

		/// <summary>
		/// Returns null when the member is null or has no InfoAttribute. Otherwise it returns the
		/// attribute's Key, or the member's own name when no Key is set.
		/// </summary>
		public static string GetKey(MemberInfo member)
		{
			if (member == null)
			{
				return null;
			}

			InfoAttribute attr = member.GetAttribute<InfoAttribute>();

			if (attr == null)
			{
				return null;
			}
			else if (attr.Key == null)
			{
				return member.Name;
			}
			return attr.Key;
		}
	}
}
