/*
 * Builds two call trees from aggregated tracing events and renders them as text with call counts,
 * execution time and share of time. Each event goes into a direct tree, following its stack frames
 * in reverse and ending in a child for the event's method, and into a reverse tree, which starts
 * at the event's method and follows the frames in their given order. When text is requested, each
 * tree is turned into statistic nodes that total counts and times bottom-up. Both trees then hang
 * under one unnamed root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers.TextTables;

namespace SelroLia.DOCs.UI.Utils.Helpers.DispatcherEx.Profiling
{
	internal class ProfilerTreeBuilder
	{
		private TreeNode _directRoot;
		private TreeNode _reverseRoot;

		public ProfilerTreeBuilder()
		{
			Reset();
		}

		public void Reset()
		{
			_directRoot = new TreeNode(null, "<directRoot>");
			_reverseRoot = new TreeNode(null, "<reverseRoot>");
		}


		public void AddToTree(IEnumerable<AggregatedTracingEvent> ev)
		{
			ev.ForEach(AddToTree);
		}

		private void AddToTree(AggregatedTracingEvent ev)
		{
			AddToDirectTree(ev);
			AddToReverseTree(ev);
		}


		private void AddToReverseTree(AggregatedTracingEvent ev)
		{
			// Keyed first by the event's method, so all stacks leading to one method share a
			// subtree; the event is stored at the deepest frame node.
			var top = _reverseRoot.GetOrAddChild(ev.Method);
			var node = GetNodeByStackTrace(ev.StackTrace, top);
			node.Events.Add(ev);
		}

		private void AddToDirectTree(AggregatedTracingEvent ev)
		{
			// For a stack [B, A] and method M, the direct path is A → B → M, while the reverse
			// path is M → B → A.
			var dStackTrace = Enumerable.Reverse(ev.StackTrace);
			var top = GetNodeByStackTrace(dStackTrace, _directRoot);
			var method = top.GetOrAddChild(ev.Method);
			method.Events.Add(ev);
		}

		private class TreeNode
		{
			public readonly TreeNode Parent;
			public readonly string MethodName;
			/// <summary>
			/// Keyed by method name, so repeated calls along the same path merge into one node.
			/// </summary>
			public readonly Dictionary<string, TreeNode> Children = new Dictionary<string, TreeNode>();
			public readonly List<AggregatedTracingEvent> Events = new List<AggregatedTracingEvent>();

			public TreeNode(TreeNode parent, string methodName)
			{
				Parent = parent;
				MethodName = methodName;
			}


			public TreeNode GetOrAddChild(string methodName)
			{
				return Children.GetOrAdd(methodName, () => new TreeNode(this, methodName));
			}

		}

		private class StatisticTreeNode
		{
			public readonly TreeNode Node;
			public TimeSpan ExecutionTime;
			public int CallCount;
			public double Proportion;
			public readonly StatisticTreeNode Parent;
			public readonly List<StatisticTreeNode> Children = new List<StatisticTreeNode>();

			public StatisticTreeNode(TreeNode node, StatisticTreeNode parent)
			{
				Node = node;
				Parent = parent;
				FillChildren();
				CalcSummary();
			}

			public StatisticTreeNode() { }

			private void FillChildren()
			{
				Node.Children.Values.ForEach(x => Children.Add(new StatisticTreeNode(x, this)));
			}

			/// <summary>
			/// Totals are the node's own events plus its children's totals, so each node covers its
			/// whole subtree.
			/// </summary>
			private void CalcSummary()
			{
				Children.ForEach(x => x.CalcSummary());

				var t = Node.Events;
				var callCount = t.Count;
				var et = TimeSpan.FromTicks(t.Sum(x => x.ExecutionTime.Ticks));

				var callCountC = Children.Sum(x => x.CallCount);
				var etC = TimeSpan.FromTicks(Children.Sum(x => x.ExecutionTime.Ticks));

				CallCount = callCount + callCountC;
				ExecutionTime = et + etC;
			}

			public void CalcPercentOfTime(TimeSpan totalTime)
			{
				// For a node of 30 ms under a 120 ms root, this gives 0.25, shown as 25%. A root
				// with zero ticks yields NaN.
				Proportion = ((double)ExecutionTime.Ticks) / ((double)totalTime.Ticks);
				Children.ForEach(x => x.CalcPercentOfTime(totalTime));
			}

			public override string ToString()
			{
				return $"{Proportion:P} {CallCount} {ExecutionTime.TotalMilliseconds}ms {Node?.MethodName ?? "<root>"}";
			}
		}

		public string GetTreeText()
		{
			// The synthetic root has no Node, so it prints as "<root>" and its statistics remain
			// zero.
			return TreeToTextConversionHelper<StatisticTreeNode>.TreeToText(new StatisticTreeNode()
			{
				Children = { GetStatisticTree(_directRoot), GetStatisticTree(_reverseRoot) }
			}, x => x.Children, x => x.ToString(), true);
		}

		private StatisticTreeNode GetStatisticTree(TreeNode root)
		{
			var n = new StatisticTreeNode(root, null);
			n.CalcPercentOfTime(n.ExecutionTime);
			return n;
		}

		/// <summary>
		/// Finds or creates the path one frame at a time. An empty stack trace returns the parent
		/// itself.
		/// </summary>
		private TreeNode GetNodeByStackTrace(IEnumerable<string> stackTrace, TreeNode parent)
		{
			var currentNode = parent;
			foreach (var item in stackTrace)
			{
				currentNode = currentNode.GetOrAddChild(item);
			}
			return currentNode;
		}

	}
}
