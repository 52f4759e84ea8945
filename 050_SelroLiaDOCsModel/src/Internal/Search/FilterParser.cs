/*
 * Turns a text filter expression into ReferenceObjectTerm objects inside Filter, reading it one
 * character at a time. Parse keeps instance flags that say whether a parameter path, a comparison
 * value or a logical operator comes next. Whitespace and closing brackets end a token.
 * ParseParameter reads the path and the comparison operator after it, and ParseValue converts the
 * value and then expects a logical operator. Round brackets open and close nested term groups, and
 * subclasses can change path and value handling through the virtual hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Search
{
	public class FilterParser
	{
		#region Constructors

		public FilterParser(ParameterGroup mainGroup)
		{
			Filter = new Filter(mainGroup);
		}

		/// <summary>
		/// Lets subclasses parse into an existing filter; a null filter throws.
		/// </summary>
		protected FilterParser(Filter filter)
		{
			Filter = filter ?? throw new ArgumentNullException(nameof(filter));
		}

		#endregion

		#region Public Properties

		public Filter Filter { get; }

		#endregion

		#region Public Methods

		/// <summary>
		/// Parse never resets the flags and always adds to the same Filter, so a second call
		/// carries on from the state the first one left. With throwOnError false, syntax errors
		/// return null instead of throwing. The one exception is an unknown logical operator, which
		/// is skipped.
		/// </summary>
		public Filter Parse(string str, bool throwOnError)
		{
			TermGroup group = Filter.Terms;

			ReferenceObjectTerm currentTerm = null;
			LogicalOperator currentOperator = LogicalOperator.And;

			StringBuilder text = new StringBuilder();

			for (int i = 0; i < str.Length; i++)
			{
				switch (str[i])
				{
					case '\n':
					case '\r':
					case ' ':
						// Inside [ ] or an open quote, whitespace falls through and is appended,
						// so bracketed paths and quoted values keep their spaces. Anywhere else it
						// ends the current token and is dropped.
						if (!_waitForClosingBracket && !_waitForQuote)
						{
							if (text.Length != 0 || _parsingValue)
							{
								if (_parsingParameter)
								{
									var newTerm = ParseParameter(str, group, currentOperator, text, ref i, throwOnError);

									if (newTerm == null)
									{
										return null;
									}

									currentTerm = newTerm;
								}
								else
								{
									if (_parsingValue)
									{
										ParseValue(currentTerm, text);
									}
									else if (_parsingLogicalOperator)
									{
										// Names are compared case-insensitively. An unknown name
										// throws, or with throwOnError false it is dropped and the
										// previous operator stays in force.
										if (string.Compare(text.ToString(), LogicalOperator.And.GetName(), true) == 0)
										{
											currentOperator = LogicalOperator.And;
										}
										else if (string.Compare(text.ToString(), LogicalOperator.Or.GetName(), true) == 0)
										{
											currentOperator = LogicalOperator.Or;
										}
										else if (string.Compare(text.ToString(), LogicalOperator.Else.GetName(), true) == 0)
										{
											currentOperator = LogicalOperator.Else;
										}
										else if (throwOnError)
										{
											throw new ArgumentException(
												string.Format(Messages.WrongFilterLogicalOperator, str, i, text),
												nameof(str)
											);
										}

										text.Clear();
										_parsingLogicalOperator = false;
										_parsingParameter = true;
									}
								}
							}

							continue;
						}

						break;
					case '[':
						if (_parsingParameter)
						{
							_waitForClosingBracket = true;
						}
						break;
					case ']':
						if (_waitForClosingBracket)
						{
							_waitForClosingBracket = false;
						}
						break;
					case '\'':
						// A quote after a backslash stays in the text. An unescaped one ends the
						// quoting and is not appended. The opening quote never gets here, because
						// ParseParameter steps over it.
						if (_waitForQuote && (str[i - 1] != '\\'))
						{
							_waitForQuote = false;
							continue;
						}

						break;
					case '(':
						if (!_waitForClosingBracket && !_waitForQuote && !_parsingValue)
						{
							if (currentTerm != null && !_parsingLogicalOperator && !_parsingParameter)
							{
								if (throwOnError)
								{
									throw new ArgumentException(
										string.Format(Messages.WrongBracketInFilterExpression, str, i),
										nameof(str)
									);
								}

								return null;
							}
							else
							{
								// The new group is joined to its siblings by the operator read
								// last, and the bracket is not kept in the text.
								group = group.AddGroup(currentOperator, TermGroupItemType.Default);
								continue;
							}
						}

						break;
					case ')':
						if (!_waitForClosingBracket && !_waitForQuote)
						{
							// A closing bracket at root level has no matching opener.
							if (group.Owner == null)
							{
								if (throwOnError)
								{
									throw new ArgumentException(
										string.Format(Messages.WrongBracketInFilterExpression, str, i),
										nameof(str)
									);
								}

								return null;
							}
							else
							{
								group = group.Owner;

								if (_parsingValue)
								{
									// Reuses the whitespace branch, so a value written right
									// against the bracket, as in x), is finished before the next
									// token.
									goto case '\r';
								}
								else if (!_parsingLogicalOperator)
								{
									if (throwOnError)
									{
										throw new ArgumentException(
											string.Format(Messages.WrongBracketInFilterExpression, str, i),
											nameof(str)
										);
									}

									return null;
								}
								else
								{
									continue;
								}
							}
						}

						break;
				}

				text.Append(str[i]);
			}

			// A value that runs to the end of the string has no whitespace after it, so it is
			// finished here.
			if (_parsingValue)
			{
				ParseValue(currentTerm, text);
			}

			// Leftover text with no term at all means nothing was recognised. Once any term
			// exists, trailing text is ignored.
			if (Filter.Terms.Count == 0 && text.Length > 0)
			{
				if (throwOnError)
				{
					throw new ArgumentException(
						string.Format(Messages.WrongParseFilterWarning, str),
						nameof(str)
					);
				}
				else
				{
					return null;
				}
			}

			return Filter;
		}

		/// <summary>
		/// The text still holds any square brackets, because they are appended like other
		/// characters.
		/// </summary>
		protected virtual ReferenceObjectTerm ParsePath(string str, TermGroup currentGroup, LogicalOperator currentOperator, StringBuilder text, ref int i, bool throwOnError)
		{
			ReferencePath path;
			bool parsed = ReferencePath.TryParse(text.ToString(), Filter.MasterGroup, out path);

			if (!parsed)
			{
				if (throwOnError)
				{
					throw new ArgumentException(
						string.Format(Messages.WrongParameterInFilterExpression, str, i, text),
						nameof(str)
					);
				}

				return null;
			}

			var newTerm = new ReferenceObjectTerm(currentGroup, currentOperator)
			{
				Path = path,
			};

			return newTerm;
		}

		#endregion

		#region Private Methods

		private ReferenceObjectTerm ParseParameter(string str, TermGroup currentGroup, LogicalOperator currentOperator, StringBuilder text, ref int i, bool throwOnError)
		{
			var currentTerm = ParsePath(str, currentGroup, currentOperator, text, ref i, throwOnError);

			if (currentTerm == null)
				return null;

			// The operator name must start right after the single whitespace at i, and afterwards
			// i points just past the name. Example: for "Size op 5", the space at 4 triggers the
			// call, "op" is read at 5 and 6, and i becomes 7.
			foreach (var pair in _operators)
			{
				if (i + pair.Key.Length < str.Length)
				{
					if (string.Compare(str.Substring(i + 1, pair.Key.Length), pair.Key, true) == 0)
					{
						currentTerm.Operator = pair.Value;
						i += pair.Key.Length + 1;
						text.Clear();

						break;
					}
				}
			}

			if (currentTerm.Operator == null)
			{
				if (throwOnError)
				{
					throw new ArgumentException(
						string.Format(Messages.WrongParameterOperatorInFilterExpression, str, i, text),
						nameof(str)
					);
				}

				return null;
			}

			_parsingParameter = false;

			if (currentTerm.Operator.SupportsSecondOperand)
			{
				// An operator that needs a value but ends the string is an error.
				if (i + 1 >= str.Length)
				{
					if (throwOnError)
					{
						throw new ArgumentException(
							string.Format(Messages.WrongParameterValueInFilterExpression, str, i, text),
							nameof(str)
						);
					}

					return null;
				}

				_parsingValue = true;

				// Skipping the opening quote keeps it out of the text.
				if (str[i + 1] == '\'')
				{
					_waitForQuote = true;
					i++;
				}
			}
			else
			{
				_parsingLogicalOperator = true;
			}

			return currentTerm;
		}

		/// <summary>
		/// Splits list values on commas, trims spaces and strips one pair of surrounding quotes
		/// from each element before parsing it. Only this list branch assigns currentTerm.Value
		/// itself.
		/// </summary>
		internal static object ParseValueCore(ReferenceObjectTerm currentTerm, string text, Func<ReferenceObjectTerm, string, object> parser = null)
		{
			if (parser == null)
				parser = ParseValueBase;

			if (currentTerm.Operator.RequireValueList)
			{
				List<object> values = new List<object>();

				// Example: 'a','b' arrives as a,'b', because the quote tracking consumes only the
				// first pair. Splitting gives a and 'b', and the second loses its quotes below.
				foreach (string valuePart in text.Split(_valueListDelimiter))
				{
					string valueString = valuePart.Trim(_valueTrimChars);

					if (valueString.Length > 1 && valueString[0] == '\'' && valueString[valueString.Length - 1] == '\'')
					{
						valueString = valueString.Substring(1, valueString.Length - 2);
					}

					values.Add(parser(currentTerm, valueString));
				}

				currentTerm.Value = values;
				return values;
			}
			else
			{
				string tempText = text.ToString();

				// The literal NULL, matched case-sensitively, is returned as the string itself and
				// never reaches parser.
				if (tempText == "NULL")
				{
					return tempText;
				}
				else
				{
					return parser(currentTerm, tempText);
				}
			}
		}

		private void ParseValue(ReferenceObjectTerm currentTerm, StringBuilder text)
		{
			// Passes the virtual ParseValue as the element parser, then switches to expecting a
			// logical operator and calls OnParseTerm.
			currentTerm.Value = ParseValueCore(currentTerm, text.ToString(), ParseValue);

			text.Clear();

			_parsingValue = false;
			_parsingLogicalOperator = true;

			OnParseTerm(currentTerm);
		}

		/// <summary>
		/// The default asks the path's current item to parse the text.
		/// </summary>
		protected virtual object ParseValue(ReferenceObjectTerm currentTerm, string value)
		{
			return ParseValueBase(currentTerm, value);
		}

		protected virtual void OnParseTerm(ReferenceObjectTerm currentTerm)
		{

		}

		private static object ParseValueBase(ReferenceObjectTerm currentTerm, string value)
		{
			// Returns null when the term or its path is null.
			return currentTerm?.Path?.CurrentItem.ParseTermValue(value);
		}

		#endregion

		#region Private fields

		/// <summary>
		/// Longest names come first, so a name that is a prefix of a longer one cannot match before
		/// it and leave the rest of the longer name behind.
		/// </summary>
		private static readonly IEnumerable<KeyValuePair<string, ComparisonOperator>> _operators =
			ComparisonOperator
				.GetAllOperators()
				.Select(op => new
				{
					op,
					name = op.ToString()
				})
				.OrderByDescending(a => a.name.Length)
				.Select(a => new KeyValuePair<string, ComparisonOperator>(a.name, a.op))
				.ToList();

		private static readonly char[] _valueListDelimiter = { ',' };
		private static readonly char[] _valueTrimChars = { ' ' };
		/// <summary>
		/// The three parsing flags track which token comes next. The two wait flags mark an open [
		/// or quote, inside which whitespace and brackets are plain text.
		/// </summary>
		private bool _parsingParameter = true;
		private bool _parsingValue = false;
		private bool _parsingLogicalOperator = false;
		private bool _waitForClosingBracket = false;
		private bool _waitForQuote = false;

		#endregion
	}
}
