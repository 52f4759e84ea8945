using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.SyncData.Model.Service
{
	/// <summary>
	/// The structure of an external database as the sync data service passes it: its tables and their
	/// columns (<see cref="ServiceDataExtensions"/> converts it from and to the mapper's DatabaseInfo).
	/// </summary>
	[DataContract]
	public sealed class Schema
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public string Name { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public string ServerName { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public string FileExtension { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public bool SupportOffset { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public bool IsReadOnly { get; set; }

		[DataMember(Order = 6, EmitDefaultValue = false)]
		public List<Table> Tables { get; set; }
	}

	/// <summary>
	/// A table and its columns: one table of a <see cref="Schema"/>, or the columns to add to a table
	/// (UpdateTable).
	/// </summary>
	[DataContract]
	public sealed class Table
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public string Name { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public List<Column> Columns { get; set; }
	}

	[DataContract]
	public sealed class Column
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public string Name { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public ColumnTypes Type { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public bool Nullable { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public int Size { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public int Precision { get; set; }
	}
}
