/*
 * Serializable set of structure configuration parameters (product, date, design context,
 * structures, terms, categories); each member carries an explicit serialization tag, 0 to 5 in
 * declaration order.
 */
using System;
using SelroLia.DOCs.Common.Serialization;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Search.Path.Configuration
{
	[Serializable]
	public enum ConfigurationParameter
	{
		[SerializationTag(0)]
		Product,

		[SerializationTag(1)]
		Date,

		[SerializationTag(2)]
		DesignContext,

		[SerializationTag(3)]
		Structures,

		[SerializationTag(4)]
		Terms,

		[SerializationTag(5)]
		Categories
	}
}
