/*
 * Token that outputs the current year from DateTime.Now, either in full or as its last two digits
 * when ShowOnlyLastTwoDigits is set.
 */
using System;
using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.Codifier.NumberElements
{
	public class YearElementReferenceObject : NumberElementsReferenceObject
	{
		protected override string GetTextValueInternal(ReferenceObject referenceObject)
		{
			// Uses the explicit conversion from BooleanParameter to bool.
			bool showOnlyLastTwoDigits = (bool)ShowOnlyLastTwoDigits;

			if( !showOnlyLastTwoDigits )
			{
				return DateTime.Now.Year.ToString();
			}
			else
			{
				// Assumes a four-digit year: 2024 gives "24".
				return DateTime.Now.Year.ToString().Substring( 2, 2 );
			}
		}

		public override string GetTestValue(string parameter)
		{
			return GetTextValue(null);
		}

		#region Constructors
		internal YearElementReferenceObject( NumberElementsReference reference ) : base( reference )
		{
		}
		#endregion Constructors

		#region Properties
		public BooleanParameter ShowOnlyLastTwoDigits
		{
			get { return ( BooleanParameter )this[FieldKeys.ShowOnlyLastTwoDigits]; }
		}
		#endregion Properties
	}
}
