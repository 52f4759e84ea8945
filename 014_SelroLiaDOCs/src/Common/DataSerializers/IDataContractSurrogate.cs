/*
 * Declares an interface whose two methods each take and return a T.
 */
namespace SelroLia.DOCs.Common.DataSerializers
{
    public interface IDataContractSurrogate<T>
    {
        T GetObjectToSerialize(T obj);

        T GetDeserializedObject(T obj);
    }
}
