/*
 * Data contract listing a group id, further group ids and parameter ids to load, plus a flag for
 * local parameters. The constructor starts both lists empty.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class LoadParameters
	{
		public LoadParameters()
		{
			Groups     = new List<int>();
			Parameters = new List<int>();
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual int GroupId
		{
			get;
			set;
		}

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual List<int> Groups
		{
			get;
			set;
		}

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual List<int> Parameters
		{
			get;
			set;
		}

		/// <summary>
		/// Has no DataMember, so the data contract serializer does not carry it.
		/// </summary>
		public bool ExcludeLocalParameters { get; set; }

		public bool IsEmpty
		{
			get
			{
				// Ignores GroupId; throws if either list has been set to null.
				return Groups.Count == 0 && Parameters.Count == 0;
			}
		}
	}
}
