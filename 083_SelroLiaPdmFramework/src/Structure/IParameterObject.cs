/*
 * A parameter value on an object, linked to its parameter info; Value is untyped and writable.
 */
using System;

namespace SelroLia.PdmFramework.Structure
{
	#region - IParameterObject -
	
	public interface IParameterObject
	{
		String Name { get; }
        Guid Guid { get; }
		IParameterInfo ParameterInfo { get; }
		Object Value { get; set; }
	}

	#endregion
}
