/*
 * Analyses a dependency graph whose nodes are ISupportDependencies and whose edges, from
 * GetDependencies, point to ToObject. Cycle detection and topological sorting are depth-first
 * walks that keep a per-Guid state dictionary and collect nodes on a stack. The critical-path
 * calculation takes the topological order and relaxes each edge once, carrying finish times in
 * minutes according to the dependency type. Every node reached through an edge must also be in the
 * list, because its Guid is looked up in the state dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Resources;
using SelroLia.Model.Technology.TechnologyDependencies;
using SelroLia.Model.Technology.TechnologyDependencies.Interfaces;

namespace SelroLia.Model.Technology.Common.Services
{
    public class GraphService
    {
        /// <summary>
        /// Visiting marks a node on the current recursion path, so reaching it again closes a
        /// cycle; Visited marks a node whose whole subtree is finished.
        /// </summary>
        private enum VisitingState
        {
            NotVisited = 0,
            Visiting = 1,
            Visited = 2,
        }

        /// <summary>
        /// Returns the first cycle found in walk order, ending with the node that closes it (A, B,
        /// C, A for A-&gt;B-&gt;C-&gt;A), or an empty list when there is no cycle.
        /// </summary>
        public IList<ISupportDependencies> HasCycles(IReadOnlyList<ISupportDependencies> nodes)
        {
            if (nodes == null)
            {
                throw new ArgumentNullException(nameof(nodes));
            }

            var status = new Dictionary<Guid, VisitingState>();
            foreach(var node in nodes)
            {
                status[node.Guid] = VisitingState.NotVisited;
            }
            var path = new Stack<ISupportDependencies>();

            foreach (var node in nodes)
            {
                if (status[node.Guid] != VisitingState.Visited && HasCyclesRecursive(node, nodes, status, path))
                {
                    // Stopping here leaves the stack holding exactly the cycle path.
                    break;
                }
            }

            var result = path.ToArray();
            // Stack.ToArray yields the top first, so reversing puts the walk's starting node
            // first.
            Array.Reverse(result);

            return result;
        }

        /// <summary>
        /// Each node is pushed after all its dependency targets, so enumerating the stack gives
        /// every node before the nodes it points to. There is no Visiting check, so the graph is
        /// expected to be acyclic, which HasCycles can confirm first.
        /// </summary>
        public Stack<ISupportDependencies> TopologicalSort(IReadOnlyList<ISupportDependencies> nodes)
        {
            if (nodes == null)
            {
                throw new ArgumentNullException(nameof(nodes));
            }

            if (nodes.Count == 0)
            {
                return new Stack<ISupportDependencies>();
            }

            var status = new Dictionary<Guid, VisitingState>();
            foreach (var node in nodes)
            {
                status[node.Guid] = VisitingState.NotVisited;
            }

            var path = new Stack<ISupportDependencies>();
            // The walk starts from every node in turn and follows dependency edges forward, so
            // every node ends up in the returned stack.
            foreach (var node in nodes)
            {
                TopologicalSortRecursive(node, nodes, status, path);
            }

            return path;
        }

        /// <summary>
        /// Алгоритм получения критического пути.
        /// </summary>
        /// <param name="vertices">Рассматриваемые переходы.</param>
        /// <returns>Критическое время.</returns>
        public double GetCriticalPathTime(IReadOnlyList<ISupportDependencies> vertices)
        {
            if (vertices == null)
            {
                throw new ArgumentNullException(nameof(vertices));
            }

            // Sorting walks from every vertex, so all vertices take part in the calculation; an
            // empty list gives an empty array here and a time of 0.
            var sortedVertices = TopologicalSort(vertices).ToArray();
            if (sortedVertices.Length == 0)
            {
                return 0;
            }
            
            // Finish times keyed by OrderNumber; a vertex not reached by any edge is seeded with
            // its own duration, every other vertex starts at 0 the first time an edge reaches it.
            var path = new Dictionary<int, double>();
            for (var i = 0; i < sortedVertices.Length; i++)
            {
                // An entry created earlier by an incoming edge is kept, since that value already
                // includes this vertex's duration.
                if (!path.ContainsKey(sortedVertices[i].OrderNumber))
                {
                    path[sortedVertices[i].OrderNumber] = sortedVertices[i].GetDurationInMinutes();
                }

                // The edge's FromObject is read from the dictionary and must already have an
                // entry, as the current vertex does; vertices sharing an OrderNumber share one
                // entry.
                foreach (var edge in sortedVertices[i].GetDependencies())
                {
                    if (edge.Type == DependencyType.StartToStart || edge.Type == DependencyType.FinishToFinish)
                    {
                        if (!path.ContainsKey(edge.ToObject.OrderNumber))
                        {
                            path[edge.ToObject.OrderNumber] = 0;
                        }

                        if (edge.Type == DependencyType.StartToStart)
                        {
                            // The source's start is its finish minus its duration. Example: a
                            // source finishing at 10 with duration 10 starts at 0, so with delay 2
                            // and a target of duration 5 the target finishes no earlier than 7.
                            var elementStartTime = path[edge.FromObject.OrderNumber] - edge.FromObject.GetDurationInMinutes();
                            path[edge.ToObject.OrderNumber] = Math.Max(path[edge.ToObject.OrderNumber], edge.GetDelayInMinutes() + elementStartTime + edge.ToObject.GetDurationInMinutes());
                        }
                        else
                        {
                            var elementStartTime = path[edge.FromObject.OrderNumber] - edge.FromObject.GetDurationInMinutes();
                            // The target finishes at least the delay after the source finishes and
                            // cannot start before the source starts; with the numbers above this
                            // is max(12, 5) = 12.
                            path[edge.ToObject.OrderNumber] = Math.Max(path[edge.ToObject.OrderNumber], Math.Max(path[edge.FromObject.OrderNumber] + edge.GetDelayInMinutes(), elementStartTime + edge.ToObject.GetDurationInMinutes()));
                        }
                    }
                    else
                    {
                        if (!path.ContainsKey(edge.ToObject.OrderNumber))
                        {
                            path[edge.ToObject.OrderNumber] = 0;
                        }
                        // Any other type is treated as finish-to-start: 10 + 2 + 5 = 17 with the
                        // numbers above.
                        path[edge.ToObject.OrderNumber] = Math.Max(path[edge.ToObject.OrderNumber], path[edge.FromObject.OrderNumber] + edge.GetDelayInMinutes() + edge.ToObject.GetDurationInMinutes());
                    }
                }
            }

            // The result is the maximum finish time over all vertices.
            return path.Values.Max();
        }

        private void TopologicalSortRecursive(ISupportDependencies node, IReadOnlyList<ISupportDependencies> nodes, IDictionary<Guid, VisitingState> visitingState, Stack<ISupportDependencies> path)
        {
            // A node shared by several paths is pushed only once.
            if (visitingState[node.Guid] == VisitingState.Visited)
            {
                return;
            }

            foreach (var dependency in node.GetDependencies())
            {
                TopologicalSortRecursive(dependency.ToObject, nodes, visitingState, path);
            }

            visitingState[node.Guid] = VisitingState.Visited;
            path.Push(node);
        }

        private bool HasCyclesRecursive(ISupportDependencies node,
                   IReadOnlyList<ISupportDependencies> nodes,
                   IDictionary<Guid, VisitingState> visitingState,
                   Stack<ISupportDependencies> path)
        {
            // Marking and pushing before following edges lets a later edge back to this node be
            // seen as a cycle.
            visitingState[node.Guid] = VisitingState.Visiting;
            path.Push(node);

            foreach (var dependency in node.GetDependencies())
            {
                if (dependency.ToObject == null)
                {
                    throw new InvalidOperationException(string.Format(SelroLia.DOCs.Resources.Strings.Messages.TechnologyFromObjectMissingInDependency, node));
                }
                else if (visitingState[dependency.ToObject.Guid] != VisitingState.Visited)
                {
                    if (visitingState[dependency.ToObject.Guid] == VisitingState.Visiting)
                    {
                        // The target is pushed again so the returned path ends where the cycle
                        // began.
                        path.Push(dependency.ToObject);
                        return true;
                    }

                    // On success nothing is popped on the way up, so HasCycles receives the full
                    // path.
                    if (HasCyclesRecursive(dependency.ToObject, nodes, visitingState, path))
                    {
                        return true;
                    }
                }
            }

            visitingState[node.Guid] = VisitingState.Visited;
            // Popping on the way out keeps the stack equal to the current recursion path, so it is
            // empty when no cycle is found.
            path.Pop();

            return false;
        }
    }
}
