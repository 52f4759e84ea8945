/*
 * Wraps every state in a point, using Guid-based points when isNew is set. The points are then
 * sorted into start, exception, custom and in-scheme lists that derived maps read. A point can sit
 * in several lists; for example, a begin point is both a start and in-scheme.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Objects.Procedure
{
	internal abstract class GraphPointMap
	{
		public List<GraphPoint> StartPoints { get; } = new List<GraphPoint>();

		public List<GraphPoint> ExceptionPoints { get; } = new List<GraphPoint>();

		public List<GraphPoint> CustomPoints { get; } = new List<GraphPoint>();

		public GraphPointMap(StateObject[] allStates, bool isNew, Func<bool> cancellationToken)
		{
			Func<StateObject, GraphPoint> create = isNew ? GuidGraphPoint.Create : (Func<StateObject, GraphPoint>)IntGraphPoint.Create;
			InitialPoints = new GraphPoint[allStates.Length];
			for (int i = 0; i < allStates.Length; i++)
			{
				InitialPoints[i] = create(allStates[i]);
			}

			// Cancellation is checked only once, after all points are created.
			if (cancellationToken()) throw new MacroException(true);

			IsInSchemePoints = new List<GraphPoint>(InitialPoints.Length);

			foreach (GraphPoint point in InitialPoints)
			{
				if (point.IsInSheme)
				{
					IsInSchemePoints.Add(point);
				}

				if (point.IsBegin)
				{
					StartPoints.Add(point);
				}

				if (point.IsException)
				{
					ExceptionPoints.Add(point);
				}

				if (point.IsCustom)
				{
					CustomPoints.Add(point);
				}
			}
		}

		public GraphPoint[] InitialPoints { get; }

		public List<GraphPoint> IsInSchemePoints { get; }

		/// <summary>
		/// End points are included. Sorting by name fixes the order in which pending points are
		/// processed.
		/// </summary>
		public List<GraphPoint> GetNotBeginGraphPoints() => InitialPoints
			.Where(p => p.IsNormal && !p.IsBegin)
			.OrderBy(p => p.Name).ToList();

		public override string ToString()
		{
			return string.Format("Count: {0}", InitialPoints.Length);
		}
	}
}
