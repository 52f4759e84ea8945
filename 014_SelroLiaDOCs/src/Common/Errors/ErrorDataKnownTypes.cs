using SelroLia.DOCs.Common.DataSerializers;

namespace SelroLia.DOCs.Common.Errors
{
	/// <summary>
	/// Makes the error details of this namespace known to the data contract serializer; run by
	/// DataSerializerManager before its first serializer is made.
	/// </summary>
	public sealed class ErrorDataKnownTypes : IRegisterKnownTypes
	{
		public void Register()
		{
			ErrorData.Register<RethrowErrorData>();
			ErrorData.Register<CustomErrorData>();
		}
	}
}
