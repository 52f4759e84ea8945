/*
 * Serializable kinds of path performers, covering parameters, single and multiple links, link
 * parameters and all-children traversal; the members carry explicit serialization tags 0 through 6
 * in declaration order.
 */
using System;
using SelroLia.DOCs.Common.Serialization;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Search.Path.Performers
{
	[Serializable]
	public enum PathPerformerType
	{
		[SerializationTag(0)]
		Parameter,

		[SerializationTag(1)]
		Link,

		[SerializationTag(2)]
		LinkParameter,

		[SerializationTag(3)]
		Links,

		[SerializationTag(4)]
		LinksParameter,

		[SerializationTag(5)]
		AllChildren,

		[SerializationTag(6)]
		LinksWithAllChildren
	}
}
