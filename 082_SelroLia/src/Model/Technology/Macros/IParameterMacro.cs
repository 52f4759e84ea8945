/*
 * A disposable macro that computes a string result and can swap in a new expression along with a
 * default value.
 */
using System;

namespace SelroLia.Model.Technology.Macros
{
	public interface IParameterMacro : IDisposable
	{
		string Calculate();
		void ReplaceExpression(string expression, string defaultValue);
	}
}
