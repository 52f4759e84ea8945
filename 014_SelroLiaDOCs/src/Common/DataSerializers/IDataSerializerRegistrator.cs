/*
 * Lets an implementer hand over its data serializer managers as one sequence.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.Common.DataSerializers
{
    public interface IDataSerializerRegistrator
    {
        IEnumerable<IDataSerializerManager> GetManagers();
    }
}
