/*
 * LoadParameter subclass that adds a CheckVersion flag, serialized after the base members.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class RelationParameter : LoadParameter
	{
		public RelationParameter()
		{
		}

		/// <summary>
		/// Passes linkId and 0 as the two base constructor arguments.
		/// </summary>
		public RelationParameter( int linkId, bool checkVersion ) : base( linkId, 0 )
		{
			CheckVersion = checkVersion;
		}

		[DataMember( Order = 100, EmitDefaultValue = false )]
		public virtual bool CheckVersion
		{
			get;
			set;
		}
	}
}
