/*
 * Builds SQL fragment strings for functions whose syntax differs between database servers, and
 * returns them as text without running anything. Subclasses supply the server-specific pieces
 * through the abstract members. The base class combines those pieces into shared forms such as
 * window OVER clauses, LIKE operands, COALESCE and boolean casts. All instance methods share the
 * DatabaseFeatures given to the constructor, which gives access to the gateway's values manager
 * (null and false literals) and its naming service (field names from enums). SystemVariables keeps
 * the server edition and operating system, and derives the directory separator from the operating
 * system.
 */
namespace SelroLia.DOCs.Database
{
	#region Using Directives

	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Text;
	using System.Globalization;
	using System.Linq;

	using SelroLia.DOCs.Database.Select;
	using SelroLia.DOCs.Database.Select.Fields;
	using SelroLia.DOCs.Database.Terms;
	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.Data.Search;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.Extensions;
	
	#endregion

	public abstract class SystemFunctions
	{
		/// <summary>
		/// Null is rejected at construction because NullValue, CastToBoolCase, Abs(Enum),
		/// CharIndex&lt;TEnum&gt; and TextBlobCompare all reach through DatabaseFeatures to the
		/// gateway.
		/// </summary>
		protected SystemFunctions(DatabaseFeatures databaseFeatures)
		{
			DatabaseFeatures = databaseFeatures ?? throw new ArgumentNullException(nameof(databaseFeatures));
		}

		protected DatabaseFeatures DatabaseFeatures { get; }
		/// <summary>
		/// Read fresh from the gateway's values manager on each access, and used as the third
		/// LAG/LEAD argument when the caller gives no default.
		/// </summary>
		protected string NullValue => DatabaseFeatures.DatabaseGateway.ValuesManager.NullValueString;
		public const string AnyCharTerm = "%";
		public const char LikeEscapeSymbol = '!';
		/// <summary>
		/// The escape symbol is a member of its own set, so a literal '!' in an operand becomes
		/// "!!" and cannot be read as escaping the character after it.
		/// </summary>
		public static readonly HashSet<char> LikeEscapeSymbols = new HashSet<char> { '%', '_', LikeEscapeSymbol };
		/// <summary>
		/// Subclasses override this to change which characters PrepareOperandForLike escapes for
		/// their server.
		/// </summary>
		protected virtual HashSet<char> LikeEscapeChars => LikeEscapeSymbols;

		#region Date Time
		public abstract string DefaultDateTimeFormat { get; set; }
		public abstract string Now();
		#endregion

		#region Other
		public abstract string NewGuid();
		public abstract string IsNull(string expression, string defaultValue);
		/// <summary>
		/// The integer default is turned into text and sent to the server-specific overload, so 0
		/// becomes the literal "0"; CastToBoolCase relies on this for ordinal types.
		/// </summary>
		public string IsNull(string expression, int defaultValue)
		{
			return IsNull(expression, defaultValue.ToString());
		}
		#endregion

		#region Agregate Functions

		public abstract string Avg(string field);
		public abstract string Max(string field);
		public abstract string Min(string field);
		public abstract string Count(string field);
		public abstract string Sum(string field);

		/// <summary>
		/// The callback writes the window contents straight into the builder after "DENSE_RANK()
		/// OVER (", and this method appends the closing parenthesis, so the callback must not close
		/// it.
		/// </summary>
		public string DenseRank(Action<StringBuilder> buildOrders)
		{
			StringBuilder sb = new StringBuilder($"DENSE_RANK() OVER (");
			buildOrders(sb);
			return sb.Append(')').ToString();
		}

		#endregion

		#region String Functions

