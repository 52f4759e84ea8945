using System.Collections.Generic;
using System.Runtime.Serialization;
namespace SelroLia.DOCs.Data.Stages
{
	/// <summary>
	/// A set of schemes and the stages they refer to. Both lists are null unless set, because the
	/// constructor leaves them empty.
	/// </summary>
	[DataContract]
	public class SchemeData
	{
		public SchemeData()
		{

		}

		/// <summary>
		/// Список схем стадий.
		/// </summary>
		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual List<Scheme> Schemes { get; set; }

		/// <summary>
		/// Стадии, входящие в схемы.
		/// </summary>
		[DataMember( Order = 2, EmitDefaultValue = false )]
		public virtual List<Stage> Stages { get; set; }

	}

}
