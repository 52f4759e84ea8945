/*
 * Computes a parameter's value by running the macro that a subclass builds from its expression. An
 * empty expression gives an empty string.
 */
using System;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.Model.Technology.Macros;

namespace SelroLia.Model.Technology.References
{
	public abstract class MacroComputableParameter<TReference> : BaseComputableParameter<TReference> where TReference : Reference
	{
		public MacroComputableParameter(TReference reference)
			: base(reference)
		{
		}

		public override string CalculateValue()
		{
			if (string.IsNullOrEmpty(Expression.Value))
				return string.Empty;

			return CalculateValueFromExpression(Expression.Value, Value);
		}
		
		/// <summary>
		/// The macro is disposed after use. A failure whose inner exception is
		/// NotSupportedException propagates, and any other failure yields an empty string.
		/// </summary>
		public string CalculateValueFromExpression(string expression, string defaultValue)
		{
			using (var computationMacro = CreateParameterMacro(expression, defaultValue))
			{
				try
				{
					return computationMacro.Calculate();
				}
				catch (Exception e) when (e.InnerException is System.NotSupportedException)
				{
					throw;
				}
				catch
				{
					return string.Empty;
				}
			}
		}

		protected abstract IParameterMacro CreateParameterMacro(string expression, string defaultValue);
	}
}
