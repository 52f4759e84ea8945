/*
 * Turns every start-to-finish edge into a finish-to-start edge in the opposite direction. It then
 * walks the vertices in order and chains each vertex that no stored dependency points at to the
 * vertex before it. One filter on the dependencies reference is built once and reused, with only
 * the compared guid changing per vertex.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.Model.Technology.References.TechnologyDependencies;
using SelroLia.Model.Technology.TechnologyDependencies.Interfaces;

namespace SelroLia.Model.Technology.TechnologyDependencies
{
	internal class EmptyVerticesSearchService : IFillEmptyVerticesService
	{
		private readonly ServerConnection _connection;

		public EmptyVerticesSearchService(ServerConnection connection)
		{
			_connection = connection;
		}
		
		public void FillEmptyVertices(IReadOnlyList<ISupportDependencies> vertexes, IList<ITechnologyElementDependency> edges)
		{
			InvertStartToFinishEdges(edges);

			ISupportDependencies previous = null;
			var reference = new TechnologyDependenciesReference(_connection);

			ParameterGroup parameterGroup = reference.ParameterGroup.OneToOneLinks.FirstOrDefault(link => link.Guid == TechnologyDependenciesReferenceObject.RelationKeys.ToTechnologyObject);

			using (var filter = new Filter(reference.ParameterGroup))
			using (var objectTerm = new ReferenceObjectTerm(filter.Terms))
			{
				objectTerm.Path.AddGroup(parameterGroup);
				objectTerm.Path.AddParameter(parameterGroup.SlaveGroup[SystemParameterType.Guid]);
				objectTerm.Operator = ComparisonOperator.Equal;

				foreach (ISupportDependencies vertex in vertexes)
				{
					// Example: for vertices A, B, C where only B is found as a target, A gets
					// nothing because it has no predecessor yet, B becomes the new predecessor,
					// and C receives a finish-to-start dependency from B with zero delay.
					objectTerm.Value = vertex.Guid;

					// The flag is true when the search finds no dependency linked to this vertex.
					var linkedObjectsCount = !reference.Find(filter, null).Any();
					if (!linkedObjectsCount)
					{
						previous = vertex;
						continue;
					}
					
					previous?.CreateDependency(DependencyType.FinishToStart, vertex, 0, null);
					previous = vertex;
				}
			}
		}

		private void InvertStartToFinishEdges(IList<ITechnologyElementDependency> edges)
		{
			var deleted = new List<ITechnologyElementDependency>();
			var created = new List<ITechnologyElementDependency>();

			foreach (ITechnologyElementDependency edge in edges)
			{
				if (edge.Type != DependencyType.StartToFinish)
					continue;

				(edge as ReferenceObject)?.Delete();
				deleted.Add(edge);

				// The replacement keeps the delay but passes no delay unit.
				var dependency = edge.ToObject.CreateDependency(DependencyType.FinishToStart, edge.FromObject, edge.Delay, null);

				created.Add(dependency);
			}

			// Removals and additions are applied after the loop because changing the list while
			// enumerating it would throw.
			foreach (ITechnologyElementDependency item in deleted)
			{
				edges.Remove(item);
			}

			foreach (ITechnologyElementDependency item in created)
			{
				edges.Add(item);
			}
		}
	}
}
