namespace SelroLia.DOCs.Model.Internal.Search
{
	using System.Text;
	using System.Text.RegularExpressions;

	using SelroLia.DOCs.Data.Search;
	using SelroLia.DOCs.Model.Macros;
	using SelroLia.DOCs.Model.Search;
	using TermGroupItem = SelroLia.DOCs.Data.Search.TermGroupItem;

	#region Class ContainsSubstringOperator
	/// <summary>
	/// Case-insensitive substring test; a null on either side never matches.
	/// </summary>
	internal class ContainsSubstringOperator : ComparisonOperator
	{
		public ContainsSubstringOperator()
		{
		}

		/// <summary>
		/// Тип оператора сравнения
		/// </summary>
		public override ComparisonOperatorType Type
		{
			get
			{
				return ComparisonOperatorType.ContainsSubstring;
			}
		}

		/// <summary>
		/// Сравнивает с помощью данного оператора сравнения два значения
		/// </summary>
		/// <param name="firstOperand">Первое значение операнда</param>
		/// <param name="secondOperand">Второе значение операнда</param>
		/// <returns>Результат сравнения операндов</returns>
		public override bool Compare(object firstOperand, object secondOperand)
		{
			// OrdinalIgnoreCase compares characters without the current culture, so results don't
			// depend on locale.
			return firstOperand != null
				&& secondOperand != null
				&& firstOperand.ToString().IndexOf(secondOperand.ToString(), System.StringComparison.OrdinalIgnoreCase) >= 0;
		}

		/// <summary>
		/// Возвращает отображаемое имя данного оператора.
		/// </summary>
		public override string ToString()
		{
			return Resources.Strings.Texts.ContainsOperationText;
		}

		internal override OperationType ServerOperationType { get { return OperationType.Contains; } }
	}
	#endregion
	#region Class EndsWithSubstringOperator
	/// <summary>
	/// Case-insensitive suffix test; a null on either side never matches.
	/// </summary>
	internal class EndsWithSubstringOperator : ComparisonOperator
	{
		public EndsWithSubstringOperator()
		{
		}

		/// <summary>
		/// Тип оператора сравнения
		/// </summary>
		public override ComparisonOperatorType Type
		{
			get
			{
				return ComparisonOperatorType.EndsWithSubstring;
			}
		}

		/// <summary>
		/// Сравнивает с помощью данного оператора сравнения два значения
		/// </summary>
		/// <param name="firstOperand">Первое значение операнда</param>
		/// <param name="secondOperand">Второе значение операнда</param>
		/// <returns>Результат сравнения операндов</returns>
		public override bool Compare(object firstOperand, object secondOperand)
		{
			return firstOperand != null
				&& secondOperand != null
				&& firstOperand.ToString().EndsWith(secondOperand.ToString(), true, null);
		}

		/// <summary>
		/// Возвращает отображаемое имя данного оператора.
		/// </summary>
		public override string ToString()
		{
			return Resources.Strings.Texts.EndsWithOperationText;
		}

		internal override OperationType ServerOperationType { get { return OperationType.EndsWith; } }
	}
	#endregion
	#region Class IsEmptyStringOperator
	/// <summary>
	/// A null value or one whose text is empty counts as empty; the second operand is ignored.
	/// </summary>
	internal class IsEmptyStringOperator : ComparisonOperator
	{
		public IsEmptyStringOperator()
		{
		}

		/// <summary>
		/// Определяет, использует ли данный оператор второй операнд в сравнениях
		/// </summary>
		public override bool SupportsSecondOperand
		{
			get { return false; }
		}

		/// <summary>
		/// Тип оператора сравнения
		/// </summary>
		public override ComparisonOperatorType Type
		{
			get
			{
				return ComparisonOperatorType.IsEmptyString;
			}
		}

		/// <summary>
		/// Сравнивает с помощью данного оператора сравнения два значения
		/// </summary>
		/// <param name="firstOperand">Первое значение операнда</param>
		/// <param name="secondOperand">Второе значение операнда</param>
		/// <returns>Результат сравнения операндов</returns>
		public override bool Compare(object firstOperand, object secondOperand)
		{
			return firstOperand == null || firstOperand.ToString().Length == 0;
		}

		/// <summary>
		/// Возвращает отображаемое имя данного оператора.
		/// </summary>
		public override string ToString()
		{
			return Resources.Strings.Texts.IsEmptyStringOperatorText;
		}

