using System.Linq;

namespace SelroLia.DOCs.Common.PreprocessorDirectives
{
	/// <summary>
	/// Handles one directive ("#IF", "#DEFINE", ...). Parse gets the line without the directive
	/// word and its parts split at spaces and tabs.
	/// </summary>
	public abstract class BaseDirectiveParser
	{
		protected BaseDirectiveParser(string directive)
		{
			Directive = directive;
		}

		public string Directive { get; }

		public abstract void Parse(Preprocessor preprocessor, string directive, string directiveLine, string[] parameters, int lineNumber);

		/// <summary>
		/// Text is written, and variables and sources changed, only outside disabled IF sections.
		/// </summary>
		protected static bool IsEnabled(Preprocessor preprocessor)
		{
			return preprocessor.IfSections.Count == 0 || preprocessor.IfSections.Peek().Enabled;
		}

		protected static string[] NotEmpty(string[] parameters)
		{
			return (parameters ?? new string[0]).Where(p => !string.IsNullOrEmpty(p)).ToArray();
		}

		protected static string LineNumberStr(int lineNumber)
		{
			return $"[{lineNumber}] ";
		}

		/// <summary>
		/// The directive line after its first word (the variable name), trimmed.
		/// </summary>
		protected static string RestAfterFirstWord(string directiveLine)
		{
			var line = (directiveLine ?? string.Empty).Trim();
			var index = line.IndexOfAny(PreprocessorConsts.Separators);
			return index < 0 ? string.Empty : line.Substring(index + 1).Trim();
		}
	}
}
