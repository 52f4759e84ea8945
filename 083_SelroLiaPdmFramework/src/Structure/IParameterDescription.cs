/*
 * Pairs a parameter's name with its description text.
 */
using System;

namespace SelroLia.PdmFramework.Structure
{
	#region - IParameterDescription -
	public interface IParameterDescription
	{
		String Name { get; }
		String Description { get; }
	}
	#endregion
}
