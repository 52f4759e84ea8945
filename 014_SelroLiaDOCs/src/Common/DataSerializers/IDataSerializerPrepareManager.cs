/*
 * Prepares serialization for type T, given only as a type argument.
 */
namespace SelroLia.DOCs.Common.DataSerializers
{
    public interface IDataSerializerPrepareManager
    {
		void Prepare<T>();
	}
}
