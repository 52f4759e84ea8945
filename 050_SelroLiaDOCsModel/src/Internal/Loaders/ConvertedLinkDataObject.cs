/*
 * Pairs a converted object with its hierarchy link, which stays null when the row has none.
 */
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ObjectsInstances;

namespace SelroLia.DOCs.Model.Internal.Loaders;

internal class ConvertedLinkDataObject
{
	public ReferenceObject Object;

	public ComplexHierarchyLink Link;

	public int ObjectId => Object._baseObject.Id;
}
