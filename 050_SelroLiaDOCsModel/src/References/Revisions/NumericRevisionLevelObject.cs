/*
 * Numeric revision level: values must be runs of decimal digits, and the next value is the
 * previous integer plus one, rendered with this level's Format. Ordering uses a natural string
 * comparison, so "10" sorts after "9".
 */
using SelroLia.DOCs.Common.Comparers;
using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.Revisions
{
	public class NumericRevisionLevelObject : RevisionLevelObject
	{
		internal NumericRevisionLevelObject(RevisionLevelsReference reference) : base(reference)
		{
            // Copied into FirstValue by the base class when the object is added.
            _defaultFirstValue = "1";
		}

		public override string GetNextValue(string previousValue)
		{
            int intValue;
            // For example, a previous value of "4" with format "00" gives "05". A null,
            // non-numeric or out-of-int-range previous value restarts at the first value.
            if (int.TryParse(previousValue, out intValue))
            {
                return (++intValue).ToString(Format.Value);
            }
            else
            {
                return FirstValue;
            }
		}

		public override string RegexTemplate
		{
			get { return @"\d+"; }
		}

		public override int Compare(string x, string y)
		{
            return NaturalStringComparer.Instance.Compare(x, y);
		}

        protected override void OnParameterChanged(Parameter p, object oldValue)
        {
            // When Format changes, a numeric first value is re-rendered in the new format, so "1"
            // becomes "001" under "000".
            if (p.ParameterInfo == Format.ParameterInfo)
            {
                int intValue;
                if (int.TryParse(FirstValue.Value, out intValue))
                    FirstValue.Value = intValue.ToString(Format);
            }

            base.OnParameterChanged(p, oldValue);
        }
	}
}
