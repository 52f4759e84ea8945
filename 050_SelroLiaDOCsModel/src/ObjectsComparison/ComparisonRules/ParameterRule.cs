/*
 * Compares one parameter, found by ReferencePath, between two object nodes and yields a
 * ParameterNode carrying the right-hand value, a Default or Changed state and a display string.
 * Run fetches both values and passes them to RunInternal, which asks EqualsCore for the verdict
 * and only on a difference calls GetDiff for an HTML diff. Equal values display the formatted
 * right-hand text. Subclasses can replace the diff or the equality test independently.
 */
namespace SelroLia.DOCs.Model.ObjectsComparison.ComparisonRules
{
	using System;
	using System.Xml.Serialization;

	using DiffMatchPatch;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Model.References;
	using SelroLia.DOCs.Model.Structure;

	[Serializable]
	public class ParameterRule : ComparisonRuleBase
	{
		internal ParameterRule()
		{
		}

		[XmlAttribute]
		public Guid Guid { get; set; }

		/// <summary>
		/// Not serialized, so after XML deserialization it stays null until assigned, and Format
		/// then yields null.
		/// </summary>
		[XmlIgnore]
		public ParameterInfo ParameterInfo { get; set; }

		internal virtual string Format => this.ParameterInfo?.Format;

		public override IObjectsComparisonNode Run(IObjectNode left, IObjectNode right)
		{
			if (left == null)
			{
				throw new ArgumentNullException(nameof(left));
			}

			if (right == null)
			{
				throw new ArgumentNullException(nameof(right));
			}

			var current = left.GetParameterValue(this.ReferencePath);
			var comparison = right.GetParameterValue(this.ReferencePath);
			var format = this.Format;
			return this.RunInternal(current, comparison, format);
		}

		internal IObjectsComparisonNode RunInternal(
			ObjectValue current,
			ObjectValue comparison,
			string format)
		{
			// Computed up front because it is the displayed text when the values are equal.
			var comparisonStr = comparison.ToString(format, this.ParameterInfo);

			// The verdict uses EqualsCore's provider-less strings, not the formatted ones used for
			// display.
			var areEqual = this.EqualsCore(current, comparison);

			string diff = comparisonStr;
			if (!areEqual)
			{
				var currentStr = current.ToString(format, this.ParameterInfo);

				diff = this.GetDiff(currentStr, comparisonStr);
				// diff_prettyHtml emits style="background:#…", which this rewrites to
				// background-color.
				diff = diff.Replace("style=\"background", "style=\"background-color");
			}

			var state = areEqual ? State.Default : State.Changed;
			var objectsComparisonNode = new ParameterNode(comparison.Value, this.Name, this.Key)
											{
												State = state,
												Diff = diff
											};
			return objectsComparisonNode;
		}

		protected virtual string GetDiff(string left, string right)
		{
			var patch = new diff_match_patch();
			var diffs = patch.diff_main(left, right);
			// Merges tiny character edits into readable word-level insertions and deletions.
			patch.diff_cleanupSemantic(diffs);

			return patch.diff_prettyHtml(diffs);
		}

		protected virtual bool EqualsCore(ObjectValue left, ObjectValue right)
		{
			var current = left.ToString((IFormatProvider)null);
			var comparison = right.ToString((IFormatProvider)null);

			// Ordinal, case-sensitive comparison.
			return current.Equals(comparison);
		}
	}
}
