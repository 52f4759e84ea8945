/*
 * Assigns every state an order number. One path is built per begin or normal point, each keeping
 * its shortest roads back to a start. Paths sharing points are grouped into nodes, nodes are
 * renumbered so their ranges follow one another, and exception and custom states are numbered
 * after all others. All paths must exist before grouping, because grouping reads their roads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Macros;		// MacroException
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Objects.Procedure
{
	internal sealed class GraphOrderMap : GraphPointMap
	{
		public GraphOrderMap(StateObject[] allStates, bool isNew, Func<bool> cancellationToken)
			: base(allStates, isNew, cancellationToken)
		{
			CreateInitialPaths(cancellationToken);

			List<GraphNode> nodes = new List<GraphNode>();

			// Paths are visited in ascending order. Each joins the first node holding a path whose
			// point lies on its roads or is its own point; otherwise it opens a new node.
			foreach (GraphOrderPath initPath in InitialPaths.OrderBy(p => p.Order))
			{
				if (cancellationToken()) throw new MacroException(true);

				List<GraphPoint> pathPoints = initPath.Roads.SelectMany(r => r.Points).Distinct().ToList();
				pathPoints.Add(initPath.Point);

				GraphNode findNode = nodes.FirstOrDefault(
					n => n.Paths.Any(p => pathPoints.Contains(p.Point)));
				if (findNode == null)
				{
					findNode = new GraphNode();
					nodes.Add(findNode);
				}
				findNode.Paths.Add(initPath);
			}

			int lastOrderValue = 0;

			foreach (GraphNode node in nodes)
			{
				if (cancellationToken()) throw new MacroException(true);

				// All end points in a node share one order: one above the highest non-end order
				// there, or 1 when the node holds only end points.
				foreach (GraphOrderPath nodePath in node.Paths.Where(p => p.Point.IsEnd))
				{
					int[] orders = node.Paths.Where(p => !p.Point.IsEnd).Select(p => p.Order).ToArray();
					nodePath.Order = orders.Length == 0 ? 1 : orders.Max() + 1;
				}

				foreach (GraphOrderPath nodePath in node.Paths)
				{
					// Shifting by the running total places every order in this node above the
					// orders of earlier nodes.
					nodePath.Order += lastOrderValue;
				}

				lastOrderValue += node.Paths.Select(p => p.Order).Max();
			}

			// ToDictionary throws if two paths share a state. Exception and custom points are
			// never normal, so they have no path and cannot clash with the Add calls below.
			OrderMap = nodes.SelectMany(n => n.Paths).OrderBy(p => p.Order).ToDictionary(
				p => p.Point.State,
				p => p.Order);

			// With 5 path entries, every exception state gets 6 and every custom state gets 7.
			int nextOrderValue = OrderMap.Count;
			nextOrderValue++;
			foreach (GraphPoint point in ExceptionPoints)
			{
				OrderMap.Add(point.State, nextOrderValue);
			}
			nextOrderValue++;
			foreach (GraphPoint point in CustomPoints)
			{
				OrderMap.Add(point.State, nextOrderValue);
			}

			OrderMap = OrderMap.OrderBy(p => p.Key.Name.Value).ThenBy(p => p.Value).ToDictionary(p => p.Key, p => p.Value);
		}

		public List<GraphOrderPath> InitialPaths { get; private set; }

		public Dictionary<StateObject, int> OrderMap { get; private set; }

		private void CreateInitialPaths(Func<bool> cancellationToken)
		{
			InitialPaths = new List<GraphOrderPath>();

			// Начальные точки.
			GraphOrderPath[] initialStartPaths = StartPoints.Select(p => new GraphOrderPath(p, cancellationToken)).ToArray();
			InitialPaths.AddRange(initialStartPaths);

			List<GraphPoint> notProcessedPoints = GetNotBeginGraphPoints();

			ProcessPoints(notProcessedPoints, cancellationToken);
		}

		private void ProcessPoints(List<GraphPoint> notProcessedPoints, Func<bool> cancellationToken)
		{
			if (cancellationToken()) throw new MacroException(true);

			if (notProcessedPoints.Count == 0)
			{
				return;
			}

			// Takes the pending points listed as a parent of a point that already has a path. If
			// none qualify, the first pending point by name is forced through, so each call
			// removes at least one point and the recursion ends.
			List<GraphPoint> pointsWithFilledParent = notProcessedPoints.Where(
				p => InitialPaths.Any(gp => gp.Point.ParentsContains(p))
			).ToList();

			if (pointsWithFilledParent.Count == 0)
			{
				pointsWithFilledParent.Add(notProcessedPoints.First());
			}

			foreach (GraphPoint point in pointsWithFilledParent)
			{
				notProcessedPoints.Remove(point);

				// InitialPaths is passed live, so paths added earlier in this loop are seen by
				// later ones.
				GraphOrderPath path = new GraphOrderPath(point, cancellationToken, InitialPaths, IsInSchemePoints);

				InitialPaths.Add(path);
			}

			ProcessPoints(notProcessedPoints, cancellationToken);
		}
	}
}
