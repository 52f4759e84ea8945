using System;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Core.Settings
{
	/// <summary>
	/// A property registered for watching: its owner type, name and type, how to read it, and the
	/// property adapter (by type) that watches its changes.
	/// </summary>
	public sealed class PropertyData
	{
		public readonly Type Owner;
		public readonly string Name;
		public readonly Type PropertyType;
		public readonly Func<object, object> Getter;
		public readonly Type AdapterType;
		public readonly Action<object, object> Setter;

		public PropertyData(Type owner, string name, Type propertyType, Func<object, object> getter, Type adapterType, Action<object, object> setter)
		{
			Owner = owner;
			Name = name;
			PropertyType = propertyType;
			Getter = getter;
			AdapterType = adapterType;
			Setter = setter;
		}
	}
}
