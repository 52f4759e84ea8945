using System;
using System.ComponentModel;

namespace SelroLia.DOCs.Resources.Strings
{
	/// <summary>
	/// A description read from the resources of the given resource class under the given key.
	/// </summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	public class LocalizeDescriptionAttribute : DescriptionAttribute
	{
		public LocalizeDescriptionAttribute(string resourceName, Type resourceType)
		{
			ResourceName = resourceName;
			ResourceType = resourceType;
		}

		public string ResourceName { get; }

		public Type ResourceType { get; }

		public override string Description => PdmResourceAttribute.GetString(ResourceType, ResourceName) ?? ResourceName;
	}
}
