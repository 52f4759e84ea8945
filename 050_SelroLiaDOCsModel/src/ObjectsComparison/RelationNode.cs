/*
 * Result node for one relation in a comparison. It takes UniqueId from the relation rule's Key,
 * and the name is passed in separately. Related objects are collected as object nodes in the order
 * they are added. Equality checks runtime type, UniqueId, Name and State but not the related
 * objects, while the hash uses UniqueId alone.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.ObjectsComparison.ComparisonRules;

namespace SelroLia.DOCs.Model.ObjectsComparison
{
    internal class RelationNode : IRelationNode
    {
        private readonly List<IObjectNode> _objects;

        public RelationNode(RelationRule relationRule, string name)
        {
            UniqueId = relationRule.Key;

            Name = name;
            _objects = new List<IObjectNode>();
        }

        public string UniqueId { get; }

        public string Name { get; set; }

        public State State { get; set; }

        public IEnumerable<IObjectNode> GetObjects()
        {
            return _objects;
        }

        public void AddRelationObject(IObjectNode node)
        {
            _objects.Add(node);
        }

        protected bool Equals(RelationNode other)
        {
            // The related objects are not compared. Nodes that are equal here always share a
            // UniqueId, so they hash alike.
            return UniqueId.Equals(other.UniqueId) && Name == other.Name &&
                   State == other.State;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            if (obj.GetType() != GetType())
                return false;

            return Equals((RelationNode)obj);
        }

        public override int GetHashCode()
        {
            // Name and State can be changed after construction. Because the hash uses UniqueId
            // only, changing them alters equality but never the hash.
            return UniqueId.GetHashCode();
        }


        public static bool operator ==(RelationNode left, RelationNode right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(RelationNode left, RelationNode right)
        {
            return !Equals(left, right);
        }
    }
}