		internal override TermGroupItem GetServerItem(Term source, MacroContext formulaContext)
		{
			SearchTerm term = source.CreateSearchTerm();
			term.Operation = ServerOperationType;
			// On the server, empty means equal to an empty string.
			term.Second = ValueOperand.Create(string.Empty);
			return term;
		}

		internal override OperationType ServerOperationType { get { return OperationType.Equal; } }
	}
	#endregion
	#region Class IsNotEmptyStringOperator
	/// <summary>
	/// Counts as not empty only a non-null value whose text has at least one character.
	/// </summary>
	internal class IsNotEmptyStringOperator : ComparisonOperator
	{
		public IsNotEmptyStringOperator()
		{
		}

		/// <summary>
		/// Определяет, использует ли данный оператор второй операнд в сравнениях
		/// </summary>
		public override bool SupportsSecondOperand
		{
			get { return false; }
		}

		/// <summary>
		/// Тип оператора сравнения
		/// </summary>
		public override ComparisonOperatorType Type
		{
			get
			{
				return ComparisonOperatorType.IsNotEmptyString;
			}
		}

		/// <summary>
		/// Сравнивает с помощью данного оператора сравнения два значения
		/// </summary>
		/// <param name="firstOperand">Первое значение операнда</param>
		/// <param name="secondOperand">Второе значение операнда</param>
		/// <returns>Результат сравнения операндов</returns>
		public override bool Compare(object firstOperand, object secondOperand)
		{
			return firstOperand != null && firstOperand.ToString().Length > 0;
		}

		/// <summary>
		/// Возвращает отображаемое имя данного оператора.
		/// </summary>
		public override string ToString()
		{
			return Resources.Strings.Texts.IsNotEmptyStringOperatorText;
		}

		internal override TermGroupItem GetServerItem(Term source, MacroContext formulaContext)
		{
			SearchTerm term = source.CreateSearchTerm();
			term.Operation = ServerOperationType;
			// On the server, not empty means not equal to an empty string.
			term.Second = ValueOperand.Create(string.Empty);
			return term;
		}

		internal override OperationType ServerOperationType { get { return OperationType.NotEqual; } }
	}
	#endregion
	#region Class MatchMaskOperator
	/// <summary>
	/// Matches text against a SQL-like mask, converted to an anchored case-insensitive regular
	/// expression.
	/// </summary>
	internal class MatchMaskOperator : ComparisonOperator
	{
		public MatchMaskOperator()
		{
		}

		/// <summary>
		/// Тип оператора сравнения
		/// </summary>
		public override ComparisonOperatorType Type
		{
			get
			{
				return ComparisonOperatorType.MatchMask;
			}
		}

		/// <summary>
		/// Сравнивает с помощью данного оператора сравнения два значения
		/// </summary>
		/// <param name="firstOperand">Первое значение операнда</param>
		/// <param name="secondOperand">Второе значение операнда</param>
		/// <returns>Результат сравнения операндов</returns>
		public override bool Compare(object firstOperand, object secondOperand)
		{
			// A null mask matches only a null value.
			if (secondOperand == null)
			{
				return firstOperand == null;
			}

			if (firstOperand == null)
			{
				return false;
			}

			string valueAsString = firstOperand.ToString();
			string maskAsString = secondOperand.ToString();
			StringBuilder sb = new StringBuilder(maskAsString.Length);
			// The ^ and $ anchors make the whole value match the mask, not just a part of it.
			sb.Append('^');
			bool valueInBrackets = false;
			foreach (char symbol in maskAsString)
			{
				// Outside brackets _ stands for one character and % for any run; e.g. "A_%"
				// becomes "^A..*$".
				if (symbol == '_'/*ANSI*/ && valueInBrackets == false)
				{
					sb.Append(".");
					continue;
				}
				else if (symbol == '%'/*ANSI*/ && valueInBrackets == false)
				{
					sb.Append(".*");
					continue;
				}
				else if (symbol == '['/*ANSI*/ && valueInBrackets == false)
				{
					// Bracket contents are copied as a regex character class, though characters
					// inside are still escaped one by one.
					valueInBrackets = true;
					sb.Append(symbol);
					continue;
				}
				else if (symbol == ']'/*ANSI*/ && valueInBrackets == true)
				{
					valueInBrackets = false;
					sb.Append(symbol);
					continue;
				}

				// Every other character is escaped so regex metacharacters in the mask match
				// literally.
				sb.Append(Regex.Escape(symbol.ToString()));
			}
			sb.Append('$');
			string mask = sb.ToString();
			return Regex.IsMatch(valueAsString, mask, RegexOptions.IgnoreCase);
		}

