/*
 * Turns text from a stack of readers into output lines. It drops "--" remarks, substitutes
 * variables and simple functions, hands registered "#" directive lines to their parsers, and emits
 * every other line only when no if-section is open or the innermost one is enabled. Nested sources
 * are pushed onto Readers and always read from the top, while ParsingSources stops a source from
 * being pushed again while it is still active. Variables live under trimmed upper-case names, and
 * IsMatched is the comparison the directive parsers use. Function lookup tries instance complex
 * functions first, then instance simple, then global complex, then global simple.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SelroLia.DOCs.Common.PreprocessorArrays;
using SelroLia.DOCs.Common.PreprocessorDirectives;
using SelroLia.DOCs.Common.PreprocessorFunctions;
using SelroLia.DOCs.Common.PreprocessorReaders;
using SelroLia.DOCs.Common.PreprocessorSections;
using SelroLia.DOCs.Common.PreprocessorValues;
using SelroLia.DOCs.Common.Resources;

namespace SelroLia.DOCs.Common
{
	public sealed class Preprocessor : IDisposable
	{
        /// <summary>
        /// Open conditional sections, innermost on top; Preprocess emits a plain line only when
        /// this is empty or the top section is Enabled, and Reset empties it.
        /// </summary>
        internal readonly Stack<PreprocessorIfSection> IfSections = new Stack<PreprocessorIfSection>();
        internal int IfLevel = 0;

        /// <summary>
        /// Input sources, current one on top; a pushed source is read to its end before the source
        /// below resumes.
        /// </summary>
        internal readonly Stack<BasePreprocessorReader> Readers = new Stack<BasePreprocessorReader>();
        /// <summary>
        /// TypedSourceName of every reader on the stack; AddReader refuses a reader whose name is
        /// already here, so a source cannot be read again while it is still being read.
        /// </summary>
        internal readonly HashSet<string> ParsingSources = new HashSet<string>();

        /// <summary>
        /// Keys are trimmed upper-case names; constructors and Preprocess replace this with a copy,
        /// so later defines never touch a dictionary passed in by the caller.
        /// </summary>
        internal Dictionary<string, object> Variables = new Dictionary<string, object>();
        /// <summary>
        /// Element type of each array variable under the same key; a name counts as an array only
        /// when it is present both here and in Variables.
        /// </summary>
        internal Dictionary<string, ItemType> ArrayVariablesTypes = new Dictionary<string, ItemType>();

        /// <summary>
        /// Keyed by each parser's Directive; lookups use the upper-cased text after "#", so only
        /// upper-case keys can ever match.
        /// </summary>
        internal readonly Dictionary<string, BaseDirectiveParser> DirectiveParsers = new Dictionary<string, BaseDirectiveParser>();

        internal readonly Dictionary<string, Func<PreprocessorFuncResult>> SimpleFunctions = new Dictionary<string, Func<PreprocessorFuncResult>>();
        internal readonly Dictionary<string, BasePreprocessorFunction> Complexfunctions = new Dictionary<string, BasePreprocessorFunction>();

        internal readonly List<string> AllowedOperators = new List<string>(new[] { "=", "<>", "<", ">", "<", ">=" });
        /// <summary>
        /// Maps each operator to the comparison results that satisfy it; for example "&lt;="
        /// accepts -1 or 0, so a result of 1 fails, and any result other than -1, 0 or 1 matches
        /// nothing.
        /// </summary>
        private readonly Dictionary<string, List<int>> _operationCodes = new Dictionary<string, List<int>>
        {
            { "=", new List<int> { 0 } },
            { "<>", new List<int> { -1, 1 } },
            { "<", new List<int> { -1 } },
            { ">", new List<int> { 1 } },
            { "<=", new List<int> { -1, 0 } },
            { ">=", new List<int> { 0, 1 } },
        };

        /// <summary>
        /// Static and shared by every Preprocessor; ExecuteFunction consults these only after both
        /// instance dictionaries, so an instance entry with the same name wins.
        /// </summary>
        internal static readonly Dictionary<string, Func<PreprocessorFuncResult>> GlobalSimpleFunctions = new Dictionary<string, Func<PreprocessorFuncResult>>();
        internal static readonly Dictionary<string, BasePreprocessorFunction> GlobalComplexfunctions = new Dictionary<string, BasePreprocessorFunction>();

        /// <summary>
        /// Null once every reader has been popped, which is what ends the Preprocess loop.
        /// </summary>
        internal BasePreprocessorReader CurrentReader => Readers.Count > 0 ? Readers.Peek() : null;

        /// <summary>
        /// When true, RemoveRemarks returns lines unchanged, so "--" text reaches the output.
        /// </summary>
        public bool PreserveRemarks { get; set; }

		public Preprocessor()
		{
			// The other constructors chain here, so these registrations are in place for every
			// instance.
			PreprocessorRegistrations.RegisterFunctions(this);
		}

		public Preprocessor(Preprocessor preprocessor) : this()
		{
			// Only variables are copied; the other instance's array types, functions and directive
			// parsers are not.
			if (preprocessor != null && preprocessor.Variables.Count > 0)
			{
				Variables = new Dictionary<string, object>(preprocessor.Variables);
			}
        }

        /// <summary>
        /// Keys are copied exactly as given; lookups upper-case the name, so only upper-case keys
        /// will be found.
        /// </summary>
        public Preprocessor(Dictionary<string, object> predefines) : this()
        {
            if (predefines != null && predefines.Count > 0)
            {
                Variables = new Dictionary<string, object>(predefines);
            }
        }

        #region IDisposable

        /// <summary>
        /// Empties variables, directive parsers and instance functions and disposes any remaining
        /// readers; the static global functions are left in place.
        /// </summary>
        public void Dispose()
        {
            Reset();

            Variables.Clear();
            DirectiveParsers.Clear();
            SimpleFunctions.Clear();
            Complexfunctions.Clear();
            ResetReaders();
        }

        #endregion

        #region Internal functions

        /// <summary>
        /// Always clears the conditional state; variables and readers only on request. Returns this
        /// for chaining.
        /// </summary>
        public Preprocessor Reset(bool withVariables = false, bool withReaders = false)
        {
            IfLevel = 0;
            IfSections.Clear();

            if (withVariables)
            {
                Variables.Clear();
            }

            if (withReaders)
            {
                ResetReaders();
            }

            return this;
        }

        /// <summary>
        /// Pops and disposes every reader and forgets every source name, so any source may be added
        /// again.
        /// </summary>
        internal void ResetReaders()
        {
            while (Readers.Count > 0)
            {
                Readers.Pop().Dispose();
            }

            ParsingSources.Clear();
        }

        /// <summary>
        /// Returns false, and disposes the reader, when its source is already on the stack;
        /// otherwise opens it if needed, pushes it and records its name.
        /// </summary>
        internal bool AddReader(BasePreprocessorReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException(nameof(reader));
			}

			if (ParsingSources.Contains(reader.TypedSourceName))
			{
				reader.Dispose();
				return false;
			}

			if (!reader.IsOpen)
			{
				reader.Open();
			}

			Readers.Push(reader);
			ParsingSources.Add(reader.TypedSourceName);

			return true;
		}

		/// <summary>
		/// Pops the current reader, disposes it through using, and removes its name so the same
		/// source may be read again later.
		/// </summary>
		internal bool BreakCurrentReader()
		{
			if (Readers.Count == 0)
			{
				return false;
			}

			using (var reader = Readers.Pop())
			{
				ParsingSources.Remove(reader.TypedSourceName);
			}

			return true;
		}

        #endregion

        #region IncludeVars

        /// <summary>
        /// Runs the text through Preprocess only for the effect of its directives on Variables and
        /// discards the output. Returns the net change in count, so redefining an existing name
        /// adds 0 and undefining one gives a negative number.
        /// </summary>
        public int IncludeVars(string variables)
        {
            var varsCount = Variables.Count;
            Preprocess(variables);

            return Variables.Count - varsCount;
        }

        /// <summary>
        /// Returns -1 without reading anything when the path is empty or no file exists; UTF-8 is
        /// used when no encoding is given.
        /// </summary>
        public int IncludeVarsFile(string varsFile, Encoding encoding)
        {
            if (string.IsNullOrEmpty(varsFile) || !File.Exists(varsFile))
            {
                return -1;
            }

            return IncludeVars(File.ReadAllText(varsFile, encoding ?? Encoding.UTF8));
        }

        /// <summary>
        /// The result of each file is ignored, so missing files are skipped silently.
        /// </summary>
        public Preprocessor IncludeVarsFiles(Encoding encoding, params string[] varsFiles)
        {
            for (var i = 0; i < varsFiles.Length; i++)
            {
                IncludeVarsFile(varsFiles[i], encoding);
            }

            return this;
        }

        #endregion

        #region Preprocess

        /// <summary>
        /// Passing null variables keeps the current definitions; returns an empty string when the
        /// file is already being read.
        /// </summary>
        public string PreprocessFile(string fileName, Encoding encoding, bool postProcess = false)
        {
            var reader = new PreprocessorFileReader(fileName, encoding);
            return AddReader(reader) ? Preprocess((Dictionary<string, object>)null, postProcess) : string.Empty;
        }

        /// <summary>
        /// Writes nothing when the reader is refused; the output file uses the same encoding as the
        /// input.
        /// </summary>
        public Preprocessor PreprocessFile(string fromFileName, string toFileName, Encoding encoding, bool postProcess = false)
        {
            var reader = new PreprocessorFileReader(fromFileName, encoding);
            if (AddReader(reader))
            {
                var result = Preprocess((Dictionary<string, object>)null, postProcess);
                File.WriteAllText(toFileName, result, encoding);
            }

            return this;
        }

        public string Preprocess(Dictionary<string, object> variables, bool postProcess)
        {
            // Variables are cleared only when a replacement set is given; otherwise definitions
            // from earlier calls survive, which IncludeVars relies on.
            Reset(variables != null);

            if (variables != null)
            {
                Variables = new Dictionary<string, object>(variables);
            }

            var result = new StringBuilder();
            // Counts every line read across all readers, blank ones included, so line numbers in
            // errors are positions in the combined stream rather than within one source.
            var i = 0;
            try
            {
            while (CurrentReader != null)
            {
                // An exhausted reader is popped and the loop continues with the one below,
                // resuming the including source.
                if (!CurrentReader.CanRead)
                {
                    BreakCurrentReader();
                    continue;
                }

                i++;

                var line = CurrentReader.ReadLine();
                // Remarks are stripped before the blank test, so a line holding only a remark
                // disappears completely.
                var lineWithoutRemarks = RemoveRemarks(line);

                if (string.IsNullOrWhiteSpace(lineWithoutRemarks))
                {
                    continue;
                }

                // Variables are substituted before functions and before directive detection, so a
                // directive's name or arguments may come from variables or function results.
                lineWithoutRemarks = VariablesProcessor.Process(this, lineWithoutRemarks);
                lineWithoutRemarks = SimpleFunctionsProcessor.Process(this, lineWithoutRemarks);

                // Directive lines go to their parser whatever the state of the if-sections and
                // never reach the output.
                if (HasDirective(lineWithoutRemarks))
                {
                    ParseDirective(lineWithoutRemarks, i);
                }
                else if (IfSections.Count <= 0 || IfSections.Peek().Enabled)
                {
                    // Avoids doubling the line break when a substituted value leaves the line
                    // already ending in one.
                    if (lineWithoutRemarks.EndsWith(Environment.NewLine))
                    {
                        result.Append(lineWithoutRemarks);
                    }
                    else
                    {
                        result.AppendLine(lineWithoutRemarks);
                    }
                }
            }
            }
            catch
            {
                // Disposes every reader on failure so the next call does not resume a half-read
                // stream; the exception is rethrown unchanged.
                ResetReaders();
                throw;
            }

            return postProcess ? Postprocessor.Postprocess(this, result.ToString()) : result.ToString();
        }

        public string Preprocess(string value)
        {
            return Preprocess(value, null, false);
        }

        public string Preprocess(string value, bool postProcess)
        {
            return Preprocess(value, null, postProcess);
        }

        public string Preprocess(string value, Dictionary<string, object> variables)
        {
            return Preprocess(value, variables, false);
        }

        /// <summary>
        /// Returns an empty string without processing when a reader for the same source name is
        /// already active.
        /// </summary>
        public string Preprocess(string value, Dictionary<string, object> variables, bool postProcess)
        {
            var reader = new PreprocessorStringReader(value);
            return AddReader(reader) ? Preprocess(variables, postProcess) : string.Empty;
        }

        #endregion

        #region Variables

        /// <summary>
        /// A name that is present with a null value returns null, not defaultValue.
        /// </summary>
        public object GetVariableValue(string variable, object defaultValue = null)
        {
            return Variables.TryGetValue(variable.Trim().ToUpper(), out var value) ? value : defaultValue;
        }

        public object[] GetArrayVariableValue(string variable, object defaultValue = null)
        {
            // Gives an empty array for a non-array name, but null when the stored value is not an
            // object[].
            return IsArrayVariable(variable) ? Variables[variable.Trim().ToUpper()] as object[] : Array.Empty<object>();
        }

        public Preprocessor DefineVariable(string variable, object value)
        {
            // When IsArrayTypeVariable accepts the name, its type is recorded and the value is
            // stored as converted by GetArrayTypeValue; plain names are stored upper-cased.
            if (variable.IsArrayTypeVariable())
            {
                var clearVariable = variable.ExtractVariableName();

                ArrayVariablesTypes[clearVariable] = variable.ExtractVariableType();
                Variables[clearVariable] = variable.GetArrayTypeValue(value);
            }
            else
            {
                Variables[variable.Trim().ToUpper()] = value;
            }

            return this;
        }

        /// <summary>
        /// A name that is absent, or holds false, is simply set to the value. Otherwise the string
        /// forms are concatenated: "ab" appended with 1 gives "ab1", and a null value appends
        /// "null".
        /// </summary>
        public Preprocessor AppendVariable(string variable, object value)
        {
            if (!IsVariableDefined(variable))
            {
                Variables[variable.Trim().ToUpper()] = value;
                return this;
            }

            var variableValue = GetVariableValue(variable, string.Empty).ToString();
            Variables[variable.Trim().ToUpper()] = variableValue + (value?.ToString() ?? "null");

            return this;
        }

        public Preprocessor UndefineVariable(string variable)
        {
            // Null or empty names are ignored; both the value and any array type are removed.
            if (!string.IsNullOrEmpty(variable))
            {
                var uppVar = variable.Trim().ToUpper();
                Variables.Remove(uppVar);
                ArrayVariablesTypes.Remove(uppVar);
            }
            return this;
        }

        public Preprocessor DefineVariables(object value, params string[] variables)
        {
            for (var i = 0; i < variables.Length; i++)
            {
                DefineVariable(variables[i], value);
            }

            return this;
        }

        public Preprocessor UndefineVariables(params string[] variables)
        {
            for (var i = 0; i < variables.Length; i++)
            {
                UndefineVariable(variables[i]);
            }

            return this;
        }

        /// <summary>
        /// Counts as defined when present and not the boolean false; for example 0 or "" is
        /// defined, while false is not.
        /// </summary>
        public bool IsVariableDefined(string variable)
        {
            if (!string.IsNullOrEmpty(variable) && Variables.ContainsKey(variable.Trim().ToUpper()))
            {
                var varValue = GetVariableValue(variable);
                return !(varValue is bool boolValue && !boolValue);
            }

            return false;
        }

        public bool IsArrayVariable(string variable)
        {
            if (string.IsNullOrEmpty(variable))
            {
                return false;
            }

            var uppVar = variable.Trim().ToUpper();
            return Variables.ContainsKey(uppVar) && ArrayVariablesTypes.ContainsKey(uppVar);
        }

        /// <summary>
        /// Falls back to String both for a blank name and for a name that has no recorded array
        /// type.
        /// </summary>
        public ItemType GetArrayVariableType(string variable)
        {
            if (string.IsNullOrEmpty(variable))
            {
                return ItemType.String;
            }

            var uppVar = variable.Trim().ToUpper();
            return Variables.ContainsKey(uppVar) && ArrayVariablesTypes.TryGetValue(uppVar, out var varType) ? varType : ItemType.String;
        }

        #endregion

        #region Functions

        /// <summary>
        /// Rejects blank names with ArgumentNullException and names that SimpleFunctionsProcessor
        /// does not accept with InvalidOperationException.
        /// </summary>
        private void CheckFunctionName(string functionName)
        {
            if (string.IsNullOrWhiteSpace(functionName))
            {
                throw new ArgumentNullException(nameof(functionName));
            }

            var normFuncName = functionName.ToUpperInvariant().Trim();
            if (!SimpleFunctionsProcessor.IsCorrectFunctionName(this, normFuncName))
            {
                throw new InvalidOperationException("Invalid function name: '" + functionName + "'");
            }
        }

        /// <summary>
        /// The plain value is wrapped with Build on every call, so body runs on each invocation;
        /// registering the same name again replaces the earlier entry.
        /// </summary>
        public void RegisterFunction(string functionName, Func<object> body, bool isGlobal = false)
        {
            CheckFunctionName(functionName);

            if (body == null)
            {
                throw new ArgumentNullException(nameof(body));
            }

            var normFuncName = functionName.ToUpperInvariant().Trim();
            if (isGlobal)
            {
                GlobalSimpleFunctions[normFuncName] = () => PreprocessorFuncResult.Build(body(), 0);
            }
            else
            {
                SimpleFunctions[normFuncName] = () => PreprocessorFuncResult.Build(body(), 0);
            }
        }

        public void RegisterFunction(string functionName, Func<PreprocessorFuncResult> body, bool isGlobal = false)
        {
            CheckFunctionName(functionName);

            if (body == null)
            {
                throw new ArgumentNullException(nameof(body));
            }

            var normFuncName = functionName.ToUpperInvariant().Trim();
            if (isGlobal)
            {
                GlobalSimpleFunctions[normFuncName] = body;
            }
            else
            {
                SimpleFunctions[normFuncName] = body;
            }
        }

        /// <summary>
        /// Complex functions receive the preprocessor, the line number and the arguments; the name
        /// is checked before the function is stored.
        /// </summary>
        public void RegisterFunction(BasePreprocessorFunction func, bool isGlobal = false)
        {
            if (func == null)
            {
                throw new ArgumentNullException(nameof(func));
            }

            CheckFunctionName(func.Name);

            var normFuncName = func.Name.ToUpperInvariant().Trim();
            if (isGlobal)
            {
                GlobalComplexfunctions[normFuncName] = func;
            }
            else
            {
                Complexfunctions[normFuncName] = func;
            }
        }

        /// <summary>
        /// Returns null for a blank or unknown name. Lookup order means, for example, that a local
        /// simple function named X hides a global complex X. Simple functions receive neither the
        /// arguments nor the line number.
        /// </summary>
        public PreprocessorFuncResult ExecuteFunction(string function, int lineNumber, params string[] arguments)
        {
            if (string.IsNullOrWhiteSpace(function))
            {
                return null;
            }

            var funcName = function.ToUpperInvariant().Trim();
            if (Complexfunctions.TryGetValue(funcName, out var preFunc))
            {
                return preFunc.Execute(this, lineNumber, arguments);
            }

            return SimpleFunctions.TryGetValue(funcName, out var simpleFunc) ? simpleFunc()
                : GlobalComplexfunctions.TryGetValue(funcName, out preFunc) ? preFunc.Execute(this, lineNumber, arguments)
                : GlobalSimpleFunctions.TryGetValue(funcName, out simpleFunc) ? simpleFunc()
                : null;
        }

        #endregion

        #region Directives

        /// <summary>
        /// A later parser with the same Directive replaces the earlier one.
        /// </summary>
        public void RegisterDirective(BaseDirectiveParser directiveParser)
        {
            if (directiveParser == null)
            {
                throw new ArgumentNullException(nameof(directiveParser));
            }

            DirectiveParsers[directiveParser.Directive] = directiveParser;
        }

        private void ParseDirective(string line, int lineNumber)
        {
            // The directive name is taken with ExtractFrom between "#" and " ", then upper-cased.
            var directive = StringsHelper.ExtractFrom(line, "#", " ").Trim().ToUpper();
            if (!DirectiveParsers.TryGetValue(directive, out var parser))
            {
                throw new InvalidDataException(String.Format(Resources.Resources.Preprocessor_UnknownDirective, LineNumberStr(lineNumber), directive));
            }

            var directiveLine = StringsHelper.ExtractFrom(line, directive, "").Trim();

            // Splitting into at most 5 parts leaves everything after the fourth separator in the
            // last part.
            var parameters = directiveLine.Split(PreprocessorConsts.Separators, 5);
            parser.Parse(this, directive, directiveLine, parameters, lineNumber);
        }

        private static string LineNumberStr(int lineNumber)
        {
            return $"[{lineNumber}] ";
        }

        /// <summary>
        /// Flips the innermost open section, and throws when no section is open.
        /// </summary>
        internal void InverseIf(int lineNumber)
        {
            var section = IfSections.Count > 0 ? IfSections.Peek() : null;
            if (section == null)
            {
                throw new InvalidDataException(String.Format(Resources.Resources.Preprocessor_IFSectionNotOpened, LineNumberStr(lineNumber)));
            }

            section.Inverse(lineNumber);
        }

        internal PreprocessorIfSection RemoveIf(int lineNumber)
        {
            // Throws rather than returning null when no section is open.
            return IfSections.Count > 0 ? IfSections.Pop() : throw new InvalidDataException(String.Format(Resources.Resources.Preprocessor_IFSectionNotOpened, LineNumberStr(lineNumber)));
        }

        /// <summary>
        /// Only lines whose first non-space, non-tab character is "#" and whose name is registered
        /// count as directives. An unregistered "#word" line is emitted as ordinary text, so
        /// Preprocess never reaches ParseDirective's unknown-directive error.
        /// </summary>
        private bool HasDirective(string line)
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                return false;
            }

            if (!line.TrimStart(' ', '\t').StartsWith("#"))
            {
                return false;
            }

            var directive = StringsHelper.ExtractFrom(line, "#", " ").Trim().ToUpper();
            return DirectiveParsers.ContainsKey(directive);
        }

        #endregion

        #region Removers

        private string RemoveRemarks(string line)
        {
            if (PreserveRemarks)
            {
                return line;
            }

            if (string.IsNullOrWhiteSpace(line))
            {
                return line;
            }

            // Everything from the first "--" anywhere in the line is cut; for example "a = 1 --
            // note" becomes "a = 1 ".
            var i = line.IndexOf("--");
            return i < 0 ? line : line.Substring(0, i);
        }

        #endregion

        #region Comparing

        private int CompareVariableTo(string variable, object value)
        {
            // When the variable is undefined or holds null, its own name text is compared instead,
            // so a literal may stand on the left. Both sides are first converted with
            // TryGetNativeSimpleValue.
            var left = (GetVariableValue(variable) ?? variable).TryGetNativeSimpleValue();
            var right = value.TryGetNativeSimpleValue();
            return ObjectsCompareHelper.CompareTo(left, right);
        }

        internal bool IsMatched(string variable, string operation, object value, int lineNumber)
        {
            // Without an operator the test is only whether the variable is defined, as
            // IsVariableDefined decides.
            if (string.IsNullOrEmpty(operation))
            {
                return IsVariableDefined(variable);
            }

            if (!_operationCodes.TryGetValue(operation, out var codes))
            {
                throw new InvalidDataException(String.Format(Resources.Resources.Preprocessor_UnknownOperator, LineNumberStr(lineNumber), operation));
            }

            // For example, variable 5, ">=" and value 3: if CompareTo returns 1, the codes {0, 1}
            // contain it, so the test matches.
            var badResult = CompareVariableTo(variable, value);
            return codes.Contains(badResult);
        }

        #endregion
    }
}
