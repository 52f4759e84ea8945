/*
 * Internal contract that collects schemes, shapes, connectors and graph owners to save, with
 * EndChanges returning a success flag and CancelChanges as the alternative.
 */
using SelroLia.DOCs.Model.Schemes.Scheme;

namespace SelroLia.Model.Technology.TechnologyDependencies.Interfaces
{
	internal interface ISaveService
	{
		void Add(IScheme scheme);

		void Add(ISchemeShape shape);

		void Add(ISchemeConnector connector);

		void Add(ISupportNetGraph supportNetGraphObject);

		bool EndChanges();

		void CancelChanges();
	}
}