		internal override OperationType ServerOperationType { get { return OperationType.MatchMask; } }

		/// <summary>
		/// Возвращает отображаемое имя данного оператора.
		/// </summary>
		public override string ToString()
		{
			return Resources.Strings.Texts.CorrespondsToMaskOperatorText;
		}
	}
	#endregion
	#region Class NotContainSubstringOperator
	/// <summary>
	/// Case-insensitive absence of a substring; a null on either side gives false rather than true.
	/// </summary>
	internal class NotContainSubstringOperator : ComparisonOperator
	{
		public NotContainSubstringOperator()
		{
		}

		/// <summary>
		/// Тип оператора сравнения
		/// </summary>
		public override ComparisonOperatorType Type
		{
			get
			{
				return ComparisonOperatorType.NotContainSubstring;
			}
		}

		/// <summary>
		/// Сравнивает с помощью данного оператора сравнения два значения
		/// </summary>
		/// <param name="firstOperand">Первое значение операнда</param>
		/// <param name="secondOperand">Второе значение операнда</param>
		/// <returns>Результат сравнения операндов</returns>
		public override bool Compare(object firstOperand, object secondOperand)
		{
			return firstOperand != null
				&& secondOperand != null
				&& firstOperand.ToString().IndexOf(secondOperand.ToString(), System.StringComparison.OrdinalIgnoreCase) == -1;
		}

		/// <summary>
		/// Возвращает отображаемое имя данного оператора.
		/// </summary>
		public override string ToString()
		{
			return Resources.Strings.Texts.NotContainsOperationText;
		}

		internal override OperationType ServerOperationType { get { return OperationType.NotContain; } }
	}
	#endregion
	#region NotMatchMaskOperator
	/// <summary>
	/// Negates the mask match, so a null value against a non-null mask gives true.
	/// </summary>
	internal class NotMatchMaskOperator : MatchMaskOperator
	{
		public NotMatchMaskOperator()
		{
		}

		/// <summary>
		/// Тип оператора сравнения
		/// </summary>
		public override ComparisonOperatorType Type
		{
			get
			{
				return ComparisonOperatorType.NotMatchMask;
			}
		}

		/// <summary>
		/// Сравнивает с помощью данного оператора сравнения два значения
		/// </summary>
		/// <param name="firstOperand">Первое значение операнда</param>
		/// <param name="secondOperand">Второе значение операнда</param>
		/// <returns>Результат сравнения операндов</returns>
		public override bool Compare(object firstOperand, object secondOperand)
		{
			return !base.Compare(firstOperand, secondOperand);
		}

		internal override OperationType ServerOperationType { get { return OperationType.NotMatchMask; } }

		/// <summary>
		/// Возвращает отображаемое имя данного оператора.
		/// </summary>
		public override string ToString()
		{
			return Resources.Strings.Texts.DoesNotCorrespondToMaskOperatorText;
		}
	}
	#endregion
	#region Class StartsWithSubsrtingOperator
	/// <summary>
	/// Case-insensitive prefix test using the current culture; a null on either side never matches.
	/// </summary>
	internal class StartsWithSubsrtingOperator : ComparisonOperator
	{
		public StartsWithSubsrtingOperator()
		{
		}

		/// <summary>
		/// Тип оператора сравнения
		/// </summary>
		public override ComparisonOperatorType Type
		{
			get
			{
				return ComparisonOperatorType.StartsWithSubstring;
			}
		}

		/// <summary>
		/// Сравнивает с помощью данного оператора сравнения два значения
		/// </summary>
		/// <param name="firstOperand">Первое значение операнда</param>
		/// <param name="secondOperand">Второе значение операнда</param>
		/// <returns>Результат сравнения операндов</returns>
		public override bool Compare(object firstOperand, object secondOperand)
		{
			return firstOperand != null
				&& secondOperand != null
				&& firstOperand.ToString().StartsWith(secondOperand.ToString(), true, null);
		}

		/// <summary>
		/// Возвращает отображаемое имя данного оператора.
		/// </summary>
		public override string ToString()
		{
			return Resources.Strings.Texts.StartsWithOperationText;
		}

		internal override OperationType ServerOperationType { get { return OperationType.StartsWith; } }
	}
	#endregion
}
