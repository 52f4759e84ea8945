/*
 * Leaf term that compares First with Second through Operation; it can be negated, case-insensitive
 * or quantified over all values. Group and parameter ids are the de-duplicated union of both
 * operands, so both operands must be set. GetHashCode builds a text from the field path,
 * parameter, operation and second operand, then folds its characters into an int.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.Data.Search
{
    [DataContract]
    public class SearchTerm : TermGroupItem
    {
		/// <summary>
		/// Cache for GetTerms, so every call returns the same one-element array.
		/// </summary>
		private SearchTerm[] _terms;

        public SearchTerm()
            : base(TermGroupItemType.Default)
        {
        }

        /// <summary>
        /// Operands are copied by reference, so the clone and the source share First and Second.
        /// The GetTerms cache is not copied.
        /// </summary>
        protected SearchTerm(SearchTerm source, TermGroup owner)
            : base(source, owner)
        {
            First = source.First;
            Operation = source.Operation;
            Second = source.Second;
            AllQuantifier = source.AllQuantifier;
            CaseInsensitive = source.CaseInsensitive;
        }

        [DataMember(Order = 100, EmitDefaultValue = false)]
        public virtual Operand First { get; set; }

        [DataMember(Order = 101, EmitDefaultValue = false)]
        public virtual OperationType Operation { get; set; }

        [DataMember(Order = 102, EmitDefaultValue = false)]
        public virtual Operand Second { get; set; }

        [DataMember(Order = 103, EmitDefaultValue = false)]
        public virtual bool AllQuantifier { get; set; }

        [DataMember(Order = 104, EmitDefaultValue = false)]
        public virtual bool? CaseInsensitive { get; set; }

        public override bool IsTerm => true;

		public override IEnumerable<int> GetGroups()
        {
            return First.GetGroups().Union(Second.GetGroups());
        }

        public override IEnumerable<int> GetParameters()
        {
            return First.GetParameters().Union(Second.GetParameters());
        }

        public override bool ContainsGroup(int groupId)
        {
            return First.ContainsGroup(groupId) || Second.ContainsGroup(groupId);
        }

		public override IEnumerable<SearchTerm> GetTerms() => _terms ?? (_terms = new[] { this });

		public override string ToString()
        {
            string value = $"{First} {Operation.GetOperation()} {Second}";

            if (!Not)
            {
                return value;
            }

            return string.Format(NotTextTemplate, value);
        }

        public override int GetHashCode()
        {
            if (First is SearchField field)
            {
                // A SearchField as second operand contributes its hash code; any other operand
                // contributes its text.
                var secondString = (Second as SearchField)?.GetHashCode().ToString() ?? Second.ToString() ?? "";

                // The last argument adds True or False, for whether the field is recursive, to the
                // joined text.
                string text = string.Join(".",
                    field.GetHashOfPathToParameter(0, int.MaxValue), string.Join(".",
                        string.Format("p{0}", field.ParameterId),
                        string.Format("o{0}", Operation),
                        "s" + secondString
                    ), field is RecursiveSearchField);

                // Folds characters from both ends toward the middle, multiplying by the current
                // index at each step. For "abc": 0·0+'c' gives 99, then 2·99+'a' gives 295 as i
                // and j meet at 1, then 1·295+'b' gives 393.
                int hashCode = 0, j = 0, i = text.Length - 1;

                for (; (i - j >= 1); )
                {
                    hashCode = j * hashCode + text[i];
                    hashCode = i-- * hashCode + text[j++];
                }
                if (j == i)
                {
                    hashCode = j * hashCode + text[j];
                }

                return hashCode;
            }

            // A term whose first operand is not a field uses the inherited hash; TermGroupItem
            // does not override it.
            return base.GetHashCode();
        }

        public override TermGroupItem Clone(TermGroup owner)
        {
            return new SearchTerm(this, owner);
        }
    }
}
