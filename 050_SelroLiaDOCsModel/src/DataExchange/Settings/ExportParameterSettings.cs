/*
 * Records which properties of a single parameter to export and builds Data.ExportParameterSettings
 * keyed by the parameter's Id. Selection is limited to the sixteen values in
 * ExportProperties.Parameter, and the chosen set is sent only when IncludeAllProperties is false.
 */
namespace SelroLia.DOCs.Model.DataExchange.Settings;

using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Structure;
using XmlReport;
using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;

public sealed class ExportParameterSettings
{
	private readonly HashSet<ParameterProperties> _properties = [];

	internal ExportParameterSettings(ParameterInfo parameter)
	{
		Parameter = parameter ?? throw new ArgumentNullException(nameof(parameter));
	}

	public ParameterInfo Parameter { get; }

	public bool IncludeAllProperties { get; set; } = true;

	internal Data.ExportParameterSettings ToServerSettings()
	{
		var settings = new Data.ExportParameterSettings(Parameter.Id);

		if (!IncludeAllProperties)
		{
			int i = 0;
			// The array length equals the set's count, so i stays within bounds; element order
			// follows HashSet enumeration, which is not promised to match insertion order.
			settings.Properties = new Data.ParameterProperties[_properties.Count];

			foreach (var property in _properties)
				settings.Properties[i++] = (Data.ParameterProperties)property;
		}
		
		return settings;
	}

    #region Properties
    public IReadOnlyCollection<ParameterProperties> Properties => _properties;
	
	public bool AddProperty(ParameterProperties property)
	{
		// Returns false for a value outside the allowed list or one that is already selected.
		return ExportProperties.Parameter.Contains(property) && _properties.Add(property);
	}

	public void AddProperties(params ParameterProperties[] properties)
	{
		foreach (var property in properties)
			AddProperty(property);
	}

	public void AddProperties(IEnumerable<ParameterProperties> properties)
	{
		if (properties is null)
			return;

		foreach (var property in properties)
			AddProperty(property);
	}
	
	public bool ContainsProperty(ParameterProperties property) => _properties.Contains(property);
	
	public bool RemoveProperty(ParameterProperties property) => _properties.Remove(property);

    #endregion
}
