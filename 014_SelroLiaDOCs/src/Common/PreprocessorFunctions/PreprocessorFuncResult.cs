namespace SelroLia.DOCs.Common.PreprocessorFunctions
{
	/// <summary>
	/// What a preprocessor function gives back: the value put into the text and how many of the
	/// call's arguments it used (simple functions use none).
	/// </summary>
	public sealed class PreprocessorFuncResult
	{
		private PreprocessorFuncResult(object value, int usedArguments)
		{
			Value = value;
			UsedArguments = usedArguments;
		}

		public object Value { get; }

		public int UsedArguments { get; }

		public static PreprocessorFuncResult Build(object value, int usedArguments)
		{
			return new PreprocessorFuncResult(value, usedArguments);
		}

		/// <summary>
		/// Booleans are written "true" or "false", like variables; null gives an empty text.
		/// </summary>
		public override string ToString()
		{
			if (Value is bool boolValue)
				return boolValue.ToString().ToLowerInvariant();

			return System.Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;
		}
	}
}
