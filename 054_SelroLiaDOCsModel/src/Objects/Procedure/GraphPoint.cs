/*
 * Base for graph nodes built from states. The constructor classifies each state once, and
 * subclasses supply the parent lookups and road extension.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Objects.Procedure
{
	internal abstract class GraphPoint
	{
		public abstract IReadOnlyCollection<GraphPoint> GetManagedPoints(GraphManagedMap graph);

		public abstract void FillParentsRoads(
			GraphOrderPath path,
			List<GraphRoad> roads,
			GraphRoad road,
			IEnumerable<GraphOrderPath> mapPaths,
			IEnumerable<GraphPoint> allPoints,
			int minCorrectRoad,
			Func<bool> cancellationToken);

		public abstract bool ParentsContains(GraphPoint point);

		public abstract string IdToString();

		public abstract bool HasParents();

		/// <summary>
		/// The checks run in order: begin, end, exception, then empty parents. A begin or exception
		/// state is therefore never custom, and isEmptyParents is called only when the first three
		/// checks fail. Only begin, end and parented states end up normal and in the scheme.
		/// </summary>
		protected GraphPoint(StateObject state, Func<bool> isEmptyParents)
		{
			State = state;
			Name = state.Name.Value;

			StateType stateType = state.Class;

			if (stateType.IsBegin)
			{
				IsBegin = true;
				IsNormal = true;
				IsInSheme = true;
				return;
			}

			if (stateType.IsEnd)
			{
				IsEnd = true;
				IsNormal = true;
				IsInSheme = true;
				return;
			}

			if (stateType.IsException)
			{
				IsException = true;
				IsInSheme = false;
				return;
			}

			if (!stateType.IsBegin && isEmptyParents())
			{
				IsCustom = true;
				IsInSheme = false;
				return;
			}

			IsNormal = true;
			IsInSheme = true;
		}

		public StateObject State { get; }

		public string Name { get; }

		public bool IsBegin { get; }

		public bool IsEnd { get; }

		public bool IsException { get; }

		public bool IsCustom { get; }

		public bool IsNormal { get; }

		public bool IsInSheme { get; }
	}
}
