/*
 * Declares one parameterless Register method with no result.
 */
namespace SelroLia.DOCs.Common.DataSerializers
{
	public interface IRegisterKnownTypes
	{
		void Register();
	}
}
