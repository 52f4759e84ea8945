/*
 * Base class for keyword sets that turn split formula words into code blocks, with shared helpers
 * that the ParseWord overrides use. Words arrive as CodeFragment ranges over a single code string,
 * so the helpers take both the list and the string. TryGetIndexerPath pulls the quoted path out of
 * an indexer such as Keyword["path"]. TryParseCommonBlock and TryParseCommonBlocks handle ToString
 * calls that follow a path. TryParseParameters turns a bracketed argument word into typed values.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.LinkTypes;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.Analyzers
{
	internal abstract class CodeLanguage
	{
		public abstract Language Language { get; }
		/// <summary>
		/// Returns null for a word it does not understand. The overrides set canBreak to true once
		/// they have consumed every word that follows in texts.
		/// </summary>
		public abstract CodeBlock ParseWord(List<CodeFragment> texts, ReadOnlySpan<char> word, string code, out bool canBreak);

		/// <summary>
		/// Reads the path from a word shaped as key, '[', '"', path, '"', ']', ignoring trailing
		/// line breaks. For Parameter["Name"] with keyLength 9, end is 16, word[9] is '[', word[10]
		/// and word[15] are quotes and word[16] is ']'. The slice then starts at 11 with length 16
		/// - 9 - 3 = 4, giving Name. The key text itself is not checked here.
		/// </summary>
		protected internal static bool TryGetIndexerPath(ReadOnlySpan<char> word, int keyLength, out ReadOnlySpan<char> path)
		{
			int end = word.Length - 1;
			for (int i = end; i >= 0; i--)
            {
				char c = word[i];
				if (c is '\n' or '\r')
				{
					end--;
					continue;
				}

				break;
            }

			// The length test keeps every index read in range. When end equals keyLength + 3 the
			// path is empty, as in Parameter[""].
			if (end >= keyLength + 3 && word[keyLength] == '[' && word[keyLength + 1] == '"' && word[end - 1] == '"' && word[end] == ']')
            {
				path = word.Slice(keyLength + 2, end - keyLength - 3);
				return true;
            }

			path = default;
			return false;
		}

		/// <summary>
		/// Requires every word from objectTextPosition onward to be a common block, wrapping
		/// codeBlock each time. Words that a block consumed are skipped through skipNext. The first
		/// unrecognised word returns false, and an empty range returns true.
		/// </summary>
		protected internal static bool TryParseCommonBlocks(List<CodeFragment> texts, string code, int objectTextPosition, ref CodeBlock codeBlock)
        {
			int skipNext = 0;
			for (int i = objectTextPosition; i < texts.Count; i++)
			{
				// Если нужно пропустить слово
				if (skipNext > 0)
				{
					skipNext--;
					continue;
				}

				ReadOnlySpan<char> word = texts[i].GetWord(code);
				if (!TryParseCommonBlock(texts, word, code, i, ref codeBlock, ref skipNext))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Only ToString is recognised, in the forms ToString ( ) and ToString ( "format" ), where
		/// each bracket is a word of its own. Any other word returns false. On success codeBlock
		/// becomes a ToStringCodeBlock around the current block, and skipNext counts the words
		/// consumed after ToString.
		/// </summary>
		protected internal static bool TryParseCommonBlock(List<CodeFragment> texts, ReadOnlySpan<char> word, string code, int objectTextPosition, ref CodeBlock codeBlock, ref int skipNext)
        {
			// Слово преобразования в строковое представление
			if (word.Equals("ToString".AsSpan(), StringComparison.Ordinal))
			{
				// Two words are always consumed: the opening bracket, then either the closing
				// bracket or the format. The format form adds one more word below.
				skipNext += 2;

				if (texts.Count <= objectTextPosition + 2
					|| !texts[objectTextPosition + 1].GetWord(code).Equals("(".AsSpan(), StringComparison.Ordinal))
					return false;

				word = texts[objectTextPosition + 2].GetWord(code);
				// Закрывающая скобка. Форматирование не задано
				if (word.Equals(")".AsSpan(), StringComparison.Ordinal))
				{
					word = ReadOnlySpan<char>.Empty;
				}
				else
				{
					++skipNext;
					if (texts.Count <= objectTextPosition + 3 || !texts[objectTextPosition + 3].GetWord(code).Equals(")".AsSpan(), StringComparison.Ordinal))
						return false;
				}

				// The format must be wrapped in double quotes, which are stripped, so "N2" becomes
				// N2. A word that is a single quote character fails the length test.
				if (word.Length > 0)
				{
					if (word.Length < 2 || word[0] != '"' || word[word.Length - 1] != '"')
						return false;

					// Обрабатываем формат
					word = word.Slice(1, word.Length - 2);
				}

				// ToString needs an existing block to convert.
				if (codeBlock is null)
					return false;

				codeBlock = word.Length > 0 ? new ToStringCodeBlock(codeBlock, word.ToString()) : new ToStringCodeBlock(codeBlock);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Reads arguments from three words starting at objectTextPosition: "(", the whole argument
		/// text, and ")". The text is split on commas. Required values are read by position;
		/// optional ones are read by position or as name: value, and every optional slot starts
		/// with its default. For required [int] and optional [(bool, flag, false), (string, name,
		/// null)], the text 5, name: "x" gives [5, false, "x"]. Any conversion failure returns
		/// false, with parameters already allocated.
		/// </summary>
		protected internal static bool TryParseParameters(List<CodeFragment> texts, string code, int objectTextPosition,
			out object[] parameters,
			List<Type> parameterTypes, List<(Type ParameterType, string ParameterName, object ParameterDefaultValue)> optionalParameterTypes = null)
		{
			int count = parameterTypes.Count;
			int optionalParameterInfoCount = 0;
			if (!optionalParameterTypes.IsNullOrEmpty())
			{
				optionalParameterInfoCount = optionalParameterTypes.Count;
				count += optionalParameterInfoCount;
			}

			parameters = new object[count];

			if (texts.Count <= objectTextPosition + 2
				|| !texts[objectTextPosition].GetWord(code).Equals("(".AsSpan(), StringComparison.Ordinal) || !texts[objectTextPosition + 2].GetWord(code).Equals(")".AsSpan(), StringComparison.Ordinal))
				return false;

			string[] parametersText = texts[objectTextPosition + 1].GetWord(code).ToString().Split(',');

			// Rejects fewer pieces than the required count, or more than required plus optional.
			if (parametersText.Length < parameterTypes.Count || parametersText.Length > count)
				return false;

			for (int i = 0; i < parameterTypes.Count; i++)
			{
				Type parameterType = parameterTypes[i];
				string parameterText = parametersText[i].Trim();
				if (TryParseParameterValue(parameterText, parameterType, out object value))
					parameters[i] = value;
				else
					return false;
			}

			if (!optionalParameterTypes.IsNullOrEmpty())
			{
				for (int i = 0; i < optionalParameterTypes.Count; i++)
				{
					parameters[parameterTypes.Count + i] = optionalParameterTypes[i].ParameterDefaultValue;
				}
				// i walks the argument pieces after the required ones, and j tracks the matching
				// optional slot by position. j also advances past named pieces.
				for (int i = parameterTypes.Count, j = 0; i < parametersText.Length; i++, j++)
				{
					string parameterText = parametersText[i].Trim();

					// A quoted piece is always treated as positional, even if it contains a colon.
					// Otherwise a colon marks a named argument, and an unknown name returns false.
					if (parameterText.Length < 2 || parameterText[0] != '"' || parameterText[parameterText.Length - 1] != '"')
					{
						int index = parameterText.IndexOf(':');
						if (index > -1)
						{
							string parameterName = parameterText.Substring(0, index).TrimEnd();
							parameterText = parameterText.Substring(index + 1).TrimStart();

							index = optionalParameterTypes.IndexOf(p => p.ParameterName == parameterName);
							if (index == -1)
								return false;

							if (TryParseParameterValue(parameterText, optionalParameterTypes[index].ParameterType, out object optionalValue))
								parameters[parameterTypes.Count + index] = optionalValue;
							else
								return false;

							continue;
						}
					}

					// A positional optional value is stored at index i, which equals
					// parameterTypes.Count + j.
					if (TryParseParameterValue(parameterText, optionalParameterTypes[j].ParameterType, out object value))
						parameters[i] = value;
					else
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Strings accept the literal null, or a double-quoted value with the quotes stripped and
		/// nothing unescaped. Bools accept only lowercase true and false. Every other type is
		/// converted by TypesHelper.TryConvert.
		/// </summary>
		private static bool TryParseParameterValue(string parameterText, Type parameterType, out object value)
        {
			value = null;
			if (parameterType == typeof(string))
			{
				if (parameterText == "null")
				{
					return true;
				}
				if (parameterText.Length < 2 || parameterText[0] != '"' || parameterText[parameterText.Length - 1] != '"')
					return false;

				value = parameterText.Substring(1, parameterText.Length - 2);
				return true;
			}
			if (parameterType == typeof(bool))
			{
				if (parameterText == "true")
				{
					value = true;
					return true;
				}
				
				if (parameterText == "false")
				{
					value = false;
					return true;
				}

				return false;
			}

			return TypesHelper.TryConvert(parameterText, parameterType, out value);
		}

	}
}
