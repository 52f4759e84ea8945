/*
 * Holds a check-in comment and a keep-checked-out flag as a data contract, serialized in a fixed
 * member order.
 */
namespace SelroLia.DOCs.Data
{
	using System.Runtime.Serialization;

	[DataContract]
	public class CheckInParameters
	{
		public CheckInParameters()
		{
		}

		/// <summary>
		/// Chains to the two-argument constructor with the flag set to false.
		/// </summary>
		public CheckInParameters(string checkinComment)
			: this(checkinComment, false)
		{
		}

		public CheckInParameters(string checkinComment, bool keepCheckedOut)
		{
			CheckinComment = checkinComment;
			KeepCheckedOut = keepCheckedOut;
		}

		/// <summary>
		/// A null comment is left out of the serialized output.
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual string CheckinComment { get; set; }

		/// <summary>
		/// A false flag is left out, so only true is written.
		/// </summary>
		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual bool KeepCheckedOut { get; set; }
		
		public override string ToString()
		{
			return string.Format("{0}: CheckinComment: '{1}'; KeepCheckedOut: '{2}'", GetType().Name, CheckinComment, KeepCheckedOut);
		}
	}
}
