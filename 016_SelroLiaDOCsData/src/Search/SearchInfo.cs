/*
 * Describes a search as result fields, a term tree and sort fields, and gathers the group and
 * parameter ids that all three refer to.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Search
{
	[DataContract]
	public class SearchInfo
	{
		#region Также автосоздание для C# WCF клиентов
		public SearchInfo()
		{
		}
		#endregion

		#region Свойства
		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual List<SearchField> ResultFields { get; set; }

		[DataMember( Order = 2, EmitDefaultValue = false )]
		public virtual TermGroup SearchTerms { get; set; }

		[DataMember( Order = 3, EmitDefaultValue = false )]
		public virtual List<SortField> SortFields { get; set; }
		#endregion

		/// <summary>
		/// Appends ids in the order result fields, terms, then sort fields. Null parts are skipped
		/// and duplicates are kept, so a group used twice appears twice.
		/// </summary>
		public List<int> GetGroups()
		{
			var groups = new List<int>();

			if ( ResultFields != null )
				groups.AddRange( ResultFields.SelectMany( field => field.GetGroups() ) );

			if ( SearchTerms != null )
				groups.AddRange( SearchTerms.GetGroups() );

			if ( SortFields != null )
				groups.AddRange( SortFields.SelectMany( field => field.GetGroups() ) );

			return groups;
		}

		/// <summary>
		/// Collects ids the same way as GetGroups; system result fields add nothing because
		/// SearchField.GetParameters returns none for them.
		/// </summary>
		public List<int> GetParameters()
		{
			var parameters = new List<int>();

			if ( ResultFields != null )
				parameters.AddRange( ResultFields.SelectMany( field => field.GetParameters() ) );

			if ( SearchTerms != null )
				parameters.AddRange( SearchTerms.GetParameters() );

			if ( SortFields != null )
				parameters.AddRange( SortFields.SelectMany( field => field.GetParameters() ) );

			return parameters;
		}
	}
}
