/*
 * Base for the query text variants. It holds the raw Value, converts implicitly to string and
 * declares how subclasses split the text into phrases, excluded words and plain text.
 */
namespace SelroLia.DOCs.FullTextSearch.Domain.Models.Searching.SearchQueries
{
	public abstract class SearchText : ValueObject
	{
		public string Value 
		{ get; protected set; }

		/// <summary>
		/// Converting a null SearchText throws NullReferenceException.
		/// </summary>
		public static implicit operator string (SearchText name) 
			=>  name.Value;
					
		public override string ToString() => 
			Value;

		public abstract System.Collections.Generic.ICollection <SearchPhrase> GetPhrases ();
        public abstract System.Collections.Generic.IReadOnlyCollection<string> GetExcludedWords ();
        public abstract string GetPlainText();

		/// <summary>
		/// Value is the only equality component; the subclass kind is not among them.
		/// </summary>
		protected override System.Collections.Generic.IEnumerable<object> GetEqualityComponents()
		{
            yield return Value;
		}
	}
}
