/*
 * Term that embeds a whole filter as a subquery. Queries for groups, parameters, containment and
 * text are passed through to the filter's terms. A null Filter makes each of them empty or false.
 * GetTerms returns nothing, so flattening a term tree does not reach into the subquery.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Search
{
    [DataContract]
    public class SubqueryTerm : TermGroupItem
    {
        public SubqueryTerm() : base(TermGroupItemType.Default)
        {

        }

        /// <summary>
        /// The clone shares its source's Filter object. The base constructor attaches the clone to
        /// owner.
        /// </summary>
        protected SubqueryTerm(SubqueryTerm source, TermGroup owner) : base(source, owner)
        {
            Filter = source.Filter;
        }

        [DataMember(Order = 100, EmitDefaultValue = false)]
        public virtual LoadSettingsFilter Filter { get; set; }
        public override bool IsSubquery => true;

        public override IEnumerable<int> GetGroups()
        {
            return Filter?.Terms.GetGroups() ?? Array.Empty<int>();
        }

        public override IEnumerable<int> GetParameters()
        {
            return Filter?.Terms.GetParameters() ?? Array.Empty<int>();
        }

        public override bool ContainsGroup(int groupId)
        {
            return Filter != null && Filter.Terms.ContainsGroup(groupId);
        }

        public override string ToString()
        {
            return Filter?.Terms.ToString() ?? string.Empty;
        }

        public override IEnumerable<SearchTerm> GetTerms()
        {
            return Array.Empty<SearchTerm>();
        }

        public override TermGroupItem Clone(TermGroup owner)
        {
            return new SubqueryTerm(this, owner);
        }
    }
}
