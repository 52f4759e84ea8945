/*
 * Macro programming languages: VisualBasic (0) and VisualCSharp (1). Each member carries an
 * English and a Russian info attribute with identical values, including the file extension .vb or
 * .cs.
 */
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros
{
	/// <summary>
	/// Язык программирования
	/// </summary>
	public enum ProgrammingLanguage
	{
		[CodeDefaultInfoAttribute(Language.EN, @"Microsoft Visual Basic", ".vb", @"Microsoft VB", ""),
		CodeDefaultInfoAttribute(Language.RU, @"Microsoft Visual Basic", ".vb", @"Microsoft VB", "")]
		VisualBasic,

		[CodeDefaultInfoAttribute(Language.EN, @"Microsoft Visual C#", ".cs", @"Microsoft C#", ""),
		CodeDefaultInfoAttribute(Language.RU, @"Microsoft Visual C#", ".cs", @"Microsoft C#", "")]
		VisualCSharp,
	}
}
