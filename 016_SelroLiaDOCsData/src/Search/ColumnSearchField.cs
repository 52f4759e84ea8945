/*
 * A search field identified by a column name instead of a parameter path; ToString returns that
 * name, so it is null until one is given.
 */
using System.Runtime.Serialization;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Search
{
	[DataContract]
	public class ColumnSearchField : SearchField
	{
		#region Также автосоздание для C# WCF клиентов
		public ColumnSearchField( string name )
		{
			Name = name;
		}
		#endregion
		#region Свойства
		[DataMember( Order = 200, EmitDefaultValue = false )]
		public virtual string Name { get; set; }
		#endregion

		public override string ToString()
		{
			return Name;
		}
	}
}
