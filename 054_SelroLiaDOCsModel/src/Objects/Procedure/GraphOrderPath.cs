/*
 * Finds one point's shortest roads back to a point without parents and sets its order to that
 * road's length. Begin points get order 1 and no roads. Other points grow a one-point road through
 * FillParentsRoads, which can reuse the cached MinRoad of paths already built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Macros;		// MacroException

namespace SelroLia.DOCs.Model.Objects.Procedure
{
	internal sealed class GraphOrderPath
	{
		public GraphOrderPath(
			GraphPoint point,
			Func<bool> cancellationToken,
			IEnumerable<GraphOrderPath> mapPaths = null,
			IEnumerable<GraphPoint> allPoints = null)
		{
			Point = point;
			Roads = new List<GraphRoad>();

			if (point.IsBegin)
			{
				Order = 1;
				return;
			}

			// Roads is still empty here, so this is 0 and CreateRoads prunes nothing.
			int minCorrectRoad = GetMinCorrectRoadCount();

			GraphRoad road = new GraphRoad();
			road.Points.Add(point);

			var x = CreateRoads(
				road,
				mapPaths,
				allPoints,
				minCorrectRoad,
				cancellationToken)
				.GroupBy(r => r.Points.Count);

			bool any = x.Any();
			if (any)
			{
				// Only the group with the fewest points is kept. For example, roads of 3, 3 and 4
				// points leave the two 3-point roads and set Order to 3.
				Roads.AddRange(
					x.OrderBy(g => g.Key).First().Select(g => g));
			}

			Order = GetMinCorrectRoadCount();
		}

		private int GetMinCorrectRoadCount() =>
			Roads.Count == 0 ? 0 : Roads.Min(r => r.Points.Count);

		public List<GraphRoad> CreateRoads(
			GraphRoad road,
			IEnumerable<GraphOrderPath> mapPaths,
			IEnumerable<GraphPoint> allPoints,
			int minCorrectRoad,
			Func<bool> cancellationToken)
		{
			if (cancellationToken()) throw new MacroException(true);

			// A road longer than an established minimum of at least 2 is abandoned.
			if (minCorrectRoad >= 2 && road.Points.Count > minCorrectRoad)
			{
				return new List<GraphRoad>();
			}

			List<GraphRoad> roads = new List<GraphRoad>();

			GraphPoint lastPoint = road.Points.Last();

			if (lastPoint.HasParents())
			{
				lastPoint.FillParentsRoads(this, roads, road, mapPaths, allPoints, minCorrectRoad, cancellationToken);
			}
			else
			{
				roads.Add(road);
			}

			// Roads flagged as a cycle or a structure error are dropped.
			return roads.Where(r => !r.IsInError).ToList();
		}

		public GraphPoint Point { get; }

		public List<GraphRoad> Roads { get; }

		public int Order { get; set; }

		/// <summary>
		/// The value is cached on the first read that has a positive Order, and later changes to
		/// Order do not refresh it.
		/// </summary>
		public GraphRoad MinRoad =>
			Order > 0 && Roads != null && _MinRoad == null ?
			_MinRoad = Roads.FirstOrDefault(r => r.Points.Count == Order) : _MinRoad;

		private GraphRoad _MinRoad;

		public override string ToString() => Point.IdToString();
	}
}
