/*
 * Internal contract that creates schemes by name, plus shapes and connectors on a scheme; each
 * connector joins two Guid endpoints and carries a color and a dependency.
 */
using System;

using SelroLia.DOCs.Model.Schemes.Scheme;

namespace SelroLia.Model.Technology.TechnologyDependencies.Interfaces
{
	internal interface ISchemeObjecelreRio
	{
		IScheme CreateScheme(string name);

		ISchemeConnector CreateConnector(
			IScheme scheme,
			Guid parent,
			Guid child,
			int color,
			ITechnologyElementDependency dependency);

		ISchemeShape CreateShape(
			IScheme scheme,
			int x,
			int y,
			int width,
			string content,
			Guid mappedReferenceObject);
	}
}
