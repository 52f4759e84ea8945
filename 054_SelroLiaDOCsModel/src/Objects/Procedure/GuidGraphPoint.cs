/*
 * Graph point that identifies a state and its parents by Guid. Equality and hashing use Id, so
 * Distinct, GroupBy and Contains in the road code compare states by Guid. Besides building roads,
 * it collects every in-scheme point reachable downstream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Macros;		// MacroException
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Objects.Procedure
{
	internal sealed class GuidGraphPoint : GraphPoint
	{
		public static GraphPoint Create(StateObject state)
		{
			if (state == null)
			{
				throw new ArgumentNullException(nameof(state));
			}

			return new GuidGraphPoint(state, state.GetInStateGuids());
		}

		private GuidGraphPoint(StateObject state, IReadOnlyCollection<Guid> parents)
			: base(state, () => parents.Count == 0)
		{
			Id = state.Guid;
			Parents = parents;
		}

		public Guid Id { get; }

		public IReadOnlyCollection<Guid> Parents { get; }

		public override int GetHashCode() => Id.GetHashCode();

		public override bool Equals(object obj) => obj is GuidGraphPoint p && Id == p.Id;

		public override string ToString()
		{
			string parentsString = string.Join(", ", Parents);

			if (string.IsNullOrEmpty(parentsString))
			{
				parentsString = "-";
			}

			return string.Format("{0}: '{1}', Parents: {2}", Id, Name, parentsString);
		}

		/// <summary>
		/// Breadth-first walk forward. Each round moves the newly reached points into the result,
		/// then finds the in-scheme points whose Parents include one of them. This point is always
		/// in the result, even when it is not in the scheme. For example, A with children B and C,
		/// where D's parent is C, yields A, then B and C, then D.
		/// </summary>
		public override IReadOnlyCollection<GraphPoint> GetManagedPoints(GraphManagedMap graph)
		{
			Dictionary<Guid, GraphPoint> managedPoints = new Dictionary<Guid, GraphPoint>(graph.IsInSchemePoints.Count + 1);

			HashSet<GuidGraphPoint> newPoints = new HashSet<GuidGraphPoint> { this };
			Dictionary<Guid, GuidGraphPoint> notManagedPoints = new Dictionary<Guid, GuidGraphPoint>(graph.IsInSchemePoints.Count);
			foreach (GuidGraphPoint point in graph.IsInSchemePoints.OfType<GuidGraphPoint>())
			{
				notManagedPoints.Add(point.Id, point);
			}

			while (newPoints.Count > 0)
			{
				foreach (GuidGraphPoint point in newPoints)
				{
					managedPoints.Add(point.Id, point);
					notManagedPoints.Remove(point.Id);
				}

				newPoints = notManagedPoints.Values.Where(
					p => p.Parents.Any(pp => newPoints.Any(np => np.Id == pp)) && !managedPoints.ContainsKey(p.Id)
				).ToHashSet();
			}

			return managedPoints.Values;
		}

		public override void FillParentsRoads(
			GraphOrderPath path,
			List<GraphRoad> roads,
			GraphRoad road,
			IEnumerable<GraphOrderPath> mapPaths,
			IEnumerable<GraphPoint> allPoints,
			int minCorrectRoad,
			Func<bool> cancellationToken)
		{
			// One copy of the road is extended per parent, and currentMinCount tracks the shortest
			// road kept so far.
			int currentMinCount = int.MaxValue;

			foreach (Guid parentValue in Parents)
			{
				if (cancellationToken()) throw new MacroException(true);

				GraphRoad newRoad = new GraphRoad(road);
				// When the parent already has a path, its cached shortest road is appended. For
				// example, road [C] plus B's [B, A] gives [C, B, A], kept only if 3 is below
				// currentMinCount.
				GraphRoad findPathRoad = mapPaths.FirstOrDefault(gp => ((GuidGraphPoint)gp.Point).Id == parentValue)?.MinRoad;

				if (findPathRoad != null)
				{
					if (newRoad.Points.Count + findPathRoad.Points.Count < currentMinCount)
					{
						newRoad.Points.AddRange(findPathRoad.Points);
						roads.Add(newRoad);
						currentMinCount = newRoad.Points.Count;
					}
				}
				else
				{
					// Otherwise, including when the parent's path has no MinRoad (as for a begin
					// path without roads), the parent is looked up among the given points. A
					// parent missing there is skipped.
					GuidGraphPoint point = allPoints.OfType<GuidGraphPoint>().FirstOrDefault(p => p.Id == parentValue);

					if (point != null)
					{
						newRoad.Points.Add(point);

						// A repeated point means the road has looped, so it is not extended
						// further.
						if (!newRoad.Points
							.GroupBy(s => s)
							.Where(g => g.Count() > 1)
							.Select(g => g.Key).Any())
						{
							roads.AddRange(path.CreateRoads(
								newRoad,
								mapPaths,
								allPoints,
								minCorrectRoad,
								cancellationToken));
							if (roads.Count > 0)
							{
								currentMinCount = roads.Min(r => r.Points.Count);
							}
						}
					}
				}
			}
		}

		public override bool ParentsContains(GraphPoint point) => Parents.Contains(((GuidGraphPoint)point).Id);

		public override string IdToString() => Id.ToString();

		public override bool HasParents() => Parents.Count > 0;
	}
}
