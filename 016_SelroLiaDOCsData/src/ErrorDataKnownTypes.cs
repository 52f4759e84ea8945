using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.DataSerializers;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Makes the error details of this namespace (the data of the faults the server sends)
	/// known to the data contract serializer; run by DataSerializerManager before its first
	/// serializer is made.
	/// </summary>
	public sealed class ErrorDataKnownTypes : IRegisterKnownTypes
	{
		public void Register()
		{
			ErrorData.Register<StringErrorData>();
			ErrorData.Register<StringArrayErrorData>();
			ErrorData.Register<IntegerErrorData>();
			ErrorData.Register<DatabaseErrorData>();
			ErrorData.Register<InternalErrorData>();
		}
	}
}
