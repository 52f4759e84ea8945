/*
 * A deprecated subclass of ConfigurationSettings that adds no members of its own; each constructor
 * hands its arguments unchanged to the matching base constructor.
 */
using System;
using SelroLia.DOCs.Model.References.Products;
using SelroLia.DOCs.References.StructureTypes;

namespace SelroLia.DOCs.Model.References.Nomenclature;

[Obsolete("Use ConfigurationSettings")]
public class DigitalStructureContext : ConfigurationSettings
{
	public DigitalStructureContext(ServerConnection connection) : base(connection)
	{
	}

	public DigitalStructureContext(ServerConnection connection, StructureTypesReferenceObject activeStructure)
		: base(connection, activeStructure)
	{
	}

	/// <summary>
	/// Accepts any ConfigurationSettings, including a plain base instance, and leaves its handling
	/// to the base constructor.
	/// </summary>
	public DigitalStructureContext(ConfigurationSettings other)
		: base(other)
	{
	}
}
