/*
 * Adds the object instance matched by a result row's instance id.
 */
using SelroLia.DOCs.Model.References.ObjectsInstances;

namespace SelroLia.DOCs.Model.Internal.Loaders;

internal sealed class ConvertedLinkDataObjectWithInstance : ConvertedLinkDataObject
{
	public ReferenceObjectInstance Instance;
}
