/*
 * Describes a parameter group by its Guid, link type, one-to-many table flag and slave group, and
 * exposes the wrapped core ParameterGroup.
 */
using System;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Model.Technology.Common.Interfaces
{
	public interface IParameterGroup
	{
		Guid Guid { get; }
		LinkType LinkType { get; }
		bool IsTableOneToMany { get; }
		IParameterGroup SlaveGroup { get; }
		ParameterGroup GetCoreObject();
	}
}
