using System.IO;
using System.Linq;

using SelroLia.DOCs.Common.PreprocessorReaders;
using SelroLia.DOCs.Common.PreprocessorSections;

namespace SelroLia.DOCs.Common.PreprocessorDirectives
{
	/// <summary>
	/// #IF [NOT] VARIABLE [operator value]. Without an operator the section is on when the variable
	/// is defined; with one, the variable's value is compared with the value (a quoted value is
	/// taken literally, an unquoted one naming a defined variable stands for its value). A section
	/// inside a disabled one stays off.
	/// </summary>
	internal sealed class IfDirectiveParser : BaseDirectiveParser
	{
		public IfDirectiveParser() : base(DirectiveConsts.Names.If)
		{
		}

		public override void Parse(Preprocessor preprocessor, string directive, string directiveLine, string[] parameters, int lineNumber)
		{
			var parts = NotEmpty((directiveLine ?? string.Empty).Split(PreprocessorConsts.Separators));
			var section = new PreprocessorIfSection();

			if (parts.Length > 0 && string.Equals(parts[0], "NOT", System.StringComparison.OrdinalIgnoreCase))
			{
				section.Not = true;
				parts = parts.Skip(1).ToArray();
			}

			if (parts.Length == 0)
				throw new InvalidDataException(string.Format(Resources.Resources.Preprocessor_EmptyIFSection, LineNumberStr(lineNumber)));

			section.Variable = parts[0];
			if (parts.Length > 1)
			{
				section.Operation = parts[1];
				var value = string.Join(" ", parts.Skip(2));
				if (value.Length >= 2 && (value[0] == '"' || value[0] == '\'') && value[value.Length - 1] == value[0])
				{
					value = value.Substring(1, value.Length - 2);
				}
				else if (value.Length > 0 && preprocessor.Variables.ContainsKey(value.Trim().ToUpper()))
				{
					section.IsVariableValue = true;
				}

				section.Value = value;
			}

			var parentEnabled = IsEnabled(preprocessor);
			section.Level = ++preprocessor.IfLevel;
			if (parentEnabled)
				section.Match(preprocessor, lineNumber);
			else
				section.Enabled = false;

			preprocessor.IfSections.Push(section);
		}
	}

	internal sealed class ElseDirectiveParser : BaseDirectiveParser
	{
		public ElseDirectiveParser() : base(DirectiveConsts.Names.Else)
		{
		}

		public override void Parse(Preprocessor preprocessor, string directive, string directiveLine, string[] parameters, int lineNumber)
		{
			preprocessor.InverseIf(lineNumber);

			// The ELSE branch of a section inside a disabled one stays off as well.
			var parent = preprocessor.IfSections.Skip(1).FirstOrDefault();
			if (parent != null && !parent.Enabled)
				preprocessor.IfSections.Peek().Enabled = false;
		}
	}

	internal sealed class EndIfDirectiveParser : BaseDirectiveParser
	{
		public EndIfDirectiveParser() : base(DirectiveConsts.Names.EndIf)
		{
		}

		public override void Parse(Preprocessor preprocessor, string directive, string directiveLine, string[] parameters, int lineNumber)
		{
			preprocessor.RemoveIf(lineNumber);
			preprocessor.IfLevel--;
		}
	}

	/// <summary>
	/// #DEFINE NAME [value]: without a value the variable holds true.
	/// </summary>
	internal sealed class DefineDirectiveParser : BaseDirectiveParser
	{
		public DefineDirectiveParser() : base(DirectiveConsts.Names.Define)
		{
		}

		public override void Parse(Preprocessor preprocessor, string directive, string directiveLine, string[] parameters, int lineNumber)
		{
			var parts = NotEmpty(parameters);
			if (parts.Length == 0)
				throw new InvalidDataException(string.Format(Resources.Resources.Preprocessor_EmptyDEFINESection, LineNumberStr(lineNumber)));

			if (!IsEnabled(preprocessor))
				return;

			var value = RestAfterFirstWord(directiveLine);
			preprocessor.DefineVariable(parts[0], value.Length == 0 ? (object)true : value);
		}
	}

	/// <summary>
	/// #APPEND NAME value: adds the text to the variable's value.
	/// </summary>
	internal sealed class AppendDirectiveParser : BaseDirectiveParser
	{
		public AppendDirectiveParser() : base(DirectiveConsts.Names.Append)
		{
		}

		public override void Parse(Preprocessor preprocessor, string directive, string directiveLine, string[] parameters, int lineNumber)
		{
			var parts = NotEmpty(parameters);
			if (parts.Length == 0)
				throw new InvalidDataException(string.Format(Resources.Resources.Preprocessor_EmptyAPPENDSection, LineNumberStr(lineNumber)));

			if (IsEnabled(preprocessor))
				preprocessor.AppendVariable(parts[0], RestAfterFirstWord(directiveLine));
		}
	}

	/// <summary>
	/// #UNDEFINE NAME [NAME ...].
	/// </summary>
	internal sealed class UndefineDirectiveParser : BaseDirectiveParser
	{
		public UndefineDirectiveParser() : base(DirectiveConsts.Names.Undefine)
		{
		}

		public override void Parse(Preprocessor preprocessor, string directive, string directiveLine, string[] parameters, int lineNumber)
		{
			var parts = NotEmpty((directiveLine ?? string.Empty).Split(PreprocessorConsts.Separators));
			if (parts.Length == 0)
				throw new InvalidDataException(string.Format(Resources.Resources.Preprocessor_EmptyUNDEFINESection, LineNumberStr(lineNumber)));

			if (IsEnabled(preprocessor))
				preprocessor.UndefineVariables(parts);
		}
	}

	/// <summary>
	/// #REM text: a remark line, never written.
	/// </summary>
	internal sealed class RemDirectiveParser : BaseDirectiveParser
	{
		public RemDirectiveParser() : base(DirectiveConsts.Names.Rem)
		{
		}

		public override void Parse(Preprocessor preprocessor, string directive, string directiveLine, string[] parameters, int lineNumber)
		{
		}
	}

	/// <summary>
	/// #INCLUDE file: the file's lines are read next, in the current reader's encoding. A relative
	/// path is taken from the including file's folder; a file already being read is skipped.
	/// </summary>
	internal sealed class IncludeDirectiveParser : BaseDirectiveParser
	{
		public IncludeDirectiveParser() : base(DirectiveConsts.Names.Include)
		{
		}

		public override void Parse(Preprocessor preprocessor, string directive, string directiveLine, string[] parameters, int lineNumber)
		{
			if (!IsEnabled(preprocessor))
				return;

			var fileName = (directiveLine ?? string.Empty).Trim().Trim('"', '\'');
			var current = preprocessor.CurrentReader;
			if (!Path.IsPathRooted(fileName) && current is PreprocessorFileReader && !string.IsNullOrEmpty(current.SourceName))
				fileName = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(current.SourceName)) ?? string.Empty, fileName);

			preprocessor.AddReader(new PreprocessorFileReader(fileName, current?.Encoding));
		}
	}

	/// <summary>
	/// #BREAK: the rest of the current source is not read.
	/// </summary>
	internal sealed class BreakDirectiveParser : BaseDirectiveParser
	{
		public BreakDirectiveParser() : base(DirectiveConsts.Names.Break)
		{
		}

		public override void Parse(Preprocessor preprocessor, string directive, string directiveLine, string[] parameters, int lineNumber)
		{
			if (IsEnabled(preprocessor))
				preprocessor.BreakCurrentReader();
		}
	}
}
