/*
 * Result node for one parameter group in a comparison. It takes its display name and UniqueId from
 * the rule's Name and Key and collects parameter nodes in the order they are added. State holds
 * the group's comparison outcome. Two group nodes are equal when they have the same runtime type
 * and the same UniqueId, whatever their names, states or parameters.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.ObjectsComparison.ComparisonRules;

namespace SelroLia.DOCs.Model.ObjectsComparison
{
    internal class ParameterGroupNode : IParameterGroupNode
    {
        private readonly IList<IParameterNode> _parameters;

        public ParameterGroupNode(ParameterGroupRule rule)
        {
            _parameters = new List<IParameterNode>();

            Name = rule.Name;
            UniqueId = rule.Key;
        }

        public void AddParameter(IParameterNode parameterNode)
        {
            _parameters.Add(parameterNode);
        }

        public IEnumerable<IParameterNode> GetParameters()
        {
            return _parameters;
        }

        public string UniqueId { get; }
        public string Name { get; }
        public State State { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            if (obj.GetType() != GetType())
                return false;

            return Equals((ParameterGroupNode)obj);
        }

        public override int GetHashCode()
        {
            return UniqueId.GetHashCode();
        }

        public static bool operator ==(ParameterGroupNode left, ParameterGroupNode right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ParameterGroupNode left, ParameterGroupNode right)
        {
            return !Equals(left, right);
        }

        protected bool Equals(ParameterGroupNode other)
        {
            // Only UniqueId is compared, which matches GetHashCode using UniqueId alone.
            return UniqueId.Equals(other.UniqueId);
        }
    }
}
