using System;

namespace SelroLia.DOCs.Model.Macros
{
	/// <summary>
	/// Names a kind of macro code in English and Russian, with a description in each language.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
	public sealed class CodeTypeInfoAttribute : Attribute
	{
		public CodeTypeInfoAttribute(string englishName, string russianName, string englishDescription, string russianDescription)
		{
			EnglishName = englishName;
			RussianName = russianName;
			EnglishDescription = englishDescription;
			RussianDescription = russianDescription;
		}

		public string EnglishName { get; }

		public string RussianName { get; }

		public string EnglishDescription { get; }

		public string RussianDescription { get; }
	}
}
