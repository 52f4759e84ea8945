/*
 * Compares the parameter group at the rule's reference path in two object nodes and records the
 * results on the right node. If either side lacks the group, a Deleted group node is added to the
 * right node and null is returned. Otherwise each child rule runs and its parameter node is
 * collected.
 */
using System;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.ObjectsComparison.ComparisonRules
{
	public class ParameterGroupRule : ComparisonRuleBase
	{
		internal ParameterGroupRule()
		{
		}

		[XmlAttribute]
		public Guid Guid { get; set; }

		public override IObjectsComparisonNode Run(IObjectNode left, IObjectNode right)
		{
			var leftHasParameterGroup = left.HasParameterGroup(this.ReferencePath);
			var rightHasParameterGroup = right.HasParameterGroup(this.ReferencePath);

			if (!leftHasParameterGroup)
			{
				right.AddParameterGroup(new ParameterGroupNode(this) { State = State.Deleted });
			}

			if (!rightHasParameterGroup)
			{
				right.AddParameterGroup(new ParameterGroupNode(this) { State = State.Deleted });
			}

			if (rightHasParameterGroup & leftHasParameterGroup)
			{
				var parameterGroupNode = new ParameterGroupNode(this);
				right.AddParameterGroup(parameterGroupNode);
				foreach (var objectsComparisonRule in this.ChildrenRules)
				{
					var childNode = objectsComparisonRule.Run(left, right);
					parameterGroupNode.AddParameter((IParameterNode)childNode);
					// Any non-default child state overwrites the state of both the group and the
					// right node, so the last changed child decides it.
					if (childNode.State != State.Default)
					{
						parameterGroupNode.State = childNode.State;
						right.State = childNode.State;
					}
				}

				return parameterGroupNode;
			}

			return null;
		}
	}
}
