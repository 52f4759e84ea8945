/*
 * Class-level counterpart of InfoAttribute, one per Language. The parameterless constructor uses
 * default(Language), and Key and NoIndexBaseClasses are set by name.
 */
using System;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Types
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class TypeInfoAttribute(Language language) : Attribute, IInfoAttribute
	{
		public TypeInfoAttribute()
			:this(default(Language))
		{}

		public TypeInfoAttribute(Language language, string name)
			: this(language)
		{
			Name = name;
		}

		public Language Language { get; } = language;
		public string Name { get; } = null;
		public string Key { get; set; }
		public bool NoIndexBaseClasses { get; set; } = false;
	}
}
