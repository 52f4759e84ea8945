using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.DataStructures;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Common.Helpers
{
	/// <summary>
	/// Graph routines over caller-supplied nodes and neighbor functions.
	/// </summary>
	public static class GraphAlgorithms
	{
		/// <summary>
		/// Топологическая сортировка графа, заданного списком ребер, возможно разреженного
		/// </summary>
		/// <typeparam name="TNode">Тип вершин графа</typeparam>
		/// <param name="nodes">Вершины графа</param>
		/// <param name="edges">Ребра графа</param>
		/// <returns>Null - если граф содержит циклы</returns>
		public static List<TNode> TopologicalSort<TNode>(
			IEnumerable<TNode> nodes,
			IEnumerable<(TNode from, TNode to)> edges)
		{
			var edgesStorage = new TwoDirectionMultiMap<TNode, TNode>();
			// Every edge is stored in both directions, so a node's incoming and outgoing edges can
			// both be looked up.
			edges.ForEach(x => edgesStorage.TryAdd(x.from, x.to));

			var sorted = new List<TNode>();

			// Only nodes passed in can start the order. A source that appears only in edges is
			// never dequeued, so its edges remain and the result is null.
			var front = new Queue<TNode>();
			nodes
				.Where(x => !edgesStorage.GetByT2Values(x).Any())
				.ForEach(x => front.Enqueue(x));

			while (front.Count > 0)
			{
				var v = front.Dequeue();
				sorted.Add(v);
				// ToArray takes a snapshot, because Remove changes the map while it is being
				// walked.
				foreach (var w in edgesStorage.GetByT1Values(v).ToArray())
				{
					edgesStorage.Remove(v, w);
					if (!edgesStorage.GetByT2Values(w).Any())
						front.Enqueue(w);
				}
			}

			// Edges left over mean some node never reached zero incoming edges, which is a cycle.
			// An empty input gives an empty list.
			if (edgesStorage.Count > 0)
				return null;

			return sorted;
		}

		/// <summary>
		/// Обход графа в ширину по ребрам, начиная с вершины <paramref name="from"/>
		/// </summary>
		/// <typeparam name="TNode">Тип вершин графа</typeparam>
		/// <param name="from">Крайняя левая точка, исходная вершина</param>
		/// <param name="neighborsGetter">Метод получения соседей</param>
		public static IEnumerable<(TNode from, TNode to)> EnumerateGraphInWigth<TNode>(TNode from, Func<TNode, IEnumerable<TNode>> neighborsGetter)
		{
			var front = new Queue<TNode>();
			front.Enqueue(from);

			var alreadyVisited = new HashSet<TNode>();

			while (front.Count > 0)
			{
				var current = front.Dequeue();

				// A node is marked when dequeued, not when enqueued. It can sit in the queue more
				// than once but is expanded only once. Edges to already visited nodes are still
				// yielded.
				if (alreadyVisited.Add(current))
				{
					// This is lazy, so neighbors are fetched only as the caller pulls edges.
					// Breaking out of the loop stops the traversal.
					var neighbors = neighborsGetter(current).ToArray();
					neighbors.ForEach(x => front.Enqueue(x));

					foreach (var neighbor in neighbors)
						yield return (current, neighbor);
				}
			}
		}

		/// <summary>
		/// Поиск пути из точки <paramref name="from"/> в точку <paramref name="to"/> по узлам из
		/// <paramref name="neighborsGetter"/>, проверяя каждый узел функцией <paramref name="predicate"/>.
		/// </summary>
		/// <typeparam name="TNode">Тип узлов графа</typeparam>
		/// <param name="from">Крайняя левая точка, исходная вершина</param>
		/// <param name="to">Конечная крайняя правая вершина</param>
		/// <param name="neighborsGetter">Метод получения соседних узлов</param>
		/// <param name="predicate">Условие проверки каждого узла</param>
		/// <returns>Путь из точки <paramref name="from"/> в точку <paramref name="to"/></returns>
		public static List<TNode> FindPath<TNode>(
			TNode from,
			TNode to,
			Func<TNode, IEnumerable<TNode>> neighborsGetter,
			Func<TNode, bool> predicate)
		{
			if (!predicate(from) || !predicate(to))
				return null;

			if (Equals(from, to))
				return new List<TNode> { from };

			var tails = new Dictionary<TNode, TNode>();
			// Seeding the start keeps a later edge back into it from giving it a parent, which
			// ends the walk-back loop below.
			tails[from] = default;

			foreach (var edge in EnumerateGraphInWigth(from, x => neighborsGetter(x).Where(predicate)))
			{
				// The first edge to reach a node is from its breadth-first parent, so the path
				// found has the fewest hops.
				if (!tails.ContainsKey(edge.to))
					tails[edge.to] = edge.from;

				if (Equals(edge.to, to))
					break;
			}

			// The target was not reachable through nodes passing the predicate, so null is
			// returned.
			if (!tails.ContainsKey(to))
				return default;

			var result = new List<TNode>();
			var currentNode = to;
			while (!Equals(currentNode, from))
			{
				result.Add(currentNode);
				currentNode = tails[currentNode];
			}

			result.Add(from);
			result.Reverse();

			return result;
		}

		/// <summary>
		/// Находит максимальный поток по графу, ограниченному блоками, и минимальный разрез.
		/// </summary>
		/// <typeparam name="TNode">Тип узлов графа</typeparam>
		/// <param name="from">Начальный блок в графе для вычисления потока</param>
		/// <param name="to">Конечный блок в графе для вычисления потока</param>
		/// <param name="neighborsGetter">Функция для получения узлов, в которые можно попасть из текущего узла</param>
		/// <param name="weightGetter">Функция для получения объема каждого узла</param>
		/// <returns>Максимальный поток по графу</returns>
		public static (decimal flow, List<TNode> vertices) FindMaxFlowMinCut<TNode>(
			TNode from,
			TNode to,
			Func<TNode, IEnumerable<TNode>> neighborsGetter,
			Func<TNode, decimal> weightGetter)
		{
			var nodeWeights = new Dictionary<TNode, decimal>();
			decimal maxFlow = 0;

			while (true)
			{
				// A node's remaining capacity is its weight minus all flow found so far. With
				// weights 5, 3, 7 on one path, 3 is added and the middle node drops to zero, so
				// the next path must avoid it.
				var path = FindPath(from, to, neighborsGetter, y => GetWeight(y) > 0);
				if (path == null)
					break;

				var min = path.Min(GetWeight);
				maxFlow += min;
			}

			// Only nodes weighed during the search can join the cut: those whose weight equals the
			// total flow, leaving zero capacity.
			var minCutSet = nodeWeights.Where(x => x.Value == maxFlow).Select(x => x.Key).ToHashSet();

			// Заметим, что минимальный разрез содержит только ребра, лежащие ровно между достижимыми и недостижимыми блоками.
			// То есть достаточно посчитать кратчайший путь из начальной вершины в каждую достижимую и выбрать все вершины минимальной длины пути  
			// Если блок минимален, то минимален и путь к нему

			var minCutPathLength = new Dictionary<TNode, int>();
			var setCopy = minCutSet.ToHashSet();
			minCutPathLength.Add(from, 0);

			foreach (var edge in EnumerateGraphInWigth(from, neighborsGetter))
			{
				// The count is the number of cut nodes passed on the way from the start.
				var d = minCutPathLength[edge.from];
				if (minCutSet.Contains(edge.to))
					d++;

				minCutPathLength[edge.to] = d;
				setCopy.Remove(edge.to);

				if (setCopy.Count == 0)
					break;
			}

			minCutPathLength.Keys.ToArray().Where(x => !minCutSet.Contains(x)).ForEach(x => minCutPathLength.Remove(x));

			var result = minCutPathLength
				.GroupBy(x => x.Value)
				.OrderBy(x => x.Key)
				.Take(1)
				.Select(x => x.Select(y => y.Key).ToList())
				.MinItem(x => x.Count);

			return (maxFlow, result);

			decimal GetWeight(TNode node) => nodeWeights.GetOrAdd(node, () => weightGetter(node)) - maxFlow;
		}

		/// <summary>
		/// Разделяет ребра графа по минимальному разрезу: ребра, достижимые из начального блока без прохода через разрез,
		/// и ребра, ведущие к конечному блоку без прохода через разрез, а также ребра, входящие в блоки разреза.
		/// </summary>
		/// <typeparam name="TNode">Тип узлов графа</typeparam>
		/// <param name="from">Начальный блок в графе</param>
		/// <param name="to">Конечный блок в графе</param>
		/// <param name="nodesToCut">Минимальный разрез графа</param>
		/// <param name="neighborsGetter">Функция для получения узлов, в которые можно попасть из текущего узла</param>
		/// <param name="inverseNeighborsGetter">Функция для получения узлов, которые можно посетить до текущего узла</param>
		/// <returns>Разделение графа по минимальному разрезу</returns>
		public static ((TNode, TNode)[] notBetween, (TNode from, TNode)[] before, (TNode from, TNode)[] after, (TNode from, TNode to)[] between) GetGraphPartition<TNode>
		(
			TNode from,
			TNode to,
			IList<TNode> nodesToCut,
			Func<TNode, IEnumerable<TNode>> neighborsGetter,
			Func<TNode, IEnumerable<TNode>> inverseNeighborsGetter
		)
		{
			var cut = nodesToCut.ToHashSet();
			// Получение всех достижимых ребер и ребер, ведущих в вершины разреза
			var (reachableNodes, inRangeAfter) = EnumerateUntilCut(from, neighborsGetter);

			// Если из начальной вершины без прохода через разрез достижима конечная, разделение невозможно
			if (reachableNodes.Any(x => Equals(x.to, to)))
				return default;

			// По аналогии получаем все вершины, от которых зависит конечная.
			var (reductions, inRangeBefore) = EnumerateUntilCut(to, inverseNeighborsGetter);

			// Инвертируем все найденные ребра, так как при рассмотрении предков конечной вершины, все ребра найдены навыворот
			// (то есть были найдены все ребра ведущие к предкам, а нужны ребра из предков)
			reductions = reductions.Select(x => (x.to, x.from)).ToArray();
			// Reversed so every edge points away from the start, as in the forward search.
			inRangeBefore = inRangeBefore.Select(x => (x.to, x.from)).ToArray();

			// Если при обходе предков конечной вершины было найдено ребро, ведущее из начальной вершины,
			// то граф нельзя разделить по минимальному разрезу
			if (reductions.Any(x => Equals(x.to, from)))
				return default;

			return (reachableNodes, inRangeAfter, inRangeBefore, reductions);

			((TNode from, TNode to)[] edgesRange, (TNode from, TNode to)[] edgesToRange) EnumerateUntilCut(TNode start, Func<TNode, IEnumerable<TNode>> getter)
			{
				// A start inside the cut gives two empty arrays.
				if (cut.Contains(start))
					return (Array.Empty<(TNode, TNode)>(), Array.Empty<(TNode, TNode)>());

				var edges = new List<(TNode from, TNode to)>();

				// Every edge looked at is recorded, including edges into the cut that are not
				// followed.
				Func<TNode, IEnumerable<TNode>> neighbors = x => getter(x).Do(y => edges.Add((x, y))).Where(y => !cut.Contains(y));

				// ToArray drives the traversal now. The recorded list is only complete after this,
				// so it must run before the filter below.
				var edgesRange = EnumerateGraphInWigth(start, neighbors).ToArray();

				edges.RemoveAll(x => !cut.Contains(x.to));

				return (edgesRange, edges.ToArray());
			}
		}
	}
}
