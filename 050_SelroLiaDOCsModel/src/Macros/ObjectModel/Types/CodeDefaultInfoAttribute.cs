using System;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Types
{
	/// <summary>
	/// Names a value (a supported type, an action, a programming language) in the macro and
	/// flowchart editors for one language: its name, a description and the default names given to
	/// a variable and to a list of such values. The second form gives the name in two languages.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = true, Inherited = false)]
	public class CodeDefaultInfoAttribute : Attribute, IInfoAttribute
	{
		public CodeDefaultInfoAttribute(Language language, string name, string description, string defaultName, string defaultListName)
		{
			Language = language;
			Name = name;
			Description = description;
			DefaultName = defaultName;
			DefaultListName = defaultListName;
		}

		public CodeDefaultInfoAttribute(Language language, string name, Language secondLanguage, string secondName)
		{
			Language = language;
			Name = name;
			SecondLanguage = secondLanguage;
			SecondName = secondName;
			DefaultName = name;
		}

		public Language Language { get; }

		public string Name { get; }

		public string Description { get; }

		public string DefaultName { get; }

		public string DefaultListName { get; }

		public Language? SecondLanguage { get; }

		public string SecondName { get; }

		public string Key { get; set; }

		/// <summary>
		/// The name for the given language: the second name when it is that language's.
		/// </summary>
		public string GetName(Language language) => SecondLanguage == language && SecondName != null ? SecondName : Name;
	}
}
