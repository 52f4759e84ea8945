using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.DataSerializers;

namespace SelroLia.DOCs.RPC.Errors
{
	/// <summary>
	/// Makes the RPC error details known to the data contract serializer; run by
	/// DataSerializerManager before its first serializer is made.
	/// </summary>
	public sealed class ServiceErrorsKnownTypes : IRegisterKnownTypes
	{
		public void Register()
		{
			ErrorData.Register<SessionErrorData>();
		}
	}
}