		public abstract string Left(string field, int length);
		public abstract string Length(string field);
		public abstract string TextBlobLength(string field);
		public abstract string DataLength(string field);
		/// <summary>
		/// The integer overload formats both numbers as text and delegates, so an override of the
		/// string-expression overload also changes this one.
		/// </summary>
		public string Substr(string field, int startPosition, int length)
		{
			return Substr(field, $"{startPosition}", $"{length}");
		}
		public virtual string Substr(string field, string startPositionExpression, string lengthExpression)
		{
			return "SUBSTRING(" + field + ", " + startPositionExpression + ", " + lengthExpression + ")";
		}
		public abstract string Upper(string field);
		public abstract string Lower(string field);
		public abstract string Trim(string field);
		public abstract string Concat(params string[] fields);
		/// <summary>
		/// The base throws PlatformNotSupportedException carrying the server name, so this works
		/// only on servers whose subclass overrides it.
		/// </summary>
		public virtual string TextBlobCompare(string expression1, string expression2)
		{
			throw new PlatformNotSupportedException(DatabaseFeatures.DatabaseGateway.DatabaseServer.EnumToString());
		}
		#endregion

		#region Datatype convertation Functions
		
		public abstract string CastToString(string field);
		public abstract string CastToInt32(string field);
		public abstract string CastToGuid(string field);
		public abstract string CastDateTimeToString(string field);
		public abstract string CastDateTimeToFormatedString(string field);
		public abstract string TrimDateTime(string field, string unitOfTime);
		public virtual string CastToTime(string expression) { throw new NotImplementedException("CastToTime"); }
        #endregion

		#region Functions with flags
		
		public abstract string AddFlag(string field, string flag);
		public abstract string RemoveFlag(string field, string flag);
		public abstract string GetFlag(string field, string flag);
		public abstract string SwapFlag(string field, string flag);

		#endregion

		#region String and Numeric Functions

		public abstract string IndexOf(string subString, string mainString);

		#endregion

		#region Miscellaneous Functions

		public abstract string IncrementedMax(string fieldName);
		/// <summary>
		/// The enum member is turned into its field name with EnumToString and passed to the
		/// server-specific overload.
		/// </summary>
		public string IncrementedMax<TEnum>(TEnum field) where TEnum : Enum
		{
			return IncrementedMax(field.EnumToString());
		}
		public abstract string NullIfNot(string expression, object value);
		public abstract string CastMoneyToString(string expression);
		public abstract string DateAdd(string interval, object incrementExpression, string dateExpression);
		public abstract string CharIndex(string expressionToFind, string sourceExpression);
		/// <summary>
		/// This and the next two members return the field unchanged unless a server overrides them.
		/// </summary>
		public virtual string GetTextFromBlob(string fieldName)
		{
			return fieldName;
		}
		public virtual string TranslateUsingNCharCs(string fieldName)
		{
			return fieldName;
		}
		public virtual string CastToNClob(string fieldName)
		{
			return fieldName;
		}

		/// <summary>
		/// The base ignores altExpression, and value is inserted through its ToString text, so a
		/// string value must already be a quoted SQL literal.
		/// </summary>
		public virtual string NullIf(string expression, object value, object altExpression = null)
		{
			return string.Format("NULLIF({0}, {1})", expression, value);
		}

		/// <summary>
		/// Example: Lag("Price", "Date", 1, null, "Id") gives "LAG(Price,1,&lt;null literal&gt;)
		/// OVER (PARTITION BY Id ORDER BY Date)". There are two spaces before OVER because a space
		/// is added here and BuildOver also starts with one.
		/// </summary>
		public virtual string Lag(string expression, string orderByField, int offset = 1, object defaultValue = null,
			params string[] partitionByFields)
		{
			return $"LAG{BuildLagLeadDefinition(expression, orderByField, offset, defaultValue, partitionByFields)}";
		}

		public virtual string Lead(string expression, string orderByField, int offset = 1, object defaultValue = null,
			params string[] partitionByFields)
		{
			return $"LEAD{BuildLagLeadDefinition(expression, orderByField, offset, defaultValue, partitionByFields)}";
		}

		/// <summary>
		/// No order list is passed, so the window holds only PARTITION BY. With no partition fields
		/// it is " OVER ()", which covers the whole result.
		/// </summary>
		public virtual string CountOver(string expression, params string[] partitionByFields)
		{
			return Count(expression) + BuildOver(null, partitionByFields);
		}

		public virtual string MinOver(string expression, params string[] partitionByFields)
		{
			return Min(expression) + BuildOver(null, partitionByFields);
		}

