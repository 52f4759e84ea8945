/*
 * Defines the abstract base of a tree of comparison rules that is stored as XML. Each concrete
 * rule type is listed through XmlInclude so the serializer can write and read the mixed
 * ChildrenRules list. Add links a child back to its parent, while Parent, Key and Icon are left
 * out of the XML. Equality and hashing compare only Key, and only between instances of the same
 * runtime type.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.ObjectsComparison.ComparisonRules
{
    [Serializable]
    [XmlInclude(typeof(ComparisonRulesRoot))]
    [XmlInclude(typeof(ParameterGroupRule))]
    [XmlInclude(typeof(ParameterRule))]
    [XmlInclude(typeof(DateTimeParameterRule))]
    [XmlInclude(typeof(DateParameterRule))]
    [XmlInclude(typeof(TimeParameterRule))]
    [XmlInclude(typeof(FloatingPointParameterRule))]
    [XmlInclude(typeof(IntegerParameterRule))]
    [XmlInclude(typeof(RelationRule))]
    [XmlInclude(typeof(ConditionRelationRule))]
    [XmlInclude(typeof(SwappedRelationRule))]
    [XmlInclude(typeof(RtfParameterRule))]
    [XmlInclude(typeof(HtmlParameterRule))]
    public abstract class ComparisonRuleBase
    {
        protected ComparisonRuleBase()
        {
            // Starting with an empty list lets Add and Remove work on a newly built rule before
            // any children exist.
            ChildrenRules = new List<ComparisonRuleBase>();
        }

        [XmlIgnore]
        public IconImage Icon { get; set; }

        [XmlIgnore]
        public string Key { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string ReferencePath { get; set; }

        /// <summary>
        /// Parent is not serialized, so it stays null after loading unless it is set again, for
        /// example by Add.
        /// </summary>
        [XmlIgnore]
        public ComparisonRuleBase Parent { get; set; }

        public List<ComparisonRuleBase> ChildrenRules { get; set; }

        public abstract IObjectsComparisonNode Run(IObjectNode left, IObjectNode right);

        public virtual void Add(ComparisonRuleBase comparisonRule)
        {
            ChildrenRules.Add(comparisonRule);
            comparisonRule.Parent = this;
        }

        /// <summary>
        /// The removed child keeps its Parent reference to this rule.
        /// </summary>
        public virtual void Remove(ComparisonRuleBase comparisonRule)
        {
            ChildrenRules.Remove(comparisonRule);
        }

        /// <summary>
        /// MemberwiseClone copies every field, including Parent, Key and Icon references.
        /// ChildrenRules is then replaced with an empty list, so the copy shares no children with
        /// the original.
        /// </summary>
        public virtual ComparisonRuleBase CreateShallowCopy()
        {
            var result = (ComparisonRuleBase)MemberwiseClone();
            result.ChildrenRules = new List<ComparisonRuleBase>();

            return result;
        }

        /// <summary>
        /// Two rules with the same Key are equal even if Name or children differ. Two rules whose
        /// Key is null are also equal.
        /// </summary>
        protected bool Equals(ComparisonRuleBase other)
        {
            return Key == other.Key;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            if (obj.GetType() != GetType())
                return false;

            return Equals((ComparisonRuleBase)obj);
        }

        public override int GetHashCode()
        {
            // A null Key hashes to 0, which stays consistent with Equals treating two null keys as
            // equal.
            return Key?.GetHashCode() ?? 0;
        }

        public static bool operator ==(ComparisonRuleBase left, ComparisonRuleBase right)
        {
            // This calls the static object.Equals, which handles null operands and then the
            // override above, so the operator does not call itself.
            return Equals(left, right);
        }

        public static bool operator !=(ComparisonRuleBase left, ComparisonRuleBase right)
        {
            return !Equals(left, right);
        }
    }
}
