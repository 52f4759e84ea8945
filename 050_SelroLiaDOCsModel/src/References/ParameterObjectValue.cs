using System;
using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// The value of a parameter of an object, kept with the parameter so that it can be written back
	/// through it.
	/// </summary>
	public class ParameterObjectValue : ObjectValue
	{
		public ParameterObjectValue(Parameter parameter)
		{
			Parameter = parameter ?? throw new ArgumentNullException(nameof(parameter));
		}

		/// <summary>
		/// The parameter whose value this is.
		/// </summary>
		public Parameter Parameter { get; }

		public override bool IsParameter => true;

		protected override object GetValue() => Parameter.Value;
	}
}