		/// <summary>
		/// Wraps the single order field in an array and uses the multi-field overload.
		/// </summary>
		public virtual string RowNumber(string orderByField, params string[] partitionByFields)
		{
			return RowNumber(new[] { orderByField }, partitionByFields);
		}

		public virtual string RowNumber(IEnumerable<string> orderByFields, IEnumerable<string> partitionByFields)
		{
			return $"ROW_NUMBER() {BuildOver(orderByFields, partitionByFields)}";
		}

		private string BuildLagLeadDefinition(string expression, string orderByField, int offset = 1,
			object defaultValue = null,
			params string[] partitionByFields)
		{
			return BuildLagLeadArguments(expression, offset, defaultValue) + ' '
			       + BuildOver(new[] { orderByField }, partitionByFields);
		}

		private string BuildLagLeadArguments(string expression, int offset = 1, object defaultValue = null)
		{
			// A null default is replaced by the server's null literal, so the call always has
			// three arguments; any other default is inserted through its ToString text.
			return string.Format("({0},{1},{2})", expression, offset, (defaultValue ?? NullValue));
		}

		/// <summary>
		/// Returns null rather than an expression when there are fewer than two arguments, so
		/// callers must check the result. Each argument must be a string, used as it is, or a
		/// SelectQueryBuilder, used as a subquery in parentheses. Anything else, null included,
		/// matches neither case and throws NotSupportedException.
		/// </summary>
		public string Coalesce(ICollection<object> args)
		{
			if (args.IsNullOrEmpty() || args.Count < 2)
				return null;

			string processValue(object value)
			{
				switch (value)
				{
					case string s:
						return s;
					case SelectQueryBuilder query:
						return '(' + query.GetQueryText() + ')';
				}

				throw new NotSupportedException();
			}

			List<string> strValues = args.Select(processValue).ToList();

			// Arguments are joined with comma and newline, and the result ends with a newline.
			return $"COALESCE(\n{string.Join(",\n", strValues)})\n";
		}

		/// <summary>
		/// PARTITION BY always comes before ORDER BY, and the result always starts with a space.
		/// Example: partitions {A, B} and order {C} give " OVER (PARTITION BY A,B ORDER BY C)";
		/// both empty gives " OVER ()".
		/// </summary>
		private static string BuildOver(IEnumerable<string> orderByFields, IEnumerable<string> partitionByFields)
		{
			StringBuilder sb = new StringBuilder().Append(" OVER (");

			if (!partitionByFields.IsNullOrEmpty())
				sb.Append($"PARTITION BY {string.Join(",", partitionByFields)} ");
			if (!orderByFields.IsNullOrEmpty())
				sb.Append($"ORDER BY {string.Join(",", orderByFields)}");

			return sb.Append(')').ToString();
		}
		#endregion

		/// <summary>
		/// Returns null for a null or empty operand so the caller can drop the LIKE condition.
		/// Example: "50%" with both ends becomes "%50!%%"; with allowEscaping false the literal's
		/// own wildcards are kept, giving "%50%%".
		/// </summary>
		public string PrepareOperandForLike(object expression, bool isField = false, bool addStart = true, bool addEnd = true, bool allowEscaping = true)
		{
			// Invariant culture keeps numbers and dates the same on any machine, e.g. 1.5 becomes
			// "1.5" and never "1,5".
			string operandString = Convert.ToString(expression, CultureInfo.InvariantCulture);
			if (string.IsNullOrEmpty(operandString))
			{
				return null;
			}

			string start = addStart ? AnyCharTerm : string.Empty;
			string end = addEnd ? AnyCharTerm : string.Empty;

			string preparedOperandString = string.Empty;
			// Only literals are escaped; a field operand is an SQL expression, and escaping its
			// characters would change what it refers to.
			if (!isField && allowEscaping)
			{
				HashSet<char> escapeChars = LikeEscapeChars;
				
				foreach (char ch in operandString)
				{
					if (escapeChars.Contains(ch))
					{
						preparedOperandString += GetPreparedCharForLike(ch);
					}
					else
					{
						preparedOperandString += ch.ToString();
					}
				}
			}
			else
			{
				preparedOperandString = operandString;
			}

			// For a field the wildcards are quoted literals joined by the server's Concat, e.g.
			// Concat("'%'", field, "'%'"); a side that is turned off becomes the empty literal
			// "''".
			if (isField)
			{
				return Concat("'" + start + "'", preparedOperandString, "'" + end + "'");
			}

			return start + preparedOperandString + end;
		}

