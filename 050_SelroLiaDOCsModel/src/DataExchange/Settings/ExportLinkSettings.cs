/*
 * Records which properties to export for one parameter group used as a link, and turns that choice
 * into Data.ExportLinkSettings. Only properties listed in ExportProperties.Link can be selected,
 * and the selection reaches the server object only when IncludeAllProperties is false.
 */
namespace SelroLia.DOCs.Model.DataExchange.Settings;

using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Structure;
using XmlReport;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;

public sealed class ExportLinkSettings
{
	private readonly HashSet<ParameterGroupProperties> _properties = [];
	
	internal ExportLinkSettings(ParameterGroup linkGroup)
	{
		LinkGroup = linkGroup ?? throw new ArgumentNullException(nameof(linkGroup));
	}

	public ParameterGroup LinkGroup { get; }

	public bool IncludeAllProperties { get; set; } = true;

	internal Data.ExportLinkSettings ToServerSettings()
	{
		var settings = new Data.ExportLinkSettings(LinkGroup.Id);

		// With the default of true, Properties on the server object is left as the Data
		// constructor sets it. With false, it becomes an array of the selected values, possibly
		// empty, in the set's enumeration order, each converted by an explicit enum cast.
		if (!IncludeAllProperties)
		{
			int i = 0;
			settings.Properties = new Data.ParameterGroupProperties[_properties.Count];
			
			foreach (var property in _properties)
				settings.Properties[i++] = (Data.ParameterGroupProperties)property;
		}
		
		return settings;
	}
    #region Properties
    public IReadOnlyCollection<ParameterGroupProperties> Properties => _properties;

	public bool AddProperty(ParameterGroupProperties property)
	{
		return ExportProperties.Link.Contains(property) && _properties.Add(property);
	}

	public void AddProperties(params ParameterGroupProperties[] properties)
	{
		foreach (var property in properties)
			AddProperty(property);
	}

	public void AddProperties(IEnumerable<ParameterGroupProperties> properties)
	{
		if (properties is null)
			return;

		foreach (var property in properties)
			AddProperty(property);
	}
	
	public bool ContainsProperty(ParameterGroupProperties property) => _properties.Contains(property);
	
	public bool RemoveProperty(ParameterGroupProperties property) => _properties.Remove(property);

    #endregion
}
