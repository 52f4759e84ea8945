using System;

namespace SelroLia.DOCs.Common.DataSerializers
{
	/// <summary>
	/// Marks a type generated at run time from a data contract type (its base type): the base
	/// type's contract is the one serialized.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class InternalDataContractAttribute : Attribute
	{
	}
}
