/*
 * Represents a procedure state as a graph node keyed by the state's integer Id, with parents taken
 * from the state's incoming state ids. Equality and hashing use only the Id, so two points for the
 * same state are interchangeable in sets and dictionaries. From a point, the code can collect
 * every point reachable downward through its children. It can also build candidate roads toward
 * the roots by walking its parents, either reusing a parent's known shortest road or recursing
 * through the order path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Objects.Procedure
{
	internal sealed class IntGraphPoint : GraphPoint
	{
		public static GraphPoint Create(StateObject state)
		{
			if (state == null)
				throw new ArgumentNullException(nameof(state));

			return new IntGraphPoint(state, state.GetInStateIds());
		}

		private IntGraphPoint(StateObject state, IReadOnlyCollection<int> parents)
			: base(state, () => parents.Count == 0)
		{
			Id = state.Id;
			Parents = parents;
		}

		public int Id { get; }
		public IReadOnlyCollection<int> Parents { get; }

		public override int GetHashCode()
		{
			return Id;
		}

		public override bool Equals(object obj)
		{
			var other = obj as IntGraphPoint;

			return other != null && Id == other.Id;
		}

		public override string ToString()
		{
			var parents = String.Join(", ", Parents);

			if (String.IsNullOrEmpty(parents))
				parents = "-";

			return $"{Id}: '{Name}', Parents: {parents}";
		}

		public override IReadOnlyCollection<GraphPoint> GetManagedPoints(GraphManagedMap graph)
		{
			// The walk goes wave by wave. Each wave is recorded and removed from the pool, and the
			// next wave is every remaining point with a parent in the current wave. For example,
			// starting at 1 with pool 2 (parent 1), 3 (parent 2) and 4 (parent 5) gives waves {1},
			// {2}, {3} and result 1, 2, 3.
			var managedPoints = new Dictionary<int, GraphPoint>(graph.IsInSchemePoints.Count + 1);

			var newPoints = new HashSet<IntGraphPoint>
			{
				this
			};

			var points = new Dictionary<int, IntGraphPoint>(graph.IsInSchemePoints.Count);
			foreach (var point in graph.IsInSchemePoints.OfType<IntGraphPoint>())
			{
				points.Add(point.Id, point);
			}

			while (newPoints.Count > 0)
			{
				foreach (var newPoint in newPoints)
				{
					managedPoints.Add(newPoint.Id, newPoint);
					points.Remove(newPoint.Id);
				}
				// ToHashSet runs before the reassignment, so the lambda still reads the current
				// wave.
				newPoints = points.Values.Where(p => p.Parents.Any(pp => newPoints.Any(np => np.Id == pp)) && !managedPoints.ContainsKey(p.Id)).ToHashSet();
			}

			return managedPoints.Values;
		}

		public override void FillParentsRoads(GraphOrderPath path, List<GraphRoad> roads, GraphRoad road, IEnumerable<GraphOrderPath> mapPaths, IEnumerable<GraphPoint> allPoints, int minCorrectRoad, Func<bool> cancellationToken)
		{
			int minPointsCount = int.MaxValue;

			foreach (var parentValue in Parents)
			{
				if (cancellationToken())
					throw new MacroException(true);

				var newRoad = new GraphRoad(road);
				var parentMinRoad = mapPaths.FirstOrDefault(gp => ((IntGraphPoint)gp.Point).Id == parentValue)?.MinRoad;
				if (parentMinRoad != null)
				{
					// A parent's known shortest road is appended only when the combined length
					// beats the best road so far, and that length becomes the new bound.
					if (newRoad.Points.Count + parentMinRoad.Points.Count < minPointsCount)
					{
						newRoad.Points.AddRange(parentMinRoad.Points);
						roads.Add(newRoad);
						minPointsCount = newRoad.Points.Count;
					}
				}
				else
				{
					var value = allPoints.OfType<IntGraphPoint>().FirstOrDefault(p => p.Id == parentValue);
					if (value != null)
					{
						newRoad.Points.Add(value);
						// Recursion continues only if no point appears twice in the road, which
						// stops the walk from looping on cycles.
						if (!newRoad.Points.GroupBy(s => s).Where(g => g.Count() > 1).Select(g => g.Key).Any())
						{
							roads.AddRange(path.CreateRoads(newRoad, mapPaths, allPoints, minCorrectRoad, cancellationToken));
							if (roads.Count > 0)
								minPointsCount = roads.Min(r => r.Points.Count);
						}
					}
				}
			}
		}

		public override bool ParentsContains(GraphPoint point)
		{
			return Parents.Contains(((IntGraphPoint)point).Id);
		}

		public override string IdToString()
		{
			return Id.ToString();
		}

		public override bool HasParents()
		{
			return Parents.Count > 0;
		}
	}
}
