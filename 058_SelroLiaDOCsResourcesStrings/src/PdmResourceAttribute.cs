using System;
using System.Reflection;
using System.Resources;

namespace SelroLia.DOCs.Resources.Strings
{
	/// <summary>
	/// Gives a class or member a localized name: the key of a string in the resources of the given
	/// resource class (a class with a static ResourceManager property, such as Texts).
	/// </summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
	public class PdmResourceAttribute : Attribute
	{
		public PdmResourceAttribute(string resourceName, Type resourceType)
		{
			ResourceName = resourceName;
			ResourceType = resourceType;
		}

		public string ResourceName { get; }

		public Type ResourceType { get; }

		/// <summary>
		/// The text of the resource for the current UI culture, or the key when there is none.
		/// </summary>
		public string Text => GetString(ResourceType, ResourceName) ?? ResourceName;

		internal static string GetString(Type resourceType, string name)
		{
			var property = resourceType?.GetProperty("ResourceManager", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
			return (property?.GetValue(null) as ResourceManager)?.GetString(name);
		}
	}
}
