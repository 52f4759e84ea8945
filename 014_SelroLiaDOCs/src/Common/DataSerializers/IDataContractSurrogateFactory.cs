/*
 * Creates a surrogate for any type T on request.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Common.DataSerializers
{
    public interface IDataContractSurrogateFactory
    {
        IDataContractSurrogate<T> CreateGenericSurrogate<T>();
    }
}
