/*
 * Failure detail for a state whose parameter has no value. It stores the parameter and formats the
 * text from the parameter's name, with detail type Parameter.
 */
using System;
using SelroLia.DOCs.Model.Processes.Resources;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Processes.Objects.Rules
{
	internal class EmptyParameterResultDetail : StateFailureRuleResultDetail
	{
		public EmptyParameterResultDetail(StateObject state, ParameterInfo parameter) :
			base(state, GetText(parameter), DetailTypes.Parameter)
		{
			Parameter = parameter;
		}

		public ParameterInfo Parameter { get; }

		/// <summary>
		/// Runs as an argument of the base constructor call, so a null parameter throws here before
		/// the base constructor runs.
		/// </summary>
		private static string GetText(ParameterInfo parameter)
		{
			if (parameter == null)
			{
				throw new ArgumentNullException(nameof(parameter));
			}

			return string.Format(Resources.Strings.Texts.EmptyParameterDetailTextFormat, parameter.Name);
		}
	}
}