		/// <summary>
		/// '%' becomes "!%" here; servers that need another form override this.
		/// </summary>
		protected virtual string GetPreparedCharForLike(char ch)
		{
			return $"{LikeEscapeSymbol}{ch}";
		}

		/// <summary>
		/// All three arguments are inserted as they are, so patterns and replacements must already
		/// be quoted SQL.
		/// </summary>
		public static string Replace(string stringExpression, string stringPattern, string stringReplacement)
		{
			return "REPLACE(" +
				   stringExpression + ", " +
				   stringPattern + ", " +
				   stringReplacement + ")";
		}

		/// <summary>
		/// Ordinal types become BoolCaseField(term &lt;&gt; 0), with a null mapped to 0 when
		/// nullable. Char is tested before the general string check, so it takes its own branch and
		/// is returned unwrapped, with a null mapped to the false literal. Other string types test
		/// LENGTH(value) &lt;&gt; 0, with a null mapped to '', so any non-empty string gives true.
		/// Any other type returns the expression unchanged.
		/// </summary>
		public string CastToBoolCase(string expression, QueryBuilder query, ParameterTypeId type, bool nullable = false)
		{
			string term = null;
			bool isFalseEmptyString = type == ParameterTypeId.Char;
			string falseString = DatabaseFeatures.DatabaseGateway.ValuesManager.FalseValueString;

			if (ParameterTypeInfo.IsOrdinal(type))
			{
				term = nullable ? IsNull(expression, 0) : expression;
			}
			else if (isFalseEmptyString)
			{
				term = nullable ? IsNull(expression, falseString) : expression;
			}
			else if (ParameterTypeInfo.IsString(type))
			{
				term = Length(nullable ? IsNull(expression, "''") : expression);
			}

			//Все не false пустые строки будут иметь true значение после конвертации
			if (term != null)
			{
				return isFalseEmptyString ? term
					: BoolCaseField.CreateForTerm(query, new Term(term, OperationType.NotEqual, 0)).ToString();
			}

			return expression;
		}

		public string Abs(Enum field)
		{
			// The enum is turned into a field name by the gateway's naming service first.
			return Abs(DatabaseFeatures.DatabaseGateway.Naming.GetFieldName(field));
		}

		public string Abs(string expression)
		{
			return "ABS(" + expression + ")";
		}

		public string DateAddMonths(int monthsCount, string dateExpression)
		{
			// Passes the "MONTH" interval to the server-specific DateAdd.
			return DateAdd("MONTH", monthsCount, dateExpression);
		}

		public string CharIndex<TEnum>(string expressionToFind, TEnum fieldItem) where TEnum : Enum
		{
			return CharIndex(expressionToFind, DatabaseFeatures.DatabaseGateway.Naming.GetFieldName(fieldItem));
		}
		public virtual string CastEmptyStringToXml(string expression)
		{
			return expression;
		}
		public abstract string RegexpReplace(string field, string pattern, string replacement);

		/// <summary>
		/// Throws unless a server's subclass overrides it.
		/// </summary>
		public virtual string RegexpLike(string field, string pattern)
		{
			throw new PlatformNotSupportedException();
		}

		public abstract string Reverse(string field);
		public abstract string Right(string field, string index);
	}

	/// <summary>
	/// Both properties are plain settable state; DirectorySeparatorChar is worked out from
	/// DatabaseServerRunningOS on each read, so that property should be set before the separator is
	/// read.
	/// </summary>
	public abstract class SystemVariables
	{
		public object ServerEdition { get; set; }
		public ServerOsPlatform.DatabaseServerRunningOS DatabaseServerRunningOS { get; set; }

		public char DirectorySeparatorChar => ServerOsPlatform.DatabaseServerFileSystem.DirectorySeparatorChar(DatabaseServerRunningOS);
	}

}
