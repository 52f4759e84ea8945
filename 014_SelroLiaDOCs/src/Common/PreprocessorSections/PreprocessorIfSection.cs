/*
 * Holds the state of one conditional preprocessor block: the tested variable, an optional
 * operation and value, and whether lines inside the block are enabled. Match sets Enabled through
 * the preprocessor's lookups, and Inverse flips it once for an else branch.
 */
using System;
using System.IO;

using SelroLia.DOCs.Common.Resources;

namespace SelroLia.DOCs.Common.PreprocessorSections
{
	internal sealed class PreprocessorIfSection
	{
		public string Variable;
		public string Operation;
		public object Value;

		public bool IsVariableValue;
		public bool Not;
		public int Level;
		public bool ElseParsed;
		public bool Enabled;

		public void Match(Preprocessor preprocessor, int lineNumber)
		{
			if (preprocessor == null)
				throw new ArgumentNullException(nameof(preprocessor));

			if (ElseParsed)
				return;

			var variableIsDefined = preprocessor.IsVariableDefined(Variable);

			// Without an operation only definition is tested, so Not with an undefined variable
			// gives Enabled = true.
			if (string.IsNullOrEmpty(Operation))
			{
				Enabled = variableIsDefined;

				if (Not)
					Enabled = !Enabled;

				return;
			}

			var value = Value;
			// When the value names another variable, that variable's current value is looked up
			// before the comparison.
			if (IsVariableValue && Value != null)
				value = preprocessor.GetVariableValue(Value.ToString(), null);

			Enabled = preprocessor.IsMatched(Variable, Operation, value, lineNumber);

			if (Not)
				Enabled = !Enabled;
		}

		public void Inverse(int lineNumber)
		{
			// A second else in the same section is rejected, with the line number in brackets in
			// the message.
			if (ElseParsed)
				throw new InvalidDataException(
					string.Format(Resources.Resources.Preprocessor_DuplicateElse, $"[{lineNumber}]")
				);

			ElseParsed = true;
			Enabled = !Enabled;
		}
	}
}
