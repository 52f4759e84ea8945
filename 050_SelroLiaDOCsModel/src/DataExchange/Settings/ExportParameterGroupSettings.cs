/*
 * Records which properties of one parameter group to export and builds
 * Data.ExportParameterGroupSettings from them. The allowed list is ExportProperties.TableOneToOne,
 * so only Caption and Comment can be selected, and AddProperty returns false for any other value.
 */
namespace SelroLia.DOCs.Model.DataExchange.Settings;

using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Structure;
using XmlReport;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;

public sealed class ExportParameterGroupSettings
{
	private readonly HashSet<ParameterGroupProperties> _properties = [];

	internal ExportParameterGroupSettings(ParameterGroup parameterGroup)
	{
		ParameterGroup = parameterGroup ?? throw new ArgumentNullException(nameof(parameterGroup));
	}

	public ParameterGroup ParameterGroup { get; }

	public bool IncludeAllProperties { get; set; } = true;

	internal Data.ExportParameterGroupSettings ToServerSettings()
	{
		var settings = new Data.ExportParameterGroupSettings(ParameterGroup.Id);

		// Properties is filled only when IncludeAllProperties is false; an empty selection then
		// gives a zero-length array instead of leaving the field as the constructor set it.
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
		return ExportProperties.TableOneToOne.Contains(property) && _properties.Add(property);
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
	
	/// <summary>
	/// ContainsProperty and RemoveProperty do not check the allowed list; they only query the set.
	/// </summary>
	public bool ContainsProperty(ParameterGroupProperties property) => _properties.Contains(property);
	
	public bool RemoveProperty(ParameterGroupProperties property) => _properties.Remove(property);

    #endregion
}
