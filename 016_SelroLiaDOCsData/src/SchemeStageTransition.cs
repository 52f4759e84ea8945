/*
 * Serializable pair of integer stage ids, From and To, describing one transition.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class SchemeStageTransition
	{
		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual int From
		{
			get;
			set;
		}

		[DataMember( Order = 2, EmitDefaultValue = false )]
		public virtual int To
		{
			get;
			set;
		}
	}
}
