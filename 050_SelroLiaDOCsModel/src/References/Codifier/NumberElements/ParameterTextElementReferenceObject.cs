/*
 * A numbering element that takes text from a string parameter of another reference object and
 * keeps part of it by start position and symbol count. The target is found from two stored fields:
 * a reference GUID and a '^'-separated path whose last segment is the object's GUID. An empty
 * setting or a missing object yields an empty string.
 */
using System;
using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.Codifier.NumberElements
{
	public class ParameterTextElementReferenceObject : NumberElementsReferenceObject
	{
		protected override string GetTextValueInternal(ReferenceObject referenceObject)
		{
			string referenceId = this[FieldKeys.Reference].GetString();
			if (string.IsNullOrEmpty(referenceId))
			{
				return string.Empty;
			}

			string fullMasterGroup = this[FieldKeys.ReferenceObject].GetString();
			if (string.IsNullOrEmpty(fullMasterGroup))
			{
				return string.Empty;
			}

			string[] pathsToMasterGroup = fullMasterGroup.Split(new char[] { '^' }, StringSplitOptions.RemoveEmptyEntries);

			string parameter = Parameter.GetString();
			if (string.IsNullOrEmpty(parameter))
			{
				return string.Empty;
			}

			ReferenceInfo referenceInfo = Reference.Connection.ReferenceCatalog.Find(new Guid(referenceId));
			// Only the last path segment is used, and the referenceObject argument plays no part
			// in the lookup.
			ReferenceObject obj = referenceInfo.CreateReference().Find(new Guid(pathsToMasterGroup[pathsToMasterGroup.Length - 1]));
			if (obj == null)
			{
				return string.Empty;
			}

			var innerValue = obj.GetObjectValue(parameter, false).GetValue<string>();
			return GetPossibleSubstring(innerValue, (int)StartPosition, (int)SymbolCount);
		}

		/// <summary>
		/// Applies the same trimming to a sample string without looking up any object.
		/// </summary>
		public override string GetTestValue(string parameter)
		{
			return GetPossibleSubstring(parameter, (int)StartPosition, (int)SymbolCount);
		}

		/// <summary>
		/// Clamps the start to 0..length and the count to what remains, so out-of-range settings
		/// shorten the result. For "ABCDEF" with start 4 and count 5, the position is 4 and the
		/// length is 2, giving "EF". A start past the end gives an empty string.
		/// </summary>
		private string GetPossibleSubstring(string text, int startPosition, int symbolCount)
		{
			int position = startPosition < 0 ? 0 : Math.Min(startPosition, text.Length);
			int length = symbolCount > text.Length - position ? text.Length - position : symbolCount;
			return text.Substring(position, length);
		}

		#region Constructors
		internal ParameterTextElementReferenceObject(NumberElementsReference reference) : base(reference)
		{
		}
		#endregion Constructors

		#region Properties
		public StringParameter Parameter
		{
			get { return (StringParameter)this[NumberElementsReferenceObject.FieldKeys.Parameter]; }
		}

		public Int32Parameter StartPosition
		{
			get { return (Int32Parameter)this[NumberElementsReferenceObject.FieldKeys.StartPosition]; }
		}

		public Int32Parameter SymbolCount
		{
			get { return (Int32Parameter)this[NumberElementsReferenceObject.FieldKeys.SymbolCount]; }
		}
		#endregion Properties
	}
}
