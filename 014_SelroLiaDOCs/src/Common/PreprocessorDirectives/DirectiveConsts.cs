/*
 * Holds the upper-case names of the preprocessor directives as plain strings: conditionals,
 * define, append and undefine, remarks, include, and break.
 */
namespace SelroLia.DOCs.Common.PreprocessorDirectives
{
	static internal class DirectiveConsts
	{
		static internal class Names
		{
			internal const string If = "IF";
			internal const string Else = "ELSE";
			internal const string EndIf = "ENDIF";

			internal const string Define = "DEFINE";
			internal const string Append = "APPEND";
			internal const string Undefine = "UNDEFINE";

			internal const string Rem = "REM";

			internal const string Include = "INCLUDE";

			internal const string Break = "BREAK";
		}
	}
}
