/*
 * One candidate road: points running from the point being ordered back toward a start, with flags
 * that mark it unusable.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Model.Objects.Procedure
{
	internal class GraphRoad
	{
		public GraphRoad()
		{
			Points = new List<GraphPoint>();
		}

		/// <summary>
		/// Copies only valid roads, into a new list, so extending the copy leaves the source
		/// unchanged.
		/// </summary>
		public GraphRoad(GraphRoad road)
		{
			if (road == null)
			{
				throw new ArgumentNullException(nameof(road));
			}

			if (road.IsInError)
			{
				throw new InvalidOperationException("IsInError");
			}

			Points = road.Points.ToList();
		}

		public List<GraphPoint> Points { get; }

		public bool IsInCycle { get; set; }

		public bool IsStructureError { get; set; }

		public bool IsInError => IsInCycle || IsStructureError;

		public override string ToString()
		{
			string res = string.Join(", ", Points.Select(p => p.IdToString()));

			if (IsInCycle)
			{
				res = "Cycle " + res;
			}

			return res;
		}
	}
}
