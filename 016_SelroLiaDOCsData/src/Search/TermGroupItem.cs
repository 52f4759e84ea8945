/*
 * Abstract node of a search-term tree, shared by terms, subqueries and groups. It holds the
 * persisted item type, negation flag and optional search rules, and declares the traversal queries
 * each node kind must answer. Cloning follows one rule: a copy made with an owner group adds
 * itself to that group.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using SelroLia.DOCs.Data.Search.Rules;

namespace SelroLia.DOCs.Data.Search
{
    [DataContract]
    [KnownType(typeof(SearchTerm))]
    [KnownType(typeof(TermGroup))]
    [KnownType(typeof(SubqueryTerm))]
    public abstract class TermGroupItem : ICloneable
    {
        /// <summary>
        /// Format the subclasses use to wrap negated text.
        /// </summary>
        protected const string NotTextTemplate = "NOT ({0})";

        public abstract IEnumerable<int> GetGroups();

        public abstract IEnumerable<int> GetParameters();

        public abstract bool ContainsGroup(int groupId);

        public abstract IEnumerable<SearchTerm> GetTerms();

        public abstract TermGroupItem Clone(TermGroup owner);


        protected TermGroupItem(TermGroupItemType itemType = TermGroupItemType.Default)
        {
            ItemType = itemType;
        }

        /// <summary>
        /// An item built through this constructor is appended to owner when one is given; a null
        /// owner leaves it detached.
        /// </summary>
        internal TermGroupItem(TermGroup owner) : this(TermGroupItemType.Default)
        {
            owner?.Add(this);
        }

        /// <summary>
        /// Copies only Not and ItemType. Subclasses handle SearchRules; of those shown, only
        /// TermGroup copies them.
        /// </summary>
        internal TermGroupItem(TermGroupItem source, TermGroup owner) : this(owner)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            Not = source.Not;
            ItemType = source.ItemType;
        }

        public virtual bool IsGroup => false;

        public virtual bool IsTerm => false;

        public virtual bool IsSubquery => false;

        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual TermGroupItemType ItemType { get; set; }
        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual bool Not { get; set; }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        public virtual List<SearchRule> SearchRules { get; set; }

        public virtual IEnumerable<TermGroup> GetTermGroups() => Array.Empty<TermGroup>();

        /// <summary>
        /// With no owner, the clone is not added to any group.
        /// </summary>
        public TermGroupItem Clone() => Clone(owner: null);

        object ICloneable.Clone() => Clone();
    }
}
