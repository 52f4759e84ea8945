/*
 * Identifies a parameter by both an integer Id and a Guid.
 */
using System;

namespace SelroLia.Model.Technology.Common.Interfaces
{
	public interface IParameterInfo
	{
		int Id { get; }
		Guid Guid { get; }
	}
}
