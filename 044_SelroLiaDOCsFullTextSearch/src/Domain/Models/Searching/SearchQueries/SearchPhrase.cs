/*
 * A piece of search text and whether it must match exactly; instances compare by both.
 */
namespace SelroLia.DOCs.FullTextSearch.Domain.Models.Searching.SearchQueries
{
    public class SearchPhrase : ValueObject
    {
        public SearchPhrase(string value, bool isExact)
        {
            // Null throws, but empty or blank text is accepted.
            Value = value ?? throw new System.ArgumentNullException(nameof(value));
            IsExact = isExact;
        }

        public string Value 
			{ get; }

		public bool IsExact 
            { get; }

		protected override System.Collections.Generic.IEnumerable<object> GetEqualityComponents()
        {
            yield return Value;
            yield return IsExact;
        }
    }
}
