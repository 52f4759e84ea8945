/*
 * A SearchField that names a log field; IsField is always true, and ToString returns Name, which
 * stays null when the parameterless constructor is used.
 */
using System;
using System.Runtime.Serialization;
using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.Data.Logging
{
	[DataContract]
	public class LogSearchField : SearchField
	{
		public LogSearchField()
		{
		}

		public LogSearchField(string name)
		{
			Name = name;
		}

		[DataMember(Order = 200, EmitDefaultValue = false)]
		public virtual String Name { get; set; }

		public override Boolean IsField
		{
			get
			{
				return true;
			}
		}

		public override String ToString()
		{
			return Name;
		}
	}
}
