/*
 * A search field that also carries a recursion kind, which enters its text key, its checksum and
 * its path hash.
 */
using System.Runtime.Serialization;
using System.Text;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Data.Search
{
	[DataContract]
	public class RecursiveSearchField : SearchField
	{
		#region Также автосоздание для C# WCF клиентов
		public RecursiveSearchField()
		{
		}
		#endregion

		#region Свойства
		[DataMember( Order = 201, EmitDefaultValue = false )]
		public virtual RecursiveSearchType RecursiveSearchType { get; set; }
		/// <summary>
		/// Hashes PathString, so a field with no path hashes the empty string.
		/// </summary>
		public virtual int CheckSum => PathString.GetHashCode();

		/// <summary>
		/// Excluded from the data contract and left at 0 here.
		/// </summary>
		[IgnoreDataMember]
		public int FixedCheckSum { get; set; } = 0;

		/// <summary>
		/// Example: path [3, 7] gives the type's text, a colon, then "g3g7". A null or empty path
		/// gives an empty string.
		/// </summary>
		public virtual string PathString
		{
			get
			{
				if ( PathToParameter == null || PathToParameter.Count == 0 )
					return string.Empty;

				var str = new StringBuilder( 256 );
				str.AppendFormat( "{0}:", RecursiveSearchType.EnumToString() );

				for ( int i = 0; i < PathToParameter.Count; i++ )
					str.AppendFormat( "g{0}", PathToParameter[ i ] );

				return str.ToString();
			}
		}
		#endregion

		/// <summary>
		/// Mixes the recursion type into the path hash so equal paths of different types differ;
		/// types other than AllChildren and AllParents throw.
		/// </summary>
		public override ulong GetHashOfPathToParameter( int startIndex = 0, int endIndex = int.MaxValue )
		{
			// The base hash covers the same index slice; the XOR that follows depends only on the
			// enum value.
			var hash = base.GetHashOfPathToParameter( startIndex, endIndex );
			switch ( RecursiveSearchType )
			{
				case RecursiveSearchType.AllParents:
				case RecursiveSearchType.AllChildren:
					hash ^= (ulong)RecursiveSearchType;
					break;
				default:
					throw new System.NotSupportedException( RecursiveSearchType.EnumToString() );
			}
			return hash;
		}
	}
}
