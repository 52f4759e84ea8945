/*
 * Wraps a formula string as a dynamic macro that is evaluated in one of three ways. A flowchart
 * goes to a flowchart manager created on first use. Text the optional analyzer can parse runs as a
 * code block. Any other text is wrapped into a generated Macro class and compiled. Setting
 * Formula, IsReturnValue or ReturnType reruns UpdateFormulaCode, which clears the earlier state
 * and picks the path again. Calculate and CalculateAsync store the macro in the context under
 * "MacroSource" for the length of the run, and the formula round-trips through XML as element
 * content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.References.Macros;
using SelroLia.DOCs.Model.References.Macros.MacroFlowchart;
using SelroLia.DOCs.Model.Macros.Analyzers;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.PdmFramework.Resolve;

namespace SelroLia.DOCs.Model.Macros
{
	public class FormulaMacro : DynamicMacro, IXmlSerializable
	{
		#region static

		/// <summary>
		/// Eight spaces, the indent of a statement inside the generated Calculate method: the class
		/// sits at column zero and the method at four.
		/// </summary>
		private const string _indent = "        ";

		#endregion

		#region fields

		private string _formula;
		/// <summary>
		/// Starts as true, so a bare expression gets a return prepended in GetInnerCode.
		/// </summary>
		private bool _isReturnValue = true;
		private Type _returnType;

		private FlowchartMacroManager _flowchartMacro;

		#endregion

		#region ctor

		public FormulaMacro()
		{
		}

		/// <param name="source">cannot be null</param>
		public FormulaMacro(FormulaMacro source) : base(source)
		{
			_formula = source._formula;
			Analyzer = source.Analyzer;
			_isReturnValue = source._isReturnValue;
			// Assigning through the ReturnType setter, not the field, registers the type's
			// namespace and assembly again and reparses the copied formula. A non-null type also
			// forces _isReturnValue back to true.
			ReturnType = source._returnType;
		}

		public FormulaMacro(string formula)
		{
			Formula = formula;
		}

		/// <summary>
		/// Analyzer is set before Formula because the Formula setter parses at once. In the reverse
		/// order the first parse would see no analyzer and fall back to compiled text.
		/// </summary>
		public FormulaMacro(string formula, FormulaAnalyzer analyzer)
		{
			Analyzer = analyzer;
			Formula = formula;
		}

		#endregion

		public string Formula
		{
			get => _formula;
			set
			{
				// Equal text skips the reparse, so assigning the same formula keeps the current
				// CodeBlock and sources.
				if (_formula == value)
					return;
				_formula = value;
				UpdateFormulaCode();
			}
		}

		internal FormulaAnalyzer Analyzer { get; set; }

		internal CodeBlock CodeBlock { get; set; }

		/// <summary>
		/// Rebuilds the evaluation path from scratch. Flowchart code goes to the flowchart manager.
		/// Otherwise the analyzer's parse result, if any, becomes CodeBlock. Generated C# source is
		/// registered for compilation only when that result is null and the formula is not empty.
		/// </summary>
		protected void UpdateFormulaCode()
		{
			Clear();

			if (IsFlowchart)
			{
				FlowchartMacro.Code = _formula;
				return;
			}

			CodeBlock = Analyzer?.Parse(_formula);

			if (CodeBlock == null && string.IsNullOrEmpty(_formula) == false)
				SourceCodes.Add(new SourceCode(GetCompileCode()));
		}

		/// <summary>
		/// Also drops CodeBlock, so an old parse never outlives a formula change.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			CodeBlock = null;
		}

		public virtual bool IsReturnValue
		{
			get => _isReturnValue;
			set
			{
				_isReturnValue = value;
				UpdateFormulaCode();
			}
		}

		public bool IsText => !IsFlowchart;

		/// <summary>
		/// True when the analyzer parsed the formula, meaning it runs without compilation.
		/// </summary>
		public bool IsSimpleText => CodeBlock != null;

		public bool IsFlowchart => CodeManager.IsFlowchartCode(Formula);

		/// <summary>
		/// <para>Выражение обязано вернуть значение заданого типа (стандартного или <see cref="Type"/>).</para>
		/// <para>Если <see cref="ReturnType"/> имеет значение <see langword="null"/> - самостоятельного исчисления возвращаемого из выражения типа не предусмотрено.</para>
		/// </summary>
		public virtual Type ReturnType
		{
			get => _returnType;
			set
			{
				// Only a new, non-null type is registered, and for an array its element type is
				// used. Types from system assemblies and accessor types need no namespace or
				// reference.
				if (value != null && _returnType != value)
				{
					_isReturnValue = true;
					var type = value.IsArray ? value.GetElementType() : value;

					if (!type.IsSystemType() && !AccessorManager.IsAccessorType(type))
					{
						if (string.IsNullOrEmpty(type.Namespace) == false)
							Namespaces.Add(type.Namespace);

						// The assembly file name goes into the compiler references, and its folder
						// goes to the resolver so the assembly can be found when loaded.
						InnerReferences.Add(type.Assembly.GetName().Name + ".dll");

						string location = type.Assembly.Location;
						if (String.IsNullOrEmpty(location) == false)
							AssemblyResolver.Instance.AddDirectory(System.IO.Path.GetDirectoryName(location));
					}
				}
				// Null is stored and reparsed as well, so clearing ReturnType falls back to object
				// or void in the generated signature.
				_returnType = value;
				UpdateFormulaCode();
			}
		}

		/// <summary>
		/// Its formula creator lets the flowchart build child formulas cloned from this macro.
		/// </summary>
		protected FlowchartMacroManager FlowchartMacro => _flowchartMacro ??= new FlowchartMacroManager
		{
			Name = Texts.Formula,
			FormulaCreator = new FlowchartMacroManagerFormulaCreator(this),
		};

		protected List<string> Namespaces { get; } = new();

		private sealed class FlowchartMacroManagerFormulaCreator : IFormulaMacroCreator, IDisposable
		{
			private readonly FormulaMacro _formula;
			private bool _isDisposed;

			public FlowchartMacroManagerFormulaCreator(FormulaMacro formula)
			{
				_formula = formula ?? throw new ArgumentNullException(nameof(formula));
			}

			/// <summary>
			/// Cloning passes the return type, analyzer and registered state on to the child, and
			/// the child is then forced to return a value.
			/// </summary>
			public FormulaMacro CreateFormula(string formula)
			{
				FormulaMacro master = (FormulaMacro)_formula.Clone();
				master.Formula = formula;
				master.IsReturnValue = true;
				return master;
			}

			public void Dispose()
			{
				// The lock on the owning macro makes the disposed flag flip only once, so
				// concurrent calls dispose the owner at most once.
				lock (_formula)
				{
					if (_isDisposed)
						return;

					_isDisposed = true;
				}

				_formula.Dispose();
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// Flowcharts delegate validation. Compiled text is validated by compiling it, and any
		/// exception becomes a failed result. A parsed code block returns the empty result
		/// unchecked.
		/// </summary>
		public MacroValidationResults Validate()
		{
			if (IsFlowchart)
				return FlowchartMacro.Validate();

			if (IsText && CodeBlock is null)
			{
				try
				{
					return new MacroValidationResults(Compile());
				}
				catch (Exception ex)
				{
					return new MacroValidationResults(ex, MacroRunnerType.Text);
				}
			}

			return MacroValidationResults.Empty;
		}

		public virtual object Calculate(MacroContext context)
		{
			// The running code can reach the macro under this key only during the call, and
			// finally clears it even when evaluation throws.
			context["MacroSource"] = this;

			try
			{
				if (IsFlowchart)
					return FlowchartMacro.Calculate(context);

				return CodeBlock != null
					? CodeBlock.Calculate(context, Analyzer)
					: CalculateByText(context);
			}
			finally
			{
				context["MacroSource"] = null;
			}
		}

		public virtual async ValueTask<object> CalculateAsync(MacroContext context, CancellationToken token = default)
		{
			context["MacroSource"] = this;

			try
			{
				// The whole evaluation, including the choice of path, runs as a thread-pool task.
				// The token only stops a task that has not started yet, not a calculation already
				// running.
				return await Task.Run(() => IsFlowchart
					? FlowchartMacro.Calculate(context)
					: CodeBlock != null
						? CodeBlock.Calculate(context, Analyzer)
						: CalculateByText(context), token).ConfigureAwait(false);
			}
			finally
			{
				context["MacroSource"] = null;
			}
		}

		private object CalculateByText(MacroContext context)
		{
			try
			{
				return Run(context, "Calculate");
			}
			catch (InnerMacroException ex)
			{
				// An exception that already carries a code fragment, such as one from a nested
				// macro, keeps it. Otherwise this formula is attached before the rethrow.
				if (!ex.Data.Contains(ExceptionHelper.CodeFragmentKey))
					ex.Data[ExceptionHelper.CodeFragmentKey] = GetCodeFragmentForException();

				throw;
			}
		}

		private string GetCodeFragmentForException()
		{
			// A blank formula, or one with more than ten line breaks, is replaced by the bracketed
			// formula caption to keep messages short. For example, a twelve-line formula is not
			// shown in full.
			if (string.IsNullOrWhiteSpace(_formula) || _formula.Count(c => c == '\n') > 10)
				return "{" + Texts.Formula + "}";

			return _formula;
		}

		/// <summary>
		/// Returns the registered source when there is one. Otherwise the code is generated afresh,
		/// as for a parsed code block.
		/// </summary>
		public string GetMacroCode()
		{
			return SourceCodes.Count > 0
				? SourceCodes[0].Code
				: GetCompileCode();
		}

		/// <summary>
		/// Re-indents code for the method body. A single line is left-trimmed and prefixed with
		/// eight spaces. With several lines, the shared leading-space indent of the non-blank lines
		/// is removed and eight spaces are added to each. For example, "  a" and "    b" become
		/// eight spaces plus "a" and eight spaces plus "  b". Tabs do not count as indent, and
		/// blank lines stay as they are.
		/// </summary>
		protected static string FormatMethodCore(string code)
		{
			if (String.IsNullOrWhiteSpace(code))
				return code;

			if (code.IndexOf('\n') < 0)
			{
				if (code[0] == ' ')
					code = code.TrimStart();

				return _indent + code;
			}

			var lines = code.Split(new String[] { Environment.NewLine, "\n" }, StringSplitOptions.None);

			var minSpaces = Int32.MaxValue;
			foreach (var line in lines)
			{
				if (string.IsNullOrWhiteSpace(line) == false)
				{
					var spaces = 0;
					for (int i = 0; i < line.Length; i++)
					{
						if (line[i] != ' ')
							break;

						++spaces;
					}

					if (minSpaces > spaces)
						minSpaces = spaces;
				}
			}

			if (minSpaces != Int32.MaxValue)
			{
				for (int i = 0; i < lines.Length; i++)
				{
					string line = lines[i];
					if (String.IsNullOrWhiteSpace(line))
						continue;

					// Substring cannot overrun, because every non-blank line has at least
					// minSpaces leading spaces.
					lines[i] = _indent + line.Substring(minSpaces);
				}

				return String.Join(Environment.NewLine, lines);
			}

			return code;
		}

		protected string GetCompileCode()
		{
			var builder = CacheStringBuilder.GetBuilder();
			BuildCompileCode(builder);
			return CacheStringBuilder.GetString(builder);
		}

		/// <summary>
		/// Emits the fixed usings plus any registered namespaces, then a Macro class derived from
		/// MacroProvider whose Calculate method holds the indented formula. CalculateByText runs
		/// that method by name.
		/// </summary>
		protected virtual void BuildCompileCode(StringBuilder builder)
		{
			builder.Append(
@"using System;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using System.Linq;").
				Append(GetNamespaces()).
				Append(
@"

public class Macro : MacroProvider
{
    public Macro(MacroContext context) : base(context) { }

    public ").
    Append(GetReturnClassCode()).
    Append(@" Calculate()
    {
").
    Append(FormatMethodCore(GetInnerCode())).
    Append(
@"
    }
}");
		}

		/// <summary>
		/// Lines of the fixed template before the formula body: four using lines, one blank line
		/// and six lines of class and method header.
		/// </summary>
		public virtual int CodeOffset => 11;

		/// <summary>
		/// An explicit ReturnType wins; otherwise the method returns object or void, depending on
		/// IsReturnValue.
		/// </summary>
		protected string GetReturnClassCode()
		{
			return _returnType != null
				? _returnType.GetDisplayName()
				: IsReturnValue
					? "object"
					: "void";
		}

		/// <summary>
		/// Returns null when there are no namespaces, so Append adds nothing. Otherwise each
		/// namespace becomes a using line preceded by a newline.
		/// </summary>
		protected string GetNamespaces()
		{
			return Namespaces.Count > 0
				? Environment.NewLine + String.Join(Environment.NewLine, Namespaces.Select(ns => "using " + ns + ";"))
				: null;
		}

		/// <summary>
		/// Trailing spaces and line breaks are trimmed first. With a returned value, an empty
		/// formula becomes "return null;" and a formula without "return " is wrapped, so "a + b"
		/// becomes "return a + b;". A formula containing "return " anywhere is kept as written.
		/// Without a returned value, only a missing final semicolon is added.
		/// </summary>
		protected string GetInnerCode()
		{
			var formula = Formula?.TrimEnd(' ', '\r', '\n') ?? String.Empty;

			if (IsReturnValue)
			{
				if (formula.Length == 0)
					formula = "return null;";
				else if (formula.Contains("return ") == false)
					formula = "return " + formula + ";";
			}
			else if (formula.Length > 0 && formula[formula.Length - 1] != ';')
				formula = formula + ";";

			return formula;
		}

		#region IXmlSerializable

		XmlSchema IXmlSerializable.GetSchema()
		{
			return null;
		}

		/// <summary>
		/// An empty element gives an empty formula. Otherwise the element's text becomes the
		/// formula and is parsed through the Formula setter.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			if (reader.IsEmptyElement)
			{
				reader.ReadStartElement();
				Formula = String.Empty;
				return;
			}

			Formula = reader.ReadElementContentAsString();
		}

		public void WriteXml(XmlWriter writer)
		{
			// An empty formula writes no content, which ReadXml reads back as an empty formula.
			if (String.IsNullOrEmpty(Formula) == false)
				writer.WriteString(Formula);
		}

		#endregion

		public override DynamicMacro Clone()
		{
			return new FormulaMacro(this);
		}

		#region ToString

		/// <summary>
		/// An empty formula shows as "null" and single-line text as itself. Multi-line text and
		/// flowcharts show as a bracketed caption.
		/// </summary>
		public override string ToString()
		{
			if (String.IsNullOrEmpty(Formula))
				return "null";

			if (IsText && Formula.IndexOf('\n') < 0)
				return Formula;

			string result = Texts.Formula;

			if (IsFlowchart)
				result += ": " + Texts.FlowchartText;

			return "{" + result + "}";
		}

		#endregion

		/// <summary>
		/// Only managed disposal releases the flowchart manager. Nulling the field means a later
		/// access through FlowchartMacro builds a new one.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (disposing && _flowchartMacro != null)
			{
				_flowchartMacro.Dispose();
				_flowchartMacro = null;
			}
		}
	}
}
